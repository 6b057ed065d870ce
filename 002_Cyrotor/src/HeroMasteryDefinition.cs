/*
 * Mastery definition that adds no members to DatatableElement.
 */
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class HeroMasteryDefinition : DatatableElement
{
}
