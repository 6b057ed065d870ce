namespace Cyrotor.Extensions
{
    using System;
    using System.Collections.Generic;

    public static class ListExtension
    {
        /// <summary>
        /// Adds the item unless the list already holds it.
        /// </summary>
        public static void AddOnce<T>(this IList<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Moves the item at the given index to the front, the items before it moving up one.
        /// </summary>
        public static void MoveItemAtIndexToFront<T>(this IList<T> list, int index)
        {
            T item = list[index];
            list.RemoveAt(index);
            list.Insert(0, item);
        }

        /// <summary>
        /// The elements in a new list, in a random order drawn from the given source (or a new one).
        /// </summary>
        public static List<T> Randomize<T>(this IEnumerable<T> source, Cyrotor.Utilities.Random random)
        {
            List<T> shuffled = new List<T>(source);
            ListExtension.Shuffle<T>(shuffled, random);
            return shuffled;
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates), with the given random source, or a new one.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Cyrotor.Utilities.Random random = null)
        {
            if (random == null)
            {
                random = new Cyrotor.Utilities.Random();
            }

            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }

        /// <summary>
        /// The elements in a new random order; the source is left as it is.
        /// </summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
        {
            List<T> shuffled = new List<T>(source);
            ListExtension.Shuffle<T>(shuffled, null);
            return shuffled;
        }

        /// <summary>
        /// The element with the lowest value, among those the filter accepts (all without a filter);
        /// the first of equal ones; the default when there is none.
        /// </summary>
        public static T FindLowest<T>(this IEnumerable<T> source, Func<T, float> value, Func<T, bool> filter = null)
        {
            return ListExtension.Find(source, value, filter, -1);
        }

        /// <summary>
        /// The element with the highest value, as FindLowest.
        /// </summary>
        public static T FindHighest<T>(this IEnumerable<T> source, Func<T, float> value, Func<T, bool> filter = null)
        {
            return ListExtension.Find(source, value, filter, 1);
        }

        /// <summary>
        /// Searches a sorted list with a comparison of each element against the sought one (negative
        /// when the element comes before it): the index found, or the complement of the index where
        /// it would be inserted.
        /// </summary>
        public static int BinarySearch<T>(this List<T> list, Func<T, int> comparison)
        {
            int lower = 0;
            int upper = list.Count - 1;
            while (lower <= upper)
            {
                int middle = lower + ((upper - lower) >> 1);
                int result = comparison(list[middle]);
                if (result == 0)
                {
                    return middle;
                }

                if (result < 0)
                {
                    lower = middle + 1;
                }
                else
                {
                    upper = middle - 1;
                }
            }

            return ~lower;
        }

        private static T Find<T>(IEnumerable<T> source, Func<T, float> value, Func<T, bool> filter, int sign)
        {
            T best = default(T);
            float bestValue = 0f;
            bool found = false;
            foreach (T item in source)
            {
                if (filter != null && !filter(item))
                {
                    continue;
                }

                float itemValue = value(item);
                if (!found || sign * itemValue > sign * bestValue)
                {
                    best = item;
                    bestValue = itemValue;
                    found = true;
                }
            }

            return best;
        }
    }
}
