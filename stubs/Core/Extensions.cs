// Stands in for the maker's Core.Extensions package: time zones and joins of collections.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Extensions
{
    public static class CoreExtensions
    {
        private static readonly TimeZoneInfo MoscowTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Moscow");

        public static DateTime ToMoscowTimeZone(this DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(utc, MoscowTimeZone);

        public static IEnumerable<TResult> FullOuterJoin<TLeft, TRight, TKey, TResult>(this IEnumerable<TLeft> left,
            IEnumerable<TRight> right, Func<TLeft, TKey> leftKey, Func<TRight, TKey> rightKey,
            Func<TLeft, TRight, TKey, TResult> result)
        {
            var leftLookup = left.ToLookup(leftKey);
            var rightLookup = right.ToLookup(rightKey);

            return leftLookup.Select(x => x.Key).Union(rightLookup.Select(x => x.Key))
                .SelectMany(key => leftLookup[key].DefaultIfEmpty()
                    .SelectMany(l => rightLookup[key].DefaultIfEmpty().Select(r => result(l, r, key))));
        }
    }
}
