/*
 * Returns a list of descriptor effect sets for a requested panel effect set.
 */
using System.Collections.Generic;

public interface IDescriptorEffectSetProvider
{
	List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet);
}
