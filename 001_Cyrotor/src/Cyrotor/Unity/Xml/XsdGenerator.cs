namespace Cyrotor.Unity.Xml
{
    using Cyrotor;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// Declares XsdGenerator, a class with no members.
    /// </summary>
    public class XsdGenerator
    {
    }
}
