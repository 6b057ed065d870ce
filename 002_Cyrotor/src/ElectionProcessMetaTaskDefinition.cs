/*
 * Task definition whose SubTaskReference elements list the subtasks an ElectionProcessMetaTask
 * runs.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

public class ElectionProcessMetaTaskDefinition : ElectionProcessTaskDefinition
{
    [XmlElement("SubTaskReference")]
    public XmlNamedReference[] SubTaskReferences { get; set; }
}
