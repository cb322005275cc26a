// Stands in for the maker's Core.Storage.EntityFrameworkCore package: soft deletion, sorting and paging of queries.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Core.Contracts.Http;
using Microsoft.EntityFrameworkCore;

namespace Core.Storage.EntityFrameworkCore
{
    public interface ISoftDeletable
    {
        DateTime? DeletedAt { get; }
    }

    public static class QueryableExtensions
    {
        public static IQueryable<T> NotDeleted<T>(this IQueryable<T> source) where T : class, ISoftDeletable =>
            source.Where(x => x.DeletedAt == null);
    }
}

namespace Core.Storage.EntityFrameworkCore.Http
{
    public interface IQueryableSortOptions<TEntity, TSortOrder>
    {
        uint Page { get; }
        uint? PageCount { get; }
        uint MinPageCount { get; }
        uint MaxPageCount { get; }
        uint DefaultPageCount { get; }

        IOrderedQueryable<TEntity> SortQueryable(IQueryable<TEntity> source);
    }

    public static class QueryableSortExtensions
    {
        public static IOrderedQueryable<TEntity> SortWithOptions<TEntity, TSortOrder>(this IQueryable<TEntity> source,
            IQueryableSortOptions<TEntity, TSortOrder> options) => options.SortQueryable(source);

        public static async Task<IPageableReadOnlyCollection<TEntity>> ToPageableReadOnlyCollectionAsync<TEntity, TSortOrder>(
            this IQueryable<TEntity> source, IQueryableSortOptions<TEntity, TSortOrder> options, CancellationToken ct = default)
        {
            var pageCount = Math.Clamp(options.PageCount ?? options.DefaultPageCount, options.MinPageCount, options.MaxPageCount);
            return new PageableReadOnlyCollection<TEntity>
            {
                TotalCount = (uint) await source.CountAsync(ct),
                Items = await source.Skip((int) (options.Page * pageCount)).Take((int) pageCount).ToListAsync(ct)
            };
        }

        public static IOrderedQueryable<TSource> OrderByWithOrderDirection<TSource, TKey>(this IQueryable<TSource> source,
            Expression<Func<TSource, TKey>> key, SortOptionsDirection direction) =>
            direction == SortOptionsDirection.Desc ? source.OrderByDescending(key) : source.OrderBy(key);
    }
}
