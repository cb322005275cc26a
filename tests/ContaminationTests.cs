/*
 * Tests of how report levels spread across linked requisites. Each test starts services with links
 * given as pairs, creates reports through the manager, then checks the reports of the linked
 * requisites. A link given as (B, X) is expected to reach B from X as well.
 */
using System.Threading.Tasks;
using Core.Antifraud.Management;
using Core.Antifraud.Management.Contamination;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Core.Antifraud.FraudReportEntityType;
using static Core.Antifraud.Tests.TestServices;

namespace Core.Antifraud.Tests
{
    public class ContaminationTests
    {
        private static readonly FraudReportRequisites X = new(Inn, "x"), A = new(Buyer, "a"), B = new(EWallet, "b"), C = new(Receipt, "c");

        [Fact]
        public async Task ContaminateAssociatedReportsTheUnreportedLinksAtRedOrYellow()
        {
            var services = Start((X, A), (B, X));
            var manager = services.GetRequiredService<IFraudReportManager>();
            var contamination = services.GetRequiredService<IContaminationManager>();
            // B is already reported as green, so later contamination must leave its level alone.
            await manager.Create(Request(B.EntityType, B.Value, "green"));

            // A green level spreads nothing, so A stays unreported.
            await contamination.ContaminateAssociated(X, "green");
            Assert.Null(await manager.Get(A));

            // The level is trimmed and lowered, and the new report's description names its source
            // as "type value", e.g. "Inn x".
            await contamination.ContaminateAssociated(X, " Red ");
            var contaminated = await manager.Get(A);
            Assert.Equal("red", contaminated.Level);
            Assert.Contains($"{X.EntityType} {X.Value}", contaminated.Description);
            Assert.Equal("green", (await manager.Get(B)).Level);
        }

        [Fact]
        public async Task TryContaminateThisTakesTheHighestLevelOfTheLinks()
        {
            // C links only to an unreported Bank requisites, so there is no level for C to take.
            var services = Start((X, A), (X, B), (C, new FraudReportRequisites(Bank, "unreported")));
            var manager = services.GetRequiredService<IFraudReportManager>();
            var contamination = services.GetRequiredService<IContaminationManager>();
            await manager.Create(Request(A.EntityType, A.Value, "yellow"));
            await manager.Create(Request(B.EntityType, B.Value, "red"));

            await contamination.TryContaminateThis(X);
            // A already has a yellow report, so it stays yellow even though its link X is now red.
            await contamination.TryContaminateThis(A);
            await contamination.TryContaminateThis(C);

            // X's links are A (yellow) and B (red), and the highest of them, red, is taken.
            Assert.Equal("red", (await manager.Get(X)).Level);
            Assert.Equal("yellow", (await manager.Get(A)).Level);
            Assert.Null(await manager.Get(C));
        }

        [Fact]
        public async Task CreateNextToARedReportContaminatesTheOtherLinks()
        {
            var services = Start((X, A), (X, B), (X, C), (B, A), (B, C));
            var manager = services.GetRequiredService<IFraudReportManager>();
            // Creating X next to the red A is expected to make X's other unreported links, B and
            // C, red, even though X itself was asked for green.
            await manager.Create(Request(A.EntityType, A.Value, "red"));

            await manager.Create(Request(X.EntityType, X.Value, "green"));

            Assert.Equal("red", (await manager.Get(B)).Level);
            Assert.Equal("red", (await manager.Get(C)).Level);
        }

        [Fact]
        public async Task ContaminateAssociatedSkipsTheLinksThatANestedContaminationReported()
        {
            // X, A and B form a triangle, so contaminating A can report B before the outer pass
            // reaches it; the test expects B to end red regardless.
            var services = Start((X, A), (X, B), (A, B));
            var manager = services.GetRequiredService<IFraudReportManager>();
            await manager.Create(Request(X.EntityType, X.Value, "red"));

            await services.GetRequiredService<IContaminationManager>().ContaminateAssociated(X, "red");

            Assert.Equal("red", (await manager.Get(B)).Level);
        }

        [Fact]
        public async Task ExistsAnswersEachRequisitesOfAList()
        {
            var manager = Start().GetRequiredService<IFraudReportManager>();
            await manager.Create(Request(X.EntityType, X.Value));
            // A is created and then deleted, so it counts as not existing.
            await manager.Delete((await manager.Create(Request(A.EntityType, A.Value))).Id);
            // Same value as X but a different type, so it gives a different id and does not exist.
            var xAsBuyer = new FraudReportRequisites(Buyer, X.Value);

            var answers = await manager.Exists(new[] {X, xAsBuyer, A, B});

            // The answers pair each requisites with a flag and keep the input order.
            Assert.Equal(new[] {(X, true), (xAsBuyer, false), (A, false), (B, false)}, answers);
        }
    }
}
