/*
 * New level and description for an existing report; type and value cannot change through it.
 */
namespace Core.Antifraud.Management
{
    public class UpdateFraudReportRequest
    {
        public string Level { get; set; }

        public string Description { get; set; }
    }
}
