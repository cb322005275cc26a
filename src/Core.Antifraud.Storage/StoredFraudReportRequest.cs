/*
 * Row in its own table with the same fields as a stored report. Tests expect one new row for each
 * create or update of a report.
 */
using System;

namespace Core.Antifraud.Storage
{
    public class StoredFraudReportRequest
    {
        public Guid Id { get; set; }
        public FraudReportEntityType Type { get; set; }
        public string Value { get; set; }
        public string Level { get; set; }
        public string Description { get; set; }
        public string Origin { get; set; }
        public string ReporterEmail { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }
}
