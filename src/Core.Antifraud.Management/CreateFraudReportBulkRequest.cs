/*
 * Carries one description and level shared by many values of a single fraud report type.
 */
namespace Core.Antifraud.Management
{
    public class CreateFraudReportBulkRequest
    {
        public FraudReportEntityType Type { get; set; }
        public string[] Values { get; set; }

        public string Description { get; set; }

        public string Level { get; set; }
    }
}
