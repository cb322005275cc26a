/*
 * Round-trip tests of the Excel exporter and importer. Export is expected to write Russian headers
 * and labels for the filtered reports only; import is expected to map Russian labels back to types
 * and levels, match columns by header text, and count rows read and rows changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Core.Antifraud.Management;
using Core.Antifraud.Management.ExcelExporting;
using Core.AntiFraud.Management.ExcelImport;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Core.Antifraud.FraudReportEntityType;
using static Core.Antifraud.Tests.TestServices;

namespace Core.Antifraud.Tests
{
    public class ExcelTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own provider.
        /// </summary>
        private readonly IServiceProvider _services = Start();

        private IFraudReportManager Manager => _services.GetRequiredService<IFraudReportManager>();

        [Fact]
        public async Task ExportWritesTheFilteredReports()
        {
            // Exported as "Красный", which shows that the Request helper's default level is red.
            var report = await Manager.Create(Request(Inn, "7701"));
            await Manager.Create(Request(Buyer, "left out", "yellow"));

            var (fileName, content) = await _services.GetRequiredService<IFraudReportExcelExporter>()
                .Export(new GetFraudReportsPageRequest {Type = Inn});

            using var workbook = new XLWorkbook(new MemoryStream(content));
            var sheet = workbook.Worksheets.Single();
            Assert.Equal("fraudReports.xlsx", fileName);
            // Description is not among the exported columns, though the importer reads it.
            Assert.Equal(new[] {"Тип", "Значение", "Уровень", "Дата создания", "Дата обновления"},
                sheet.Row(1).Cells(1, 5).Select(x => x.GetString()));
            Assert.Equal(12, sheet.Column(1).Width);
            Assert.Equal(("ИНН", "7701", "Красный"), (sheet.Cell(2, 1).GetString(), sheet.Cell(2, 2).GetString(), sheet.Cell(2, 3).GetString()));
            // The exported time is expected three hours after the stored CreatedAt, within one
            // second.
            Assert.Equal(report.CreatedAt.AddHours(3), sheet.Cell(2, 4).GetDateTime(), TimeSpan.FromSeconds(1));
            Assert.Contains("HH:mm", sheet.Cell(2, 4).Style.DateFormat.Format);
            // The last used row is 2 (header plus one report), so the yellow Buyer report was
            // filtered out by Type.
            Assert.Equal(2, sheet.LastRowUsed().RowNumber());
        }

        [Fact]
        public async Task ImportCreatesOrUpdatesEachRowAndSkipsBadOnes()
        {
            await Manager.Create(Request(Inn, "7701", "green"));
            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet();
            // The headers are in a different order from the export because the importer matches
            // columns by trimmed header text, not by position.
            sheet.Cell(1, 1).InsertData(new[]
            {
                new[] {"Описание", "Уровень", "Тип", "Значение"},
                new[] {"Новый.", "ЖЁЛТЫЙ", " Кошелёк ", "w-1"},
                new[] {"Обновлён.", "Красный", "ИНН", "7701"},
                new[] {"Неизвестный тип.", "красный", "паспорт", "p-1"},
                new[] {"", "красный", "чек", "r-1"}
            });
            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            // Rewinds the stream so the importer reads the workbook from its start.
            stream.Position = 0;

            var counts = await _services.GetRequiredService<IFraudReportsExcelImporter>().Import(stream);

            // Example: 4 data rows are read, and 2 are affected (the new wallet and the updated
            // INN).
            Assert.Equal((4u, 2u), (counts.TotalCount, counts.AffectedCount));
            Assert.Equal("yellow", (await Manager.Get(new FraudReportRequisites(EWallet, "w-1"))).Level);
            var updated = await Manager.Get(new FraudReportRequisites(Inn, "7701"));
            Assert.Equal(("red", "Обновлён."), (updated.Level, updated.Description));
            Assert.False(await Manager.Exists(new FraudReportRequisites(Receipt, "r-1")));
        }
    }
}
