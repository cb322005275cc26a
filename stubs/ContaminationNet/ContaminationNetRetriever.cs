// Stands in for the contamination net service: the links between requisites are given by whoever creates it and hold both ways;
// the levels come from the not-deleted fraud reports of the linked requisites.
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Antifraud.Storage;
using Core.Storage.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Core.Antifraud.Management.Contamination
{
    public class ContaminationNetRetriever : IContaminationNetRetriever
    {
        private static readonly string[] LevelsAscending = {"green", "yellow", "red"};

        private readonly IAntifraudDbContext _dbContext;
        private readonly IFraudReportIdProvider _idProvider;
        private readonly (FraudReportRequisites, FraudReportRequisites)[] _links;

        public ContaminationNetRetriever(IAntifraudDbContext dbContext, IFraudReportIdProvider idProvider,
            params (FraudReportRequisites, FraudReportRequisites)[] links)
        {
            _dbContext = dbContext;
            _idProvider = idProvider;
            _links = links;
        }

        public Task<IReadOnlyCollection<FraudReportRequisites>> GetAssociated(FraudReportRequisites requisites) =>
            Task.FromResult<IReadOnlyCollection<FraudReportRequisites>>(_links
                .Where(x => x.Item1 == requisites).Select(x => x.Item2)
                .Concat(_links.Where(x => x.Item2 == requisites).Select(x => x.Item1))
                .Distinct()
                .ToList());

        public async Task<string?> GetHighestAssociatedLevel(FraudReportRequisites requisites)
        {
            var ids = (await GetAssociated(requisites)).Select(_idProvider.Get).ToList();
            var levels = await _dbContext.FraudReports.NotDeleted()
                .Where(x => ids.Contains(x.Id))
                .Select(x => x.Level)
                .ToListAsync();

            return levels.OrderBy(x => Array.IndexOf(LevelsAscending, x)).LastOrDefault();
        }
    }
}
