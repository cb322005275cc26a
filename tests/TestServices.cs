/*
 * Sets up dependency injection for tests on a separate database, with the contamination net
 * retriever seeded from given link pairs, and builds report requests. Since each Start drops and
 * recreates the same database, parallel test runs are turned off for the whole assembly.
 */
using System;
using Core.Antifraud.Example;
using Core.Antifraud.Management;
using Core.Antifraud.Management.Contamination;
using Core.Antifraud.Storage;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Antifraud.Tests
{
    public static class TestServices
    {
        // The example's wiring on a fresh database, with the contamination net holding the given links.
        public static IServiceProvider Start(params (FraudReportRequisites, FraudReportRequisites)[] links)
        {
            // Keeps the example's connection settings but swaps the database name.
            var connectionString = new NpgsqlConnectionStringBuilder(Program.ConnectionString) {Database = "antifraud_tests"};
            var services = new ServiceCollection().AddAntifraud(connectionString.ConnectionString);
            // Registered after AddAntifraud, so this registration wins when the retriever is
            // resolved.
            services.AddScoped<IContaminationNetRetriever>(provider => new ContaminationNetRetriever(
                provider.GetRequiredService<IAntifraudDbContext>(), provider.GetRequiredService<IFraudReportIdProvider>(), links));
            // Resolving from a scope lets scoped services, such as the DbContext, be shared across
            // one test.
            var serviceProvider = services.BuildServiceProvider().CreateScope().ServiceProvider;
            var database = serviceProvider.GetRequiredService<AntifraudDbContext>().Database;
            // Dropping then recreating gives each test empty tables built from the current model.
            database.EnsureDeleted();
            database.EnsureCreated();
            return serviceProvider;
        }

        public static CreateFraudReportRequest Request(FraudReportEntityType type, string value, string level = "red") =>
            new CreateFraudReportRequest {Type = type, Value = value, Level = level, Description = "Reported in a test."};
    }
}
