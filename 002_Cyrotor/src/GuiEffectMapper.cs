/*
 * Fills a table of text lines from a list of effect descriptions. LoadEffects can merge
 * descriptions that add together, simplify them, and sort them by value before binding one line
 * per description. An empty or null list clears the table instead. Merging, simplifying and
 * sorting all change the caller's list in place.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiEffectMapper : GuiBehaviour
{
	public UnityEngine.Transform EffectLinePrefab;
	public AgeTransform EffectLinesTable;
	public float ItemMargin;
	public float LineInitialSpacing = 2f;
	public float LineSpacing = 4f;
	protected bool allowLineFeed = true;

	public List<SimulationEffect.EffectDescription> EffectDescriptionsToHighlight { get; set; }

	/// <summary>
	/// The steps run in a fixed order: merge, then simplify, then sort. The list the caller passed
	/// in is modified and keeps those changes afterwards.
	/// </summary>
	public virtual void LoadEffects(List<SimulationEffect.EffectDescription> effectMapperElements, bool optimizeEffects = true, bool simplifyEffects = false, bool orderByValue = true)
	{
		if (effectMapperElements != null && effectMapperElements.Count > 0)
		{
			if (optimizeEffects)
			{
				this.OptimizeEffects(effectMapperElements, false);
			}
			if (simplifyEffects)
			{
				this.SimplifyEffects(effectMapperElements);
			}
			if (orderByValue)
			{
				effectMapperElements.Sort(new Comparison<SimulationEffect.EffectDescription>(GuiEffectMapper.EffectDescriptionComparerByValue));
			}
			// Spacing values are scaled by the current upscale factor, so they are set again on
			// each load.
			this.EffectLinesTable.VerticalMargin = this.LineInitialSpacing * AgeUtils.CurrentUpscaleFactor();
			this.EffectLinesTable.VerticalSpacing = this.LineSpacing * AgeUtils.CurrentUpscaleFactor();
			// Reserves one child per description, built from EffectLinePrefab, before
			// RefreshChildrenIList binds each child through BindEffectDescription.
			this.EffectLinesTable.ReserveChildren(effectMapperElements.Count, this.EffectLinePrefab, "Item");
			this.EffectLinesTable.RefreshChildrenIList(effectMapperElements, new AgeTransform.RefreshTableItem<SimulationEffect.EffectDescription>(this.BindEffectDescription));
			this.EffectLinesTable.ArrangeChildren(false);
		}
		else
		{
			// A null or empty list hides the lines that are already there and clears the highlight
			// list.
			this.UnloadEffects();
		}
	}

	public void UnloadEffects()
	{
		// The children stay in the table and are only made transparent, so they can be reused by
		// the next load.
		this.EffectLinesTable.Height = 0f;
		for (int i = 0; i < this.EffectLinesTable.Children.Count; i++)
		{
			this.EffectLinesTable.Children[i].Alpha = 0f;
		}
		this.EffectDescriptionsToHighlight = null;
	}

	public void ParseTooltipEffects(GuiElement guiElement)
	{
	}

	/// <summary>
	/// The label is looked up on the item first and then on its children. A description's ToString
	/// text becomes the line text.
	/// </summary>
	protected virtual void BindEffectDescription(AgeTransform tableitem, SimulationEffect.EffectDescription elementDescription, int index)
	{
		tableitem.PixelMarginLeft = this.ItemMargin * AgeUtils.CurrentUpscaleFactor();
		tableitem.ComputeExtents(0f, 0f);
		AgePrimitiveLabel agePrimitiveLabel = tableitem.GetComponent<AgePrimitiveLabel>();
		if (agePrimitiveLabel == null)
		{
			agePrimitiveLabel = tableitem.GetComponentInChildren<AgePrimitiveLabel>();
		}
		agePrimitiveLabel.Text = elementDescription.ToString();
	}

	/// <summary>
	/// Sorts by ValueFloat from largest to smallest. Ties are then broken by From, On, By and Per
	/// in that order. Each of these fields counts only when both sides are non-null; otherwise it
	/// is treated as equal. For example, values 5 and 3 put 5 first. Two values of 4 fall back to
	/// comparing From.
	/// </summary>
	private static int EffectDescriptionComparerByValue(SimulationEffect.EffectDescription left, SimulationEffect.EffectDescription right)
	{
		int comparison = -left.ValueFloat.CompareTo(right.ValueFloat);
		if (comparison == 0)
		{
			if (left.From != null && right.From != null)
			{
				comparison = left.From.CompareTo(right.From);
			}
			if (comparison == 0)
			{
				if (left.On != null && right.On != null)
				{
					comparison = left.On.CompareTo(right.On);
				}
				if (comparison == 0)
				{
					if (left.By != null && right.By != null)
					{
						comparison = left.By.CompareTo(right.By);
					}
					if (comparison == 0 && left.Per != null && right.Per != null)
					{
						comparison = left.Per.CompareTo(right.Per);
					}
				}
			}
		}
		return comparison;
	}

	/// <summary>
	/// Compares each pair (i, j) with j &gt; i. When the two can be merged, j is folded into i and
	/// then removed. j counts downwards so that RemoveAt(j) does not skip elements that have not
	/// been checked yet. Values are signed by their operator before the sum is taken. For example,
	/// "+3" merged with "-5" gives 3 + (-5) = -2, which is stored as operator "-" and value 2. A
	/// sum of exactly 0 is also stored with "-".
	/// </summary>
	private void OptimizeEffects(List<SimulationEffect.EffectDescription> effectMapperElements, bool removeDuplicates = false)
	{
		for (int i = 0; i < effectMapperElements.Count; i++)
		{
			for (int j = effectMapperElements.Count - 1; j > i; j--)
			{
				if (effectMapperElements[i].CanBeOptimizedWithAdditionWise(effectMapperElements[j]))
				{
					float total = effectMapperElements[i].ValueFloat;
					float otherValue = effectMapperElements[j].ValueFloat;
					if (effectMapperElements[i].Operator == "-")
					{
						total *= -1f;
					}
					if (effectMapperElements[j].Operator == "-")
					{
						otherValue *= -1f;
					}
					// When removeDuplicates is true, i keeps its own signed value and j is simply
					// dropped instead of being added in.
					if (!removeDuplicates)
					{
						total += otherValue;
					}
					if (total > 0f)
					{
						effectMapperElements[i].Operator = "+";
					}
					else
					{
						effectMapperElements[i].Operator = "-";
						total *= -1f;
					}
					effectMapperElements[i].ValueFloat = total;
					effectMapperElements[i].Value = total.ToString(effectMapperElements[i].ValueFormat);
					effectMapperElements.RemoveAt(j);
				}
			}
		}
	}

	/// <summary>
	/// Simplifies each description first. It then removes the duplicates this creates, keeping the
	/// first one, instead of adding their values together.
	/// </summary>
	private void SimplifyEffects(List<SimulationEffect.EffectDescription> effectMapperElements)
	{
		for (int i = 0; i < effectMapperElements.Count; i++)
		{
			effectMapperElements[i].SimplifyEffect();
		}
		this.OptimizeEffects(effectMapperElements, true);
	}
}
