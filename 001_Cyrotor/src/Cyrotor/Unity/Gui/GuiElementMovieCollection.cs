/*
 * Maps movie types to paths for XML Movie elements. Both indexers scan in array order and return
 * the path of the first matching Type, or an empty string when the array is null or nothing
 * matches.
 */
using System;
using System.Xml.Serialization;
namespace Cyrotor.Unity.Gui
{
	public class GuiElementMovieCollection
	{
		public struct MovieDefinition
		{
			[XmlAttribute("Path")]
			public string Path;
			[XmlIgnore]
			public StaticString Type;
			[XmlAttribute("Type")]
			public string XmlSerializableType
			{
				get
				{
					return (string)this.Type;
				}
				set
				{
					this.Type = (StaticString)value;
				}
			}
		}
		[XmlElement("Movie")]
		public GuiElementMovieCollection.MovieDefinition[] MovieDefinitions
		{
			get;
			set;
		}
		public string this[StaticString value]
		{
			get
			{
				if (this.MovieDefinitions != null)
				{
					for (int i = 0; i < this.MovieDefinitions.Length; i++)
					{
						if (this.MovieDefinitions[i].Type == value)
						{
							return this.MovieDefinitions[i].Path;
						}
					}
				}
				return string.Empty;
			}
		}
		/// <summary>
		/// This overload converts the key to StaticString on every iteration before comparing.
		/// </summary>
		public string this[string value]
		{
			get
			{
				if (this.MovieDefinitions != null)
				{
					for (int i = 0; i < this.MovieDefinitions.Length; i++)
					{
						if (this.MovieDefinitions[i].Type == (StaticString)value)
						{
							return this.MovieDefinitions[i].Path;
						}
					}
				}
				return string.Empty;
			}
		}
	}
}
