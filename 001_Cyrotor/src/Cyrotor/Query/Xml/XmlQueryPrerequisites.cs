/*
 * Wraps the Where list for XML serialization: each child element becomes a PathPrerequisite or
 * InterpreterPrerequisite. The array starts empty so Length is 0 when none are given, and it
 * converts implicitly to object[].
 */
namespace Cyrotor.Query.Xml
{
    using Cyrotor.Unity.Framework;
    using System.Xml.Serialization;

    public class XmlQueryPrerequisites
    {
        public XmlQueryPrerequisites()
        {
            this.Prerequisites = new object[0];
        }

        public int Length
        {
            get { return this.Prerequisites.Length; }
        }

        [XmlElement(typeof(PathPrerequisite))]
        [XmlElement(typeof(InterpreterPrerequisite))]
        public object[] Prerequisites { get; set; }

        public object this[int index]
        {
            get { return this.Prerequisites[index]; }
        }

        public static implicit operator object[] (XmlQueryPrerequisites queryPrerequisites)
        {
            return queryPrerequisites.Prerequisites;
        }
    }
}
