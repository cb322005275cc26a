/*
 * Exports the fraud reports matching a page request's filters to an xlsx workbook. GetRows fetches
 * every match through the report manager without paging and turns each report into a display row.
 * The entity type enum becomes a Russian label, known level codes become Russian colour names, and
 * both timestamps are shifted with ToMoscowTimeZone. GetFileName supplies the fixed workbook name.
 * The labels written here are the ones the importer accepts after lowercasing and ё-to-е
 * replacement: "Жёлтый" reads back as yellow and "ФН" as Bank.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Core.Antifraud.Storage;
using Core.ExcelProcessing;
using Core.Extensions;
using Core.Storage.EntityFrameworkCore;

namespace Core.Antifraud.Management.ExcelExporting
{
    public class FraudReportExcelExporter : BaseExcelExporter<GetFraudReportsPageRequest, FraudReportRow>, IFraudReportExcelExporter
    {
        private readonly IAntifraudDbContext _dbContext;
        private readonly IFraudReportManager _manager;

        public FraudReportExcelExporter(IAntifraudDbContext dbContext, IFraudReportManager manager)
        {
            _dbContext = dbContext;
            _manager = manager;
        }

        protected override async Task<IReadOnlyCollection<FraudReportRow>> GetRows(GetFraudReportsPageRequest request, System.Threading.CancellationToken ct) =>
            (await _manager.GetListWithoutPaging(request, ct))
                .Select(fraudReport =>
                {
                    var fraudReportRow = new FraudReportRow();

                    // An enum value with no case here leaves Type null in the output row.
                    switch (fraudReport.Type)
                    {
                        case FraudReportEntityType.Inn:
                            fraudReportRow.Type = "ИНН";
                            break;
                        case FraudReportEntityType.Buyer:
                            fraudReportRow.Type = "Покупатель";
                            break;
                        case FraudReportEntityType.EWallet:
                            fraudReportRow.Type = "Кошелёк";
                            break;
                        case FraudReportEntityType.Bank:
                            fraudReportRow.Type = "ФН";
                            break;
                        case FraudReportEntityType.Receipt:
                            fraudReportRow.Type = "Чек";
                            break;
                    }

                    fraudReportRow.Value = fraudReport.Value;

                    // Only red, yellow and green are translated. Any other stored level, for
                    // example "orange", is written unchanged.
                    switch (fraudReport.Level)
                    {
                        case "red":
                            fraudReportRow.Level = "Красный";
                            break;
                        case "yellow":
                            fraudReportRow.Level = "Жёлтый";
                            break;
                        case "green":
                            fraudReportRow.Level = "Зелёный";
                            break;
                        default:
                            fraudReportRow.Level = fraudReport.Level;
                            break;
                    }

                    fraudReportRow.CreatedAt = fraudReport.CreatedAt.ToMoscowTimeZone();
                    fraudReportRow.UpdatedAt = fraudReport.UpdatedAt.ToMoscowTimeZone();

                    return fraudReportRow;
                })
                .ToImmutableList();

        protected override string GetFileName() => "fraudReports.xlsx";
    }
}
