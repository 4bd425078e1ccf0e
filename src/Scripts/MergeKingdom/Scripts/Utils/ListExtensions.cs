/*
 * List extension helpers: an in-place Fisher–Yates shuffle, add-if-absent helpers that use a
 * linear scan with an equality comparer, a null-skipping add, and BinarySearch wrappers that take
 * delegates instead of IComparer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class ListExtensions
{
    static System.Random rng = new System.Random();

    public static void Shuffle<T>(this IList<T> list)
    {
        var n = list.Count;
        // n counts down from the last index, swapping slot n with a random slot in 0..n. For three
        // items, n=2 picks k from 0..2, then n=1 picks from 0..1. Empty and single-item lists are
        // left unchanged.
        while (n > 1)
        {
            n--;
            var k = rng.Next(n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static bool AddRangeDistinct<T>(this IList<T> list, IEnumerable<T> values) =>
        list.AddRangeDistinct(values, EqualityComparer<T>.Default);

    public static bool ContainsValue<TSource>(this IEnumerable<TSource> source, TSource value, IEqualityComparer<TSource> comparer)
    {
        // A null comparer falls back to default equality.
        if (comparer == null)
            comparer = EqualityComparer<TSource>.Default;
        if (source == null)
            throw new ArgumentNullException("source");
        foreach (TSource item in source)
        {
            if (comparer.Equals(item, value))
                return true;
        }
        return false;
    }            

    public static bool AddDistinct<T>(this IList<T> list, T value, IEqualityComparer<T> comparer = null)
    {
        // A linear scan, so adding m values to a list of n items costs about n·m comparisons.
        if (list.ContainsValue(value, comparer))
            return false;
        list.Add(value);
        return true;
    }

    public static bool AddRangeDistinct<T>(this IList<T> list, IEnumerable<T> values, IEqualityComparer<T> comparer)
    {
        var allAdded = true;
        foreach(var value in values)
        {
            // Keeps going after a skipped value, so the result is false if any value was skipped,
            // including repeats within values itself.
            if (!list.AddDistinct(value, comparer))
                allAdded = false;
        }
        return allAdded;
    }

    public static void AddIfNotNull<T>(this IList<T> dic, T value) where T : class
    {
        if (value != null)
            dic.Add(value);
    }

    public class ComparisonComparer<T> : IComparer<T>
    {
        private readonly Comparison<T> comparison;

        public ComparisonComparer(Func<T, T, int> compare)
        {
            if (compare == null)
                throw new ArgumentNullException("comparison");

            // Wraps the Func as a Comparison through its Invoke method group.
            this.comparison = compare.Invoke;
        }

        public int Compare(T x, T y)
        {
            return comparison(x, y);
        }
    }

    public static int BinarySearch<T>(this List<T> list, T item, Func<T, T, int> compare)
    {
        // The list must already be sorted by the same comparison. A miss returns the bitwise
        // complement of the insertion index.
        return list.BinarySearch(item, new ComparisonComparer<T>(compare));
    }

    public static int BinarySearch<T>(this List<T> list, Func<T, int> compare) where T : class
    {
        // List.BinarySearch passes the probed element first and the searched null second, so
        // compare sees each element and returns its order relative to the target.
        Func<T, T, int> compareShim = (a, b) => compare(a);
        return list.BinarySearch(null, compareShim);
    }

    public static T BinarySearchOrDefault<T>(this List<T> list, T item, Func<T, T, int> compare)
    {
        var index = list.BinarySearch(item, compare);
        // Returns default, such as null for reference types, when the item is not found.
        return index < 0 ? default(T) : list[index];
    }
}
