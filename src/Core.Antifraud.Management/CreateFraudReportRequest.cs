/*
 * Single-value create request: adds a type and a value to the update request's fields.
 */
namespace Core.Antifraud.Management
{
    public class CreateFraudReportRequest : UpdateFraudReportRequest
    {
        public FraudReportEntityType Type { get; set; }

        public string Value { get; set; }
    }
}
