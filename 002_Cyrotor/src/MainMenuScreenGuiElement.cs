/*
 * Holds the main menu layout read from XML. Entry elements sit directly under the window, each
 * with Name, Colored and Enabled attributes and its own SubEntry elements that carry the same
 * three attributes. SubEntry has no children, so the menu is at most two levels deep.
 */
using Cyrotor.Unity.Gui;
using System;

public class MainMenuScreenGuiElement : WindowGuiElement
{
	public MainMenuScreenGuiElement() : base()
	{
	}

	[System.Xml.Serialization.XmlElement(ElementName = "Entry", Type = typeof(MainMenuScreenGuiElement.MainMenuEntry))]
	public MainMenuScreenGuiElement.MainMenuEntry[] Entries
	{
		get;
		set;
	}

	public class MainMenuEntry
	{
		[System.Xml.Serialization.XmlAttribute]
		public string Name

		{
			get;
			set;
		}

		[System.Xml.Serialization.XmlAttribute]
		public bool Colored
		{
			get;
			set;
		}

		[System.Xml.Serialization.XmlAttribute]
		public bool Enabled
		{
			get;
			set;
		}

		/// <summary>
		/// Nested SubEntry elements appear directly inside their Entry, with no wrapping list
		/// element.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "SubEntry", Type = typeof(MainMenuScreenGuiElement.MainMenuSubEntry))]
		public MainMenuScreenGuiElement.MainMenuSubEntry[] SubEntries
		{
			get;
			set;
		}
	}

	public class MainMenuSubEntry
	{
		[System.Xml.Serialization.XmlAttribute]
		public string Name
		{
			get;
			set;
		}

		[System.Xml.Serialization.XmlAttribute]
		public bool Colored
		{
			get;
			set;
		}

		[System.Xml.Serialization.XmlAttribute]
		public bool Enabled
		{
			get;
			set;
		}
	}
}
