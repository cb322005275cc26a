/*
 * Wires the antifraud services into a dependency-injection container and runs them once from the
 * command line. Main builds a scope, creates the database schema if it is missing, imports an
 * .xlsx file when a path is given, and then exports and prints every report. The export and the
 * listing use the same request, so both cover the same reports.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Core.Antifraud.Management;
using Core.Antifraud.Management.Contamination;
using Core.Antifraud.Management.ExcelExporting;
using Core.Antifraud.Management.ExcelImporting;
using Core.Antifraud.Storage;
using Core.AntiFraud.Management.ExcelImport;
using Core.Authentication;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Core.Antifraud.Example
{
    public static class Program
    {
        /// <summary>
        /// The environment variable wins when it is set; otherwise a local PostgreSQL database with
        /// default credentials is used.
        /// </summary>
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("ANTIFRAUD_CONNECTION_STRING")
            ?? "Host=localhost;Username=postgres;Password=postgres;Database=antifraud";

        public static IServiceCollection AddAntifraud(this IServiceCollection services, string connectionString)
        {
            services.AddLogging();
            // Turns on Npgsql's records-as-tuples option, which lets PostgreSQL record values be
            // read as tuples.
            services.AddDbContext<AntifraudDbContext>(options => options.UseNpgsql(connectionString,
                npgsql => npgsql.ConfigureDataSource(dataSource => dataSource.EnableRecordsAsTuples())));
            // The interface resolves to the scoped AntifraudDbContext itself, so code using either
            // type in one scope shares one change tracker and one open transaction.
            services.AddScoped<IAntifraudDbContext>(provider => provider.GetRequiredService<AntifraudDbContext>());
            services.AddAutoMapper(config =>
            {
                config.AddProfile<StoredFraudReportMappingProfile>();
                config.AddProfile<CreateFraudReportRequestMappingProfile>();
            });
            services.AddScoped<IValidator<CreateFraudReportRequest>, CreateFraudReportRequestValidator>();
            services.AddScoped<IValidator<UpdateFraudReportRequest>, UpdateFraudReportRequestValidator>();
            services.AddScoped<IValidator<CreateFraudReportBulkRequest>, CreateFraudReportBulkRequestValidator>();
            services.Configure<FraudReportManagerOptions>(options => options.SelfOriginName = "example");
            services.AddSingleton<IFraudReportIdProvider, FraudReportIdProvider>();
            // Every change is attributed to this fixed email; there is no sign-in.
            services.AddSingleton<ICurrentUserResolver>(new StaticCurrentUserResolver("example@localhost"));
            // Built by a factory so the constructor's trailing params array of links is left
            // empty; GetAssociated then finds no links, and contamination has nothing to spread
            // to.
            services.AddScoped<IContaminationNetRetriever>(provider => new ContaminationNetRetriever(
                provider.GetRequiredService<IAntifraudDbContext>(), provider.GetRequiredService<IFraudReportIdProvider>()));
            services.AddScoped<IFraudReportManager, FraudReportManager>();
            services.AddScoped<IContaminationManager, DefaultContaminationManager>();
            services.AddScoped<IFraudReportExcelExporter, FraudReportExcelExporter>();
            // The importer is generic over the concrete context because it opens its transaction
            // through DbContext.Database.
            services.AddScoped<IFraudReportsExcelImporter, FraudReportsExcelImporter<AntifraudDbContext>>();
            return services;
        }

        public static async Task Main(string[] args)
        {
            // Scoped services such as the context are resolved from this scope and disposed with
            // it when Main ends.
            using var scope = new ServiceCollection().AddAntifraud(ConnectionString).BuildServiceProvider().CreateScope();
            var services = scope.ServiceProvider;
            // EnsureCreated builds the schema from the model only when the database does not
            // exist. It applies no migrations.
            services.GetRequiredService<AntifraudDbContext>().Database.EnsureCreated();

            if (args.Length > 0)
            {
                // The optional first argument is a path to an .xlsx file, which is imported before
                // the export so that its rows appear in the output.
                await using var file = File.OpenRead(args[0]);
                var counts = await services.GetRequiredService<IFraudReportsExcelImporter>().Import(file);
                Console.WriteLine($"Imported {counts.AffectedCount} of {counts.TotalCount} rows.");
            }

            // A request with no properties set; the export and the listing both use it.
            var request = new GetFraudReportsPageRequest();
            var (fileName, content) = await services.GetRequiredService<IFraudReportExcelExporter>().Export(request);
            // The exporter picks the file name, and the file is written relative to the current
            // working directory.
            await File.WriteAllBytesAsync(fileName, content);
            foreach (var report in await services.GetRequiredService<IFraudReportManager>().GetListWithoutPaging(request))
                Console.WriteLine($"{report.Type} {report.Value}: {report.Level}, {report.Description}");
        }
    }
}
