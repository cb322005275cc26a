// Stands in for the maker's Core.ExcelProcessing package: .xlsx export and import on ClosedXML, driven by attributes of a row class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Core.Contracts.Http;
using Core.ExcelProcessing.Reading;
using Core.ExcelProcessing.Writing;
using Microsoft.EntityFrameworkCore;

namespace Core.ExcelProcessing
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnNameAttribute : Attribute
    {
        public ColumnNameAttribute(string name) => Name = name;

        public string Name { get; }
    }

    public abstract class BaseExcelExporter<TRequest, TRow>
    {
        public async Task<(string FileName, byte[] Content)> Export(TRequest request, CancellationToken ct = default)
        {
            var rows = await GetRows(request, ct);
            var properties = typeof(TRow).GetProperties().Where(x => x.IsDefined(typeof(ColumnNameAttribute))).ToArray();

            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet();
            for (var column = 1; column <= properties.Length; column++)
            {
                var property = properties[column - 1];
                sheet.Cell(1, column).Value = property.GetCustomAttribute<ColumnNameAttribute>().Name;
                if (property.GetCustomAttribute<ColumnWidthAttribute>() is { } width)
                    sheet.Column(column).Width = width.Width;

                var rowNumber = 2;
                foreach (var row in rows)
                {
                    var cell = sheet.Cell(rowNumber++, column);
                    cell.Value = XLCellValue.FromObject(property.GetValue(row));
                    if (property.IsDefined(typeof(FormattedDateTimeAttribute)))
                        cell.Style.DateFormat.Format = "dd.MM.yyyy HH:mm:ss";
                }
            }

            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return (GetFileName(), stream.ToArray());
        }

        protected abstract Task<IReadOnlyCollection<TRow>> GetRows(TRequest request, CancellationToken ct);

        protected abstract string GetFileName();
    }

    public abstract class BaseExcelImporter<TRow, TDbContext> where TRow : new() where TDbContext : DbContext
    {
        private readonly TDbContext _dbContext;

        protected BaseExcelImporter(TDbContext dbContext) => _dbContext = dbContext;

        public async Task<TotalAndAffectedCountDto> Import(Stream stream, CancellationToken ct = default)
        {
            using var workbook = new XLWorkbook(stream);
            var sheet = workbook.Worksheet(1);
            var header = sheet.FirstRowUsed();
            var columns = typeof(TRow).GetProperties()
                .Select(property => (property, cell: header.CellsUsed()
                    .FirstOrDefault(x => x.GetString().Trim() == property.GetCustomAttribute<ColumnNameAttribute>()?.Name)))
                .Where(x => x.cell != null)
                .ToArray();

            var result = new TotalAndAffectedCountDto();
            await using var transaction = await _dbContext.Database.BeginTransactionAsync(ct);
            foreach (var sheetRow in sheet.RowsUsed().Where(x => x.RowNumber() > header.RowNumber()))
            {
                var row = new TRow();
                foreach (var (property, cell) in columns)
                {
                    var text = sheetRow.Cell(cell.Address.ColumnNumber).GetString();
                    foreach (var reading in property.GetCustomAttributes<ReadingAttribute>())
                        text = reading.Read(text);
                    property.SetValue(row, text);
                }

                result.TotalCount++;
                if (await TryProcessRow(row))
                    result.AffectedCount++;
            }

            await transaction.CommitAsync(ct);
            return result;
        }

        protected abstract Task<bool> TryProcessRow(TRow row);
    }
}

namespace Core.ExcelProcessing.Writing
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnWidthAttribute : Attribute
    {
        public ColumnWidthAttribute(double width) => Width = width;

        public double Width { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FormattedDateTimeAttribute : Attribute
    {
    }
}

namespace Core.ExcelProcessing.Reading
{
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ReadingAttribute : Attribute
    {
        public abstract string Read(string text);
    }

    public class ToLowerInvariantCultureAttribute : ReadingAttribute
    {
        public override string Read(string text) => text.ToLowerInvariant();
    }

    public class DefaultTrimmingAttribute : ReadingAttribute
    {
        public override string Read(string text) => text.Trim();
    }

    public class ReplaceAttribute : ReadingAttribute
    {
        private readonly char _from;
        private readonly char _to;

        public ReplaceAttribute(char from, char to)
        {
            _from = from;
            _to = to;
        }

        public override string Read(string text) => text.Replace(_from, _to);
    }
}
