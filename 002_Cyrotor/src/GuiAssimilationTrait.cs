/*
 * Presents a faction trait gained through assimilation, where its strength is the number of minor
 * empires providing it. GetDescriptors repeats the trait's descriptors once per provider.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiAssimilationTrait : GuiFactionTrait, IAssimilationInfoProvider
{
	 
	/// <summary>
	/// The providers are enumerated once into an array, and Level is that array's length.
	/// </summary>
	public GuiAssimilationTrait(FactionTrait trait, IEnumerable<MinorEmpire> providers) : base(trait)
	{
		TraitProviders = providers.ToArray();
	}

		public override string TooltipClass
	{
		get
		{
			return "AssimilationTrait";
		}
	}

		public override string Category
	{
		get
		{
			return "CategoryAssimilationTrait";
		}
	}

		public MinorEmpire[] TraitProviders { get; private set; }

	public int Level
	{
		get
		{
			return TraitProviders.Length;
		}
	}

	 
	/// <summary>
	/// With 3 providers and a trait of 2 descriptors, this yields 6 descriptors, the same pair
	/// three times; with no providers it yields none.
	/// </summary>
	public override IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		int indexLevel = 0;
		while (indexLevel < Level)
		{
			foreach (SimulationDescriptor desc in FactionTrait.Descriptors)
			{
				yield return desc;
			}
			indexLevel++;
		}
		yield break;
	}

	 
	public override string ToString()
	{
		return "GuiAssimilationTrait  - " + Name;
	}
}
