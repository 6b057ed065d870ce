/*
 * Shuffles the inner query's results in place with a Cyrotor.Utilities.Random seeded from the
 * engine's generator, so seeding the engine makes the order repeatable. Lists of fewer than two
 * items come back unchanged, and a missing inner query gives an empty list.
 */
namespace Cyrotor.Query.Xml
{
    using Cyrotor.Extensions;
    using Cyrotor.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class XmlQueryRandomize : IQuery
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
                    results.Shuffle(new Cyrotor.Utilities.Random(engine.NextRandom(int.MaxValue)));
                }
                return results;
            }
            return new List<object>();
        }

        public override string ToString()
        {
            return base.ToString().Replace("SELECT *", "SELECT randomize(*)");
        }
    }
}
