/*
 * Query for fraud reports, made of optional type, level and value filters, paging fields and a
 * sort over stored reports. PageCount limits are 1 to 1000, with a default of 10.
 */
using System.Linq;
using Core.Antifraud.Storage;
using Core.Contracts.Http;
using Core.Storage.EntityFrameworkCore.Http;

namespace Core.Antifraud.Management
{
    public class GetFraudReportsPageRequest : IQueryableSortOptions<StoredFraudReport, GetFraudReportsPageRequest.SortOrder>
    {
        public enum SortOrder
        {
            CreatedAt
        }

        public FraudReportEntityType? Type { get; set; }

        public string Level { get; set; }

        public string Value { get; set; }

        public SortOrder SortBy { get; set; }
        public SortOptionsDirection? SortDirection { get; set; }

        public uint Page { get; set; }
        public uint? PageCount { get; set; }
        public uint MinPageCount => 1;
        public uint MaxPageCount => 1000;
        public uint DefaultPageCount => 10;

        /// <summary>
        /// CreatedAt is the only sort key, so the default branch handles every value. A null
        /// direction falls back to the enum's default, and ties on creation time are ordered by
        /// Value ascending.
        /// </summary>
        public IOrderedQueryable<StoredFraudReport> SortQueryable(IQueryable<StoredFraudReport> source)
        {
            switch (SortBy)
            {
                default:
                    return source.OrderByWithOrderDirection(x => x.CreatedAt, SortDirection ?? default).ThenBy(x =>x.Value);
            }
        }
    }
}
