/*
 * Settings for the fraud report manager, holding one string, SelfOriginName.
 */
namespace Core.Antifraud.Management
{
    public class FraudReportManagerOptions
    {
        public string SelfOriginName { get; set; }
    }
}
