/*
 * Tests of the report manager: create, bulk create, update, delete, lookup, listing and paging.
 * They check level normalization, the request rows kept per change, validation messages and
 * not-found errors. Each test runs against its own provider from TestServices.Start, because xUnit
 * builds a new class instance per test.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Core.Antifraud.Management;
using Core.Antifraud.Storage;
using Core.Authentication;
using Core.Contracts.Http;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;
using static Core.Antifraud.FraudReportEntityType;
using static Core.Antifraud.Tests.TestServices;

namespace Core.Antifraud.Tests
{
    public class FraudReportManagerTests
    {
        private readonly IServiceProvider _services = Start();

        private IFraudReportManager Manager => _services.GetRequiredService<IFraudReportManager>();
        /// <summary>
        /// Reads storage directly to check fields that FraudReport does not expose.
        /// </summary>
        private AntifraudDbContext DbContext => _services.GetRequiredService<AntifraudDbContext>();

        [Fact]
        public async Task CreateStoresTheReportAndARequestRow()
        {
            // Stored as "red" after trimming and lower-casing.
            await Manager.Create(Request(Inn, "7701", " Red "));

            var report = await Manager.Get(new FraudReportRequisites(Inn, "7701"));
            var stored = await DbContext.FraudReports.SingleAsync(x => x.Id == report.Id);
            Assert.Equal("red", report.Level);
            Assert.Equal(_services.GetRequiredService<ICurrentUserResolver>().CurrentUserEmail, stored.ReporterEmail);
            Assert.Equal(_services.GetRequiredService<IOptions<FraudReportManagerOptions>>().Value.SelfOriginName, stored.Origin);
            // One request row for one create.
            Assert.Equal(1, await DbContext.FraudReportRequests.CountAsync());
        }

        [Fact]
        public async Task CreateOrUpdateUpdatesAReportedRequisites()
        {
            await Manager.Create(Request(Inn, "7701", "green"));
            var request = Request(Inn, "7701", "Yellow");
            request.Description = "Updated.";

            // The requisites are already reported, so this updates the report and adds a second
            // request row.
            await Manager.CreateOrUpdate(request);

            var report = await Manager.Get(new FraudReportRequisites(Inn, "7701"));
            Assert.Equal(("yellow", "Updated."), (report.Level, report.Description));
            Assert.Equal(2, await DbContext.FraudReportRequests.CountAsync());
        }

        [Fact]
        public async Task CreateBulkRefusesADuplicateAndCreatesNewValues()
        {
            await Manager.Create(Request(Inn, "2"));
            var request = new CreateFraudReportBulkRequest {Type = Inn, Values = new[] {"1", "2", "3"}, Level = "red", Description = "Bulk."};

            // One existing value ("2") refuses the whole bulk with "duplicate". Because the retry
            // with "1" passes, the refused call did not create "1".
            var exception = await Assert.ThrowsAsync<ValidationException>(() => Manager.CreateBulk(request));
            Assert.Contains(exception.Errors, x => x.ErrorMessage == "duplicate");

            request.Values = new[] {"1", "3"};
            var counts = await Manager.CreateBulk(request);
            // Two values are read and two created.
            Assert.Equal((2u, 2u), (counts.TotalCount, counts.AffectedCount));
            Assert.True(await Manager.Exists(new FraudReportRequisites(Inn, "1")));
            Assert.True(await Manager.Exists(new FraudReportRequisites(Inn, "3")));
        }

        [Fact]
        public async Task UpdateChangesLevelAndDescription()
        {
            var created = await Manager.Create(Request(Inn, "7701", "green"));

            // The level " YELLOW " is stored as "yellow", and the update adds a second request
            // row.
            await Manager.Update(created.Id, new UpdateFraudReportRequest {Level = " YELLOW ", Description = "Changed."});

            var report = await Manager.Get(created.Id);
            Assert.Equal(("yellow", "Changed."), (report.Level, report.Description));
            Assert.Equal(2, await DbContext.FraudReportRequests.CountAsync());
        }

        [Fact]
        public async Task DeleteHidesTheReportUntilItIsCreatedAgain()
        {
            var requisites = new FraudReportRequisites(Inn, "7701");
            var created = await Manager.Create(Request(Inn, "7701"));

            // After the delete, lookup by requisites gives null, Exists and the list see nothing,
            // and Get by id throws NotFoundException.
            await Manager.Delete(created.Id);

            Assert.Null(await Manager.Get(requisites));
            Assert.False(await Manager.Exists(requisites));
            Assert.Empty(await Manager.GetListWithoutPaging(new GetFraudReportsPageRequest()));
            await Assert.ThrowsAsync<NotFoundException>(() => Manager.Get(created.Id));
            // Re-creating the same requisites is expected to give the same id, as with ids derived
            // from type and value.
            Assert.Equal(created.Id, (await Manager.Create(Request(Inn, "7701"))).Id);
        }

        [Fact]
        public async Task GetAndExistsFindAStoredReport()
        {
            var created = await Manager.Create(Request(Inn, "7701"));
            var unknownId = Guid.NewGuid();

            Assert.Equal("7701", (await Manager.Get(created.Id)).Value);
            Assert.True(await Manager.Exists(created.Id));
            Assert.True(await Manager.Exists(new FraudReportRequisites(Inn, "7701")));
            // Same value but a different type is a different report.
            Assert.False(await Manager.Exists(new FraudReportRequisites(Buyer, "7701")));
            // Exists on a list answers id and flag pairs in input order.
            Assert.Equal(new[] {(created.Id, true), (unknownId, false)}, await Manager.Exists(new[] {created.Id, unknownId}));
        }

        [Fact]
        public async Task ListsAreFilteredSortedAndPaged()
        {
            // Four Inn reports (one of them green) and one Buyer report.
            foreach (var (type, value, level) in new[] {(Inn, "abc-1", "red"), (Inn, "ABC-2", "red"), (Inn, "abc-3", "green"), (Inn, "abc-4", "red"), (Buyer, "xyz", "red")})
                await Manager.Create(Request(type, value, level));

            var byType = await Manager.GetListWithoutPaging(new GetFraudReportsPageRequest {Type = Buyer});
            var byLevelAndValue = await Manager.GetListWithoutPaging(
                new GetFraudReportsPageRequest {Level = " RED ", Value = "aBc", SortDirection = SortOptionsDirection.Desc});
            // Pages start at zero: PageCount 2 and Page 1 skip two reports and take the next two,
            // which are the third and fourth Inn reports.
            var page = await Manager.GetPage(new GetFraudReportsPageRequest {Type = Inn, PageCount = 2, Page = 1});

            Assert.Equal(new[] {"xyz"}, byType.Select(x => x.Value));
            Assert.Equal(new[] {"abc-4", "ABC-2", "abc-1"}, byLevelAndValue.Select(x => x.Value));
            // TotalCount counts every Inn match (4), not the size of the page.
            Assert.Equal(4u, page.TotalCount);
            Assert.Equal(new[] {"abc-3", "abc-4"}, page.Items.Select(x => x.Value));
        }

        [Fact]
        public async Task BadRequestsAndUnknownIdsAreRefused()
        {
            await Manager.Create(Request(Inn, "7701"));
            var noDescription = Request(Inn, "7702");
            noDescription.Description = "";

            // Each bad request is expected to throw a ValidationException with its message:
            // "missing" for an empty description, "invalid" for Unknown, "duplicate" for
            // requisites already reported.
            foreach (var (request, rule) in new[] {(noDescription, "missing"), (Request(Unknown, "7702"), "invalid"), (Request(Inn, "7701"), "duplicate")})
            {
                var exception = await Assert.ThrowsAsync<ValidationException>(() => Manager.Create(request));
                Assert.Contains(exception.Errors, x => x.ErrorMessage == rule);
            }

            // Ids that are not stored give NotFoundException for both update and delete.
            await Assert.ThrowsAsync<NotFoundException>(() => Manager.Update(Guid.NewGuid(), Request(Inn, "7701")));
            await Assert.ThrowsAsync<NotFoundException>(() => Manager.Delete(Guid.NewGuid()));
        }
    }
}
