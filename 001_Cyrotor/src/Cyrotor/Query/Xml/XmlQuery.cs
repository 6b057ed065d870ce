/*
 * Describes one XML-deserialized query: a Source keyword string, optional Where prerequisites and
 * an optional OrderBy sorter. Execute sends the keywords to Engine.Query, narrows the results with
 * each prerequisite in turn through Engine.Filter, then orders them through Engine.Sort.
 */
namespace Cyrotor.Query.Xml
{
    using System.Xml.Serialization;
    using System;
    using System.Text;
    using System.Collections.Generic;

    public class XmlQuery : IQuery
    {
        /// <summary>
        /// Any of these characters splits the Source text into keywords.
        /// </summary>
        public static char[] Separators = new char[] { '.', ',', ';', '/', '\\', ' ', '\t' };

        private string source;

        [XmlIgnore]
        public StaticString[] Source { get; private set; }

        [XmlAttribute("Source")]
        public string XmlSerializableSource
        {
            get { return this.source; }
            // Splitting keeps empty entries, so "a..b" yields three keywords with an empty one in
            // the middle. Source is rebuilt on every set.
            set 
            {
                this.source = value;
                string[] source = value.Split(Separators, StringSplitOptions.None);
                this.Source = new StaticString[source.Length];
                for (int i = 0; i < source.Length; i++)
                {
                    this.Source[i] = new StaticString(source[i]);
                }
            }
        }

        [XmlElement("Where")]
        public XmlQueryPrerequisites Prerequisites { get; set; }

        [XmlElement("OrderBy")]
        public XmlQuerySorter SorterContainer { get; set; }

        /// <summary>
        /// Prerequisites combine as AND: each one filters the output of the previous one and is
        /// looked up by its own runtime type. A missing or empty Source gives an empty list without
        /// calling the engine.
        /// </summary>
        public virtual List<object> Execute(Engine engine)
        {
            if (this.Source != null && this.Source.Length > 0)
            {
                try
                {
                    var results = engine.Query(this.Source);
                    if (this.Prerequisites != null && this.Prerequisites.Length > 0)
                    {
                        for (int i = 0; i < this.Prerequisites.Length; i++)
                        {
                            results = engine.Filter(results, this.Prerequisites[i]);
                        }
                    }
                    if (this.SorterContainer != null && this.SorterContainer.Sorter != null)
                    {
                        results = engine.Sort(results, this.SorterContainer.Sorter);
                    }
                    return new List<object>(results);
                }
                catch
                {
                    throw;
                }
            }
            return new List<object>();
        }

        /// <summary>
        /// Shows the raw Source text and each prerequisite as TypeName(value), joined by AND; the
        /// sorter is left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat("SELECT * FROM {0}", this.source);
            if (this.Prerequisites != null && this.Prerequisites.Length > 0)
            {
                stringBuilder.Append(" WHERE ");
                for (int i = 0; i < this.Prerequisites.Length; i++)
                {
                    if (i > 0)
                    {
                        stringBuilder.Append(" AND ");
                    }
                    stringBuilder.AppendFormat("{0}({1}) ", this.Prerequisites[i].GetType().Name, this.Prerequisites[i].ToString());
                }
            }
            return stringBuilder.ToString();
        }
    }
}
