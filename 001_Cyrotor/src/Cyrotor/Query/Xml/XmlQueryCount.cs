/*
 * Replaces the inner query's results with a single float holding their count, so three items give
 * a list containing 3f. Without an inner query, the list is empty.
 */
namespace Cyrotor.Query.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class XmlQueryCount : IQuery
    {
        [XmlElement("From", typeof(XmlQuery))]
        public XmlQuery Query { get; set; }

        public virtual List<object> Execute(Engine engine)
        {
            if (this.Query != null)
            {
                List<object> results = this.Query.Execute(engine);
                int count = results.Count;
                return new List<object>(1) { (float)count };
            }
            return new List<object>(0);
        }

        public override string ToString()
        {
            return base.ToString().Replace("SELECT *", "SELECT count(*)");
        }
    }
}
