/*
 * Derives a report id from its requisites, so the same type and value always give the same Guid.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Core.Antifraud.Management
{
    public class FraudReportIdProvider : IFraudReportIdProvider
    {
        /// <summary>
        /// Example: Inn (1) with "7701" hashes the UTF-8 text "1:7701", and the 16 MD5 bytes become
        /// the Guid.
        /// </summary>
        public Guid Get(FraudReportRequisites requisites) =>
            new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{(int) requisites.EntityType}:{requisites.Value}")));
    }
}
