/*
 * Holds the OrderBy object passed to Engine.Sort; null means no sorting.
 */
namespace Cyrotor.Query.Xml
{
    public class XmlQuerySorter
    {
        public XmlQuerySorter()
        {
            this.Sorter = null;
        }

        public object Sorter { get; set; }
    }
}
