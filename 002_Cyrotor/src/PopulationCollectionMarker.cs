/*
 * Fills one collection bonus marker. The tooltip gets the bonus's parsed effects one per line. The
 * filled disk shows once the population count reaches the bonus threshold, and the circle shows
 * otherwise.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;


public class PopulationCollectionMarker : GuiBehaviour
{
	public AgeTransform Circle;

	public AgeTransform Disk;

	public void Refresh(IGuiPopulation guiPopulation, PopulationCollectionBonusTrait.Item collectionBonus, PopulationCensusArc.Side labelSide)
	{
		List<EffectDescription> list = new List<EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		simulationEffectParser.ParseSimulationDescriptors(collectionBonus.Descriptors, ref list, collectionBonus.DefaultClass, null, null, true, false, 0, 1f);
		// The content is cleared first, so the newline check below puts separators only between
		// effects.
		base.AgeTransform.AgeTooltip.Content = string.Empty;
		foreach (EffectDescription effectDescription in list)
		{
			if (!string.IsNullOrEmpty(base.AgeTransform.AgeTooltip.Content))
			{
				base.AgeTransform.AgeTooltip.Content += "\n";
			}
			base.AgeTransform.AgeTooltip.Content += effectDescription.ToString();
		}
		// Exactly one shape is visible: with a threshold of 5, a count of 5 shows the disk and a
		// count of 4 shows the circle.
		this.Disk.Visible = (guiPopulation.GetCount() >= collectionBonus.Threshold);
		this.Circle.Visible = !this.Disk.Visible;
	}
}
