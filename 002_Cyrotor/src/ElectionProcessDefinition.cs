/*
 * XML-loaded list of TaskReference elements naming the tasks an ElectionProcess builds and runs in
 * order.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class ElectionProcessDefinition : DatatableElement
{
    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "TaskReference")]
    public XmlNamedReference[] TaskReferences { get; set; }
}
