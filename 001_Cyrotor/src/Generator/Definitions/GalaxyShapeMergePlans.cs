/*
 * Holds the XML-loaded merge plans for one galaxy shape, keyed in its datatable by ShapeName. Each
 * plan names its size/division use cases and its blocks, and each block lists the shapes it takes.
 * PostDeserialization must run after loading so that consumers can iterate UseCases without null
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

namespace Generator.Definitions
{
	public class GalaxyShapeMergePlans : IDatatableElement
	{
		// Datatable Collection Item Selector
		[XmlAttribute("ShapeName")]
		public string ShapeName { get; set; }

		[XmlElement(Type = typeof(MergePlan), ElementName = "MergePlan")]
		public List<MergePlan> Plans { get; set; }

		[XmlIgnore]
		public StaticString Name
		{
			get { return ShapeName; }
		}

		public void PostDeserialization()
		{
			// Plans is read without a check, so the XML must yield a list here.
			foreach(var plan in Plans)
			{
				if (plan.UseCases == null)
				{
					plan.UseCases = new List<SizeDivisionUseCase>();
				}
			}
		}

		public class MergePlan
		{
			[XmlAttribute("Name")]
			public string Name { get; set; }
			[XmlAttribute("MajorSpawnBlocks")]
			public int MajorSpawnBlocks { get; set; }

			[XmlElement(Type = typeof(SizeDivisionUseCase), ElementName = "UseCase")]
			public List<SizeDivisionUseCase> UseCases { get; set; }

			/// <summary>
			/// Blocks and each block's TakenShapes get no empty default, unlike UseCases.
			/// </summary>
			[XmlElement(Type = typeof(Block), ElementName = "Block")]
			public List<Block> Blocks { get; set; }
		}

		public class SizeDivisionUseCase
		{
			[XmlAttribute("Size")]
			public string Size { get; set; }
			[XmlAttribute("Division")]
			public string Division { get; set; }
		}

		public class Block
		{
			[XmlElement("TakenShape")]
			public List<string> TakenShapes { get; set; }
		}
	}

}
