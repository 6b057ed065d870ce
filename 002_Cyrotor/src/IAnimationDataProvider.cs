/*
 * Supplies animation data for a given receiver and raises a parameterless event when that data
 * changes.
 */
using System;
using System.Collections.Generic;
public interface IAnimationDataProvider
{
	event Action OnAnimationDataChanged;

	IEnumerable<AnimationData> GetAnimationDatas(IAnimationDataReceiver receiver);
}
