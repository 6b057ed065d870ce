/*
 * Empty XML-serializable datatable element; it adds no members.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlTypeAttribute("CameraSettingsConfig")]
public class CameraSettingsConfig : DatatableElement
{
}
