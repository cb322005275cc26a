/*
 * Read model of a report as the manager returns it. It omits the storage-only origin, reporter and
 * deletion fields.
 */
using System;

namespace Core.Antifraud.Management
{
    public class FraudReport
    {
        public Guid Id { get; set; }
        public FraudReportEntityType Type { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Tests expect this lower-cased and trimmed, so " Red " becomes "red".
        /// </summary>
        public string Level { get; set; }
        public string Description { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
