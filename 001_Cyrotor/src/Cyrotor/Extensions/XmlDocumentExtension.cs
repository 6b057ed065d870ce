/*
 * Ensures the node an XPath names exists and returns it. Each regex match is one step: the path
 * built so far is tried with SelectSingleNode, and only a step that selects nothing is created
 * under the previous step's node.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Cyrotor.Extensions
{
	public static class XmlDocumentExtension
	{
		public static XmlNode CreateNodeFromXPath(this XmlDocument xmlDocument, string xpath)
		{
			// Group 1 is an element name, groups 3 and 4 an optional [@name='value'] predicate,
			// and group 5 a /@name attribute step; text that matches none of these is skipped.
			Regex regex = new Regex("/+([\\w]+)(\\[@([\\w]+)='([^']*)'\\])?|/@([\\w]+)");
			Match match = regex.Match(xpath);

			XmlNode root = xmlDocument.DocumentElement;
			StringBuilder xpathBuilder = new StringBuilder();

			while (match.Success)
			{
				string matchValue = match.Groups[0].Value;
				string name = match.Groups[1].Value;
				string attributeName = match.Groups[3].Value;
				string attributeValue = match.Groups[4].Value;
				string attributeOnlyName = match.Groups[5].Value;

				XmlNode child;

				xpathBuilder.Append(matchValue);
				string internalXpath = xpathBuilder.ToString();
				child = xmlDocument.SelectSingleNode(internalXpath);

				if (child == null)
				{
					// An attribute step adds an empty attribute to the current element and
					// reselects it, so the returned node is that attribute.
					if (!string.IsNullOrEmpty(attributeOnlyName))
					{
						((XmlElement)root).SetAttribute(attributeOnlyName, string.Empty);
						child = xmlDocument.SelectSingleNode(internalXpath);
					}
					else if (!string.IsNullOrEmpty(name))
					{
						XmlElement e = xmlDocument.CreateElement(name);
						if (!string.IsNullOrEmpty(attributeName))
						{
							e.SetAttribute(attributeName, attributeValue);
						}
						root.AppendChild(e);
						child = e;
					}
					else
					{
						throw new FormatException(string.Format("The given xpath is not supported: \"{0}\".", internalXpath));
					}
				}

				root = child;
				match = match.NextMatch();
			}

			return root;
		}
	}
}
