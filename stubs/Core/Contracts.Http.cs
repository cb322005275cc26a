// Stands in for the maker's Core.Contracts.Http package: the HTTP contracts that the manager answers with.
using System;
using System.Collections.Generic;

namespace Core.Contracts.Http
{
    public interface IPageableReadOnlyCollection<T>
    {
        uint TotalCount { get; }
        IReadOnlyCollection<T> Items { get; }
    }

    public class PageableReadOnlyCollection<T> : IPageableReadOnlyCollection<T>
    {
        public uint TotalCount { get; set; }
        public IReadOnlyCollection<T> Items { get; set; }
    }

    public class TotalAndAffectedCountDto
    {
        public uint TotalCount { get; set; }
        public uint AffectedCount { get; set; }
    }

    public enum SortOptionsDirection
    {
        Asc,
        Desc
    }

    public class NotFoundException : Exception
    {
    }
}
