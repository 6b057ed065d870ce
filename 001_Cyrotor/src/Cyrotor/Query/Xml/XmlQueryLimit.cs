/*
 * Keeps a contiguous, inclusive index range of the inner query's results. From the start, LimitMin
 * and LimitMax are indices; from the end, LimitMax counts items. Negative limits mean no bound.
 * Clamp decides whether out-of-range bounds are pulled into the list or make the result empty.
 */
using System;

namespace Cyrotor.Query.Xml {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class XmlQueryLimit : IQuery
    {
        public enum Extremities
        {
            First,
            Last
        }

        /// <summary>
        /// The defaults keep every item: counting from the start, no bounds, clamping on.
        /// </summary>
        public XmlQueryLimit()
        {
            this.StartBy = Extremities.First;
            this.LimitMin = -1;
            this.LimitMax = -1;
            this.Clamp = true;
        }

        [XmlElement("From", typeof(XmlQuery))]
        public XmlQuery Query { get; set; }

        [XmlAttribute("StartBy")]
        public Extremities StartBy { get; set; }

        [XmlAttribute("LimitMin")]
        public int LimitMin { get; set; }

        [XmlAttribute("LimitMax")]
        public int LimitMax { get; set; }

        [XmlAttribute("Clamp")]
        public bool Clamp { get; set; }

        public virtual List<object> Execute(Engine engine)
        {
            if (this.Query != null)
            {
                List<object> results = this.Query.Execute(engine);
                if (results.Count > 0)
                {
                    int min = this.LimitMin;
                    int max = this.LimitMax;
                    if (this.StartBy == Extremities.First)
                    {
                        // From the start both limits are indices, so 10 items with LimitMin 2 and
                        // LimitMax 5 keep items 2 to 5.
                        if (min < 0)
                        {
                            min = 0;
                        }
                        if (max < 0)
                        {
                            max = results.Count - 1;
                        }
                    }
                    else
                    {
                        // From the end, LimitMin is ignored, and a negative LimitMax keeps all
                        // items.
                        if (max < 0)
                        {
                            min = 0;
                        }
                        else
                        {
                            // From the end, LimitMax is used as the item count; e.g. 10 items with
                            // max 3 give min 7 and max 9.
                            min = results.Count - max;
                        }
                        if (min < 0)
                        {
                            max = results.Count - 1;
                        }
                        else
                        {
                            max = results.Count - 1;
                        }
                    }
                    // Clamping pulls both bounds into [0, Count - 1]. From the end, 10 items with
                    // LimitMax 0 give min 10, clamped to 9, so the last item is kept. Without
                    // Clamp, the same case returns an empty list.
                    if (this.Clamp)
                    {
                        min = System.Math.Max(min, 0);
                        min = System.Math.Min(min, results.Count - 1);
                        max = System.Math.Max(max, 0);
                        max = System.Math.Min(max, results.Count - 1);
                    }
                    else if (min < 0 || min > results.Count - 1 || max < 0 || max > results.Count - 1)
                    {
                        return new List<object>();
                    }
                    // The item at index max is kept, so the upper bound works as inclusive
                    // here.
                    if (max < results.Count - 1)
                    {
                        // Trimming the tail first leaves the positions before it unchanged, so min
                        // still indexes from the start.
                        results.RemoveRange(max + 1, results.Count - max - 1);
                    }
                    if (min > 0)
                    {
                        results.RemoveRange(0, min);
                    }
                    results.TrimExcess();
                }
                return results;
            }
            return new List<object>();
        }
    }
}
