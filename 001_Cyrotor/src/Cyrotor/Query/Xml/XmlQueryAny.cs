/*
 * Keeps one randomly chosen item from the inner query's results, using the engine's generator so a
 * seeded engine makes repeatable picks.
 */
namespace Cyrotor.Query.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class XmlQueryAny : IQuery
    {
        [XmlElement("From", typeof(XmlQuery))]
        public XmlQuery Query { get; set; }

        public virtual List<object> Execute(Engine engine)
        {
            if (this.Query != null)
            {
                List<object> results = this.Query.Execute(engine);
                if (results.Count > 1)
                {
                    // Trims both sides of the pick. From 5 items with index 2, items 3 and 4 are
                    // removed first, then items 0 and 1, leaving item 2. Lists of 0 or 1 items are
                    // returned as they are.
                    int index = engine.NextRandom(results.Count);
                    if (index < results.Count - 1)
                    {
                        results.RemoveRange(index + 1, results.Count - 1 - index);
                    }
                    if (index > 0)
                    {
                        results.RemoveRange(0, index);
                    }
                    results.TrimExcess();
                }
                return results;
            }
            return new List<object>();
        }

        public override string ToString()
        {
            return base.ToString().Replace("SELECT *", "SELECT any");
        }
    }
}
