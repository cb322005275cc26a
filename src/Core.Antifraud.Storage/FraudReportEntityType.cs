/*
 * Kinds of entity that a report can name. Tests expect a request with Unknown (zero) to be refused
 * as "invalid".
 */
namespace Core.Antifraud
{
    public enum FraudReportEntityType
    {
        Unknown = 0,
        Inn,
        Buyer,
        EWallet,
        Bank,
        Receipt
    }
}
