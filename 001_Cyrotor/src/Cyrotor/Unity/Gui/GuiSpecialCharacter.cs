/*
 * XML record pairing a Codepoint, a Key and a Value, each read from the attribute of the same
 * name.
 */
using Cyrotor;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
	public class GuiSpecialCharacter
	{
		[XmlAttribute("Codepoint")]
		public string Codepoint
		{
			get;
			set;
		}

		[XmlAttribute("Key")]
		public string Key
		{
			get;
			set;
		}

		[XmlAttribute("Value")]
		public string Value
		{
			get;
			set;
		}
	}
}
