/*
 * Entity type and value that together identify a report. Record equality compares both fields.
 */
namespace Core.Antifraud.Management
{
    public record FraudReportRequisites(FraudReportEntityType EntityType, string Value);
}
