/*
 * Imports fraud reports from an xlsx sheet one row at a time. TryProcessRow maps the normalized
 * Russian type label to an entity type and translates Russian level names into stored codes. It
 * then updates the existing report for that type and value, or creates a new one. A row yields
 * false when its type is unknown, or when the manager throws a validation exception, which is
 * logged as a warning. Any other exception propagates.
 */
using System;
using System.Threading.Tasks;
using Core.Antifraud.Storage;
using Core.ExcelProcessing;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Core.Antifraud.Management.ExcelImporting
{
    public class FraudReportsExcelImporter<TAntifraudDbContext> : BaseExcelImporter<FraudReportRow, TAntifraudDbContext>, AntiFraud.Management.ExcelImport.IFraudReportsExcelImporter
        where TAntifraudDbContext : DbContext, IAntifraudDbContext
    {
        private readonly IFraudReportManager _manager;
        private readonly IFraudReportIdProvider _idProvider;
        private readonly ILogger<FraudReportsExcelImporter<TAntifraudDbContext>> _logger;

        public FraudReportsExcelImporter(TAntifraudDbContext dbContext, IFraudReportManager manager,
            IFraudReportIdProvider idProvider, ILogger<FraudReportsExcelImporter<TAntifraudDbContext>> logger) : base(dbContext)
        {
            _manager = manager;
            _idProvider = idProvider;
            _logger = logger;
        }

        protected override async Task<bool> TryProcessRow(FraudReportRow row)
        {
            FraudReportEntityType fraudReportType;

            // Labels arrive lowercased with ё replaced, so "Кошелёк" matches "кошелек" here. An
            // unrecognized label rejects the row before any database call.
            switch (row.Type)
            {
                case "инн":
                    fraudReportType = FraudReportEntityType.Inn;
                    break;
                case "покупатель":
                    fraudReportType = FraudReportEntityType.Buyer;
                    break;
                case "кошелек":
                    fraudReportType = FraudReportEntityType.EWallet;
                    break;
                case "фн":
                    fraudReportType = FraudReportEntityType.Bank;
                    break;
                case "чек":
                    fraudReportType = FraudReportEntityType.Receipt;
                    break;
                default:
                    return false;
            }

            var level = row.Level;

            // Levels other than the three Russian names pass through unchanged, so "red" stays
            // "red" and any other text reaches the manager as is.
            switch (row.Level)
            {
                case "красный":
                    level = "red";
                    break;
                case "желтый":
                    level = "yellow";
                    break;
                case "зеленый":
                    level = "green";
                    break;
            }

            // The existence check sits outside the try, so its failures propagate instead of
            // rejecting the row.
            bool dbRecordExists = await _manager.Exists(new FraudReportRequisites(fraudReportType, row.Value));

            try
            {
                if (dbRecordExists)
                {
                    // An existing report is located by type and value only. The update replaces
                    // its level and description, while its type and value stay the same.
                    var id = _idProvider.Get(new FraudReportRequisites(fraudReportType, row.Value));
                    await _manager.Update(id, new UpdateFraudReportRequest {Level = level, Description = row.Description});
                }
                else
                {
                    await _manager.Create(new CreateFraudReportRequest
                        {Type = fraudReportType, Value = row.Value, Level = level, Description = row.Description});
                }
            }
            catch (ValidationException exception)
            {
                _logger.LogWarning(exception, "Validation failed for row.");
                return false;
            }

            return true;
        }
    }
}
