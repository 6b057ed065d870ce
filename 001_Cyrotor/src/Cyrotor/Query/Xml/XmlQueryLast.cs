/*
 * Reduces the inner query's results to the last item; without an inner query, the list is empty.
 */
namespace Cyrotor.Query.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class XmlQueryLast : IQuery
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
                    // Reversing moves the last item to index 0, so the same trimming as in
                    // XmlQueryFirst keeps it.
                    results.Reverse();
                    results.RemoveRange(1, results.Count - 1);
                    results.TrimExcess();
                }
                return results;
            }
            return new List<object>();
        }

        public override string ToString()
        {
            return base.ToString().Replace("SELECT *", "SELECT last");
        }
    }
}
