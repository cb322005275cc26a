/*
 * Describes one imported sheet row. Type and Level are lowercased, trimmed and have ё replaced by
 * е, so "Жёлтый " arrives as "желтый". Value and Description are only trimmed and keep their case.
 */
using Core.ExcelProcessing;
using Core.ExcelProcessing.Reading;

namespace Core.Antifraud.Management.ExcelImporting
{
    public class FraudReportRow
    {
        [ColumnName("Тип"), ToLowerInvariantCulture, DefaultTrimming, Replace('ё', 'е')]
        public string Type { get; set; }
        [ColumnName("Значение"), DefaultTrimming]
        public string Value { get; set; }
        [ColumnName("Уровень"), ToLowerInvariantCulture, DefaultTrimming, Replace('ё', 'е')]
        public string Level { get; set; }
        [ColumnName("Описание"), DefaultTrimming]
        public string Description { get; set; }
    }
}
