/*
 * XML model for credits: a root holds an ordered list of elements, and each XML element name maps
 * to its own subclass. Two loaders build it from a file path or from a Unity text asset; both
 * return null instead of throwing when reading or parsing fails.
 */
namespace Cyrotor.Unity.Framework {
	using System;
	using System.IO;
	using System.Xml.Serialization;
	using Cyrotor.Unity.Serialization;
	using UnityEngine;

	public class Credits {
		public Credits() {
			// A freshly built instance has an empty list rather than null.
			Elements = new Element[0];
		}

		/// <summary>
		/// Each attribute pairs an XML element name with the subclass to create, so headings,
		/// images, paragraphs and credit lines can be mixed and keep their document order.
		/// </summary>
		[XmlElement(Type = typeof(Heading), ElementName = "Heading")]
		[XmlElement(Type = typeof(H0), ElementName = "H0")]
		[XmlElement(Type = typeof(H1), ElementName = "H1")]
		[XmlElement(Type = typeof(H2), ElementName = "H2")]
		[XmlElement(Type = typeof(H3), ElementName = "H3")]
		[XmlElement(Type = typeof(Image), ElementName = "Image")]
		[XmlElement(Type = typeof(Paragraph), ElementName = "Paragraph")]
		[XmlElement(Type = typeof(CreditLine), ElementName = "CreditLine")]
		public Element[] Elements {
			get;
			set;
		}

		public static Credits Deserialize(string path) {
			Credits credits = null;
			try {
				// FileMode.Open throws on a missing file, and the catch below turns that into a
				// null result.
				using (var fileStream = new FileStream(path, FileMode.Open)) {
					var xmlSerializer = new XmlSerializer(typeof(Credits));
					credits = (Credits)xmlSerializer.Deserialize(fileStream);
				}
			} catch {
			}

			return credits;
		}

		public static Credits Deserialize(TextAsset textAsset) {
			Credits credits = null;
			try {
				using (TextReader textReader = new StringReader(textAsset.text)) {
					XmlSerializer xmlSerializer = null;
					// A serializer from the registered serialization service is preferred; a new
					// one is built only when there is no service or it returns none.
					ISerializationService serializationService = Services.GetService<ISerializationService>();
					if (serializationService != null) {
						xmlSerializer = serializationService.GetXmlSerializer<Credits>();
					}

					if (xmlSerializer == null) {
						xmlSerializer = new XmlSerializer(typeof(Credits));
					}

					credits = (Credits)xmlSerializer.Deserialize(textReader);
				}
			} catch {
			}

			return credits;
		}

		public class Element {
			public Element() {
			}
		}

		public class Heading : Element {
			public Heading() {
			}

			[XmlAttribute("Text")]
			public string Text {
				get;
				set;
			}

			[XmlAttribute("Weight")]
			public int Weight {
				get;
				set;
			}
		}

		/// <summary>
		/// The serializer runs this constructor before reading attributes, so this weight holds
		/// only when the element has no Weight attribute.
		/// </summary>
		public class H0 : Heading {
			public H0() {
				this.Weight = 0;
			}
		}

		public class H1 : Heading {
			public H1() {
				this.Weight = 1;
			}
		}

		public class H2 : Heading {
			public H2() {
				this.Weight = 2;
			}
		}

		public class H3 : Heading {
			public H3() {
				this.Weight = 3;
			}
		}

		public class Image : Element {
			public Image() {
			}

			[XmlAttribute("Src")]
			public string Src {
				get;
				set;
			}
		}

		public class Paragraph : Element {
			public Paragraph() {
			}

			[XmlAttribute("Text")]
			public string Text {
				get;
				set;
			}
		}

		public class CreditLine : Element {
			public CreditLine() {
			}

			[XmlAttribute("Name")]
			public string Name {
				get;
				set;
			}

			[XmlAttribute("Title")]
			public string Title {
				get;
				set;
			}
		}
	}
}
