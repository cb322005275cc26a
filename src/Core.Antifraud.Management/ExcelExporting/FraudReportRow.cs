/*
 * Describes one exported sheet row. Header names, column widths and date formatting come from the
 * attributes, and Level keeps the default width.
 */
using System;
using Core.ExcelProcessing;
using Core.ExcelProcessing.Writing;

namespace Core.Antifraud.Management.ExcelExporting
{
    public class FraudReportRow
    {
        [ColumnName("Тип"), ColumnWidth(12)]
        public string Type { get; set; }
        [ColumnName("Значение"), ColumnWidth(20)]
        public string Value { get; set; }
        [ColumnName("Уровень")]
        public string Level { get; set; }
        [ColumnName("Дата создания"), ColumnWidth(15), FormattedDateTime]
        public DateTime CreatedAt { get; set; }
        [ColumnName("Дата обновления"), ColumnWidth(15), FormattedDateTime]
        public DateTime UpdatedAt { get; set; }
    }
}
