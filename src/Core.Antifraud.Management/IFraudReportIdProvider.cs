/*
 * Maps requisites to the Guid that is used as a report's id.
 */
using System;

namespace Core.Antifraud.Management
{
    public interface IFraudReportIdProvider
    {
        Guid Get(FraudReportRequisites requisites);
    }
}
