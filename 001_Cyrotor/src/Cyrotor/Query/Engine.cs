/*
 * Runs keyword queries over registered data sources, then filters and sorts the results. A query
 * is an array of keywords. The first keyword must have a plain Enumerable registered, and it
 * yields the starting items. Each following keyword is a parametized enumerator chosen by keyword
 * and by each item's runtime type; it expands every item into the next level, and the lists are
 * flattened. Filters and sorters are keyed first by the type of the filter or sorter object, then
 * by the item type, and are stored as object-typed wrappers that cast back when called.
 */
namespace Cyrotor.Query
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Cyrotor.Utilities;

    public class Engine
    {
        /// <summary>
        /// Produces the starting items for a first keyword, and receives the keyword it was looked
        /// up under.
        /// </summary>
        public delegate IEnumerable Enumerable(StaticString keyword);
        /// <summary>
        /// Expands one source item into the items for the next keyword.
        /// </summary>
        public delegate IEnumerable ParametizedEnumerable<T>(T source);
        /// <summary>
        /// Returns false to drop the item.
        /// </summary>
        public delegate bool ParametizedFilter<F, T>(F filter, T source);
        /// <summary>
        /// Returns the items reordered; a null return leaves the input order.
        /// </summary>
        public delegate IEnumerable ParametizedSorter<S, T>(S sorter, IEnumerable<T> source);

        private Dictionary<StaticString, Enumerable> enumerators = new Dictionary<StaticString, Enumerable>();
        /// <summary>
        /// Keyed by keyword, then by exact source type; lookups walk up the item's base classes.
        /// </summary>
        private Dictionary<StaticString, Dictionary<Type, ParametizedEnumerable<object>>> parametizedEnumerators = new Dictionary<StaticString, Dictionary<Type, ParametizedEnumerable<object>>>();

        /// <summary>
        /// Keyed by filter object type, then by item type.
        /// </summary>
        private Dictionary<Type, Dictionary<Type, ParametizedFilter<object, object>>> parametizedFilters = new Dictionary<Type, Dictionary<Type, ParametizedFilter<object, object>>>();
        private Dictionary<Type, Dictionary<Type, ParametizedSorter<object, object>>> parametizedSorters = new Dictionary<Type, Dictionary<Type, ParametizedSorter<object, object>>>();

        /// <summary>
        /// Keywords added by RegisterTemporaryEnumerable and not yet flushed.
        /// </summary>
        private List<StaticString> temporaryEnumarableKeyword = new List<StaticString>();

        private System.Random random = new System.Random();

        public Engine()
        {
        }

        /// <summary>
        /// Returns a value in [0, maxValue); the sequence repeats after SetRandomSeed with the same
        /// seed.
        /// </summary>
        public int NextRandom(int maxValue)
        {
            return this.random.Next(maxValue);
        }

        public void SetRandomSeed(int seed)
        {
            this.random = new System.Random(seed);
        }

        /// <summary>
        /// Keeps the items that pass every filter registered for the filter object's exact runtime
        /// type whose input type is assignable from the item's type. A filter registered for a base
        /// class therefore also runs on derived items. Items that no filter applies to are kept,
        /// and a null filter object throws. When nothing is registered for the filter type, a copy
        /// of the input is returned.
        /// </summary>
        public List<object> Filter<F>(IEnumerable<object> input, F filter)
        {
            Dictionary<Type, ParametizedFilter<object, object>> parametizedFilters;
            if (this.parametizedFilters.TryGetValue(filter.GetType(), out parametizedFilters))
            {
                List<object> output = new List<object>();
                Type sameObjectInputType = null;

                IEnumerator enumerator = input.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // Each item's own type is used to pick its filters; a null item throws.
                    sameObjectInputType = enumerator.Current.GetType();
                    bool remove = false;
                    // Stops at the first failing filter, since every applicable filter must pass.
                    foreach (KeyValuePair<Type, ParametizedFilter<object, object>> pair in parametizedFilters)
                    {
                        if (pair.Key.IsAssignableFrom(sameObjectInputType))
                        {
                            ParametizedFilter<object, object> parametizedFilter = pair.Value;
                            if (false == parametizedFilter(filter, enumerator.Current))
                            {
                                remove = true;
                                break;
                            }
                        }
                    }
                    if (false == remove)
                    {
                        output.Add(enumerator.Current);
                    }
                }

                return output;
            }
            return new List<object>(input);
        }

        /// <summary>
        /// Uses only the sorter registered for the exact type of the first non-null item, with no
        /// base-class lookup, and passes it the whole input. When no sorter applies, the input is
        /// copied unchanged.
        /// </summary>
        public List<object> Sort<S>(IEnumerable<object> input, S sorter)
        {
            //Check if we have any parametized sorter for such filter
            Dictionary<Type, ParametizedSorter<object, object>> parametizedSorters;
            if (this.parametizedSorters.TryGetValue(sorter.GetType(), out parametizedSorters))
            {
                //Get the first item that is not null in the collection, and grab its type
                object firstMatch = input.FirstOrDefault((object match) => { return match != null; });
                if (firstMatch != null)
                {
                    Type firstMatchType = firstMatch.GetType();
                    ParametizedSorter<object, object> parametizedSorter;

                    if (parametizedSorters.TryGetValue(firstMatchType, out parametizedSorter) == true)
                    {
                        IEnumerable objResult = parametizedSorter(sorter, input);
                        if (objResult != null)
                        {
                            // Cast is needed because the sorter returns a non-generic IEnumerable.
                            IEnumerable<object> resultEnumerable = objResult.Cast<object>();
                            return resultEnumerable.ToList();
                        }
                    }
                }
            }
            return new List<object>(input);
        }

        /// <summary>
        /// Wraps the typed filter in an object-typed lambda keyed by F, then T, so the casts run on
        /// each call. A duplicate pair logs a warning and returns false, and the first filter
        /// stays.
        /// </summary>
        public bool RegisterParametizedFilter<F, T>(ParametizedFilter<F, T> filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }
            Dictionary<Type, ParametizedFilter<object, object>> dictionary;
            if (!this.parametizedFilters.TryGetValue(typeof(F), out dictionary))
            {
                dictionary = new Dictionary<Type, ParametizedFilter<object, object>>();
                this.parametizedFilters.Add(typeof(F), dictionary);
            }
            if (dictionary.ContainsKey(typeof(T)))
            {
                Diagnostics.LogWarning("A parametized filter of type '{0}' was already registered for input type of '{1}'.", new object[]
                {
                typeof(F),
                typeof(T)
                });
                return false;
            }
            dictionary.Add(typeof(T), ((object f, object t) => filter((F)f, (T)t)));
            return true;
        }

        /// <summary>
        /// Same scheme as for filters, except the items are cast lazily through Cast&lt;T&gt;. A
        /// mismatched item throws only when the sorter enumerates it.
        /// </summary>
        public bool RegisterParametizedSorter<S, T>(ParametizedSorter<S, T> sorter)
        {
            if (sorter == null)
            {
                throw new ArgumentNullException("sorter");
            }
            Dictionary<Type, ParametizedSorter<object, object>> dictionary;
            if (!this.parametizedSorters.TryGetValue(typeof(S), out dictionary))
            {
                dictionary = new Dictionary<Type, ParametizedSorter<object, object>>();
                this.parametizedSorters.Add(typeof(S), dictionary);
            }
            if (dictionary.ContainsKey(typeof(T)))
            {
                Diagnostics.LogWarning("A parametized sorter of type '{0}' was already registered for input type of '{1}'.", new object[]
                {
                typeof(S),
                typeof(T)
                });
                return false;
            }
            dictionary.Add(typeof(T), (object s, IEnumerable<object> t) => sorter((S)s, t.Cast<T>()));
            return true;
        }

        /// <summary>
        /// A null or empty query logs and returns null rather than an empty list, and an unknown
        /// first keyword throws InvalidQueryException. For example, query [A, B], where A yields 2
        /// items and B yields 3 for each, returns 6 items grouped in A's order.
        /// </summary>
        public List<object> Query(StaticString[] query)
        {
            if (query == null)
            {
                Diagnostics.LogError("Query is null.");
                return null;
            }
            if (query.Length == 0)
            {
                Diagnostics.LogWarning("Query is empty.");
                return null;
            }

            List<object> results = new List<object>();
            try
            {
                Enumerable firstKeywordEnumerator;
                if (this.enumerators.TryGetValue(query[0], out firstKeywordEnumerator))
                {
                    // The keyword is passed back to its own enumerator, so one delegate registered
                    // under several keywords can tell them apart.
                    IEnumerator enumerator = firstKeywordEnumerator(query[0]).GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        results.Add(enumerator.Current);
                    }

                    // Each first-level item is expanded through the rest of the chain, and only
                    // the final level is returned.
                    if (query.Length > 1)
                    {
                        List<object> otherResults = new List<object>();
                        for (int i = 0; i < results.Count; i++)
                        {
                            object item = results[i];
                            enumerator = this.Query(query, 1, item).GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                otherResults.Add(enumerator.Current);
                            }
                        }
                        results = otherResults;
                    }
                }
                else
                {
                    throw new InvalidQueryException("Error while processing the query; keyword '{0}' is unknown.", query[0]);
                }
            }
            catch
            {
                throw;
            }

            return results;
        }

        /// <summary>
        /// A null delegate throws. An empty keyword or an existing registration logs and returns
        /// false, leaving the old entry in place.
        /// </summary>
        public bool RegisterEnumerable(StaticString keyword, Enumerable enumerable)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException("enumerator");
            }
            if (StaticString.IsNullOrEmpty(keyword))
            {
                Diagnostics.LogError("Cannot register an enumerator when the keyword is null or empty.");
                return false;
            }
            if (this.enumerators.ContainsKey(keyword))
            {
                Diagnostics.LogWarning("An enumerator was already registered for keyword '{0}'.", keyword);
                return false;
            }
            this.enumerators.Add(keyword, enumerable);
            return true;
        }

        /// <summary>
        /// Several types may share one keyword; each type gets its own expander, wrapped so the
        /// source is cast back to T.
        /// </summary>
        public bool RegisterParametizedEnumerable<T>(StaticString keyword, ParametizedEnumerable<T> enumerator)
        {
            if (enumerator == null)
            {
                throw new ArgumentNullException("enumerator");
            }
            if (StaticString.IsNullOrEmpty(keyword))
            {
                Diagnostics.LogError("Cannot register an enumerator when the keyword is null or empty.");
                return false;
            }
            Dictionary<Type, ParametizedEnumerable<object>> dictionary;
            if (!this.parametizedEnumerators.TryGetValue(keyword, out dictionary))
            {
                dictionary = new Dictionary<Type, ParametizedEnumerable<object>>();
                this.parametizedEnumerators.Add(keyword, dictionary);
            }
            if (dictionary.ContainsKey(typeof(T)))
            {
                Diagnostics.LogWarning("A parametized enumerator was already registered for keyword '{0}' and type of '{1}'.", keyword, typeof(T));
                return false;
            }
            dictionary.Add(typeof(T), ((object t) => enumerator((T)t)));
            return true;
        }

        /// <summary>
        /// Only keywords that registered successfully are recorded, so a flush leaves in place an
        /// enumerator registered permanently under the same keyword.
        /// </summary>
        public bool RegisterTemporaryEnumerable(StaticString keyword, Enumerable enumerable)
        {
            if (this.RegisterEnumerable(keyword, enumerable))
            {
                this.temporaryEnumarableKeyword.Add(keyword);
                return true;
            }
            return false;
        }

        public bool FlushTemporaryEnumerables()
        {
            bool success = true;
            for (int i = 0; i < this.temporaryEnumarableKeyword.Count; i++)
            {
                // A failure is reported but does not stop the remaining keywords from being
                // unregistered, and the list is cleared either way.
                if (!this.UnRegisterEnumerable(this.temporaryEnumarableKeyword[i]))
                {
                    success = false;
                }
            }
            this.temporaryEnumarableKeyword.Clear();
            return success;
        }

        /// <summary>
        /// Removes plain enumerators only; parametized ones stay registered.
        /// </summary>
        public bool UnRegisterEnumerable(StaticString keyword)
        {
            if (StaticString.IsNullOrEmpty(keyword))
            {
                Diagnostics.LogError("Cannot unregister an enumerator when the keyword is null or empty.");
                return false;
            }
            if (!this.enumerators.ContainsKey(keyword))
            {
                Diagnostics.LogWarning("There isn't any enumerator registered for keyword '{0}'.", keyword);
                return false;
            }
            this.enumerators.Remove(keyword);
            return true;
        }

        /// <summary>
        /// Looks up the expander for this keyword by the source's runtime type, then by each base
        /// class up to object; interfaces are not searched. For example, an expander registered for
        /// Base serves a Derived item on the second step. The results are recursed for the
        /// remaining keywords and flattened in order.
        /// </summary>
        private IEnumerable<object> Query(StaticString[] query, int position, object source)
        {
            Dictionary<Type, ParametizedEnumerable<object>> dictionary;
            if (this.parametizedEnumerators.TryGetValue(query[position], out dictionary))
            {
                for (Type type = source.GetType(); type != null; type = type.BaseType)
                {
                    ParametizedEnumerable<object> enumerator;
                    if (dictionary.TryGetValue(type, out enumerator))
                    {
                        List<object> list = new List<object>();
                        IEnumerator resultEnumerator = enumerator(source).GetEnumerator();
                        while (resultEnumerator.MoveNext())
                        {
                            list.Add(resultEnumerator.Current);
                        }
                        if (position < query.Length - 1)
                        {
                            List<object> nextResults = new List<object>();
                            for (int j = 0; j < list.Count; j++)
                            {
                                resultEnumerator = this.Query(query, position + 1, list[j]).GetEnumerator();
                                while (resultEnumerator.MoveNext())
                                {
                                    nextResults.Add(resultEnumerator.Current);
                                }
                            }
                            list = nextResults;
                        }
                        return list;
                    }
                }
                // The keyword is known, but no registered type fits the source or its base
                // classes.
                throw new InvalidQueryException("Error while processing the query; parametized keyword '{0}' matches no source type of '{1}'.", query[position], source.GetType().ToString());
            }
            throw new InvalidQueryException("Error while processing the query; parametized keyword '{0}' is unknown.", query[position]);
        }
    }
}
