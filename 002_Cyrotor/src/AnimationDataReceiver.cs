/*
 * Applies animation parameters from any number of bound providers to the first Animator found in
 * its children, including inactive ones. Provider change events only set a dirty flag. LateUpdate
 * then clears the flag and applies every provider's data, so a burst of changes costs one refresh
 * per frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationDataReceiver : MonoBehaviour, IAnimationDataReceiver
{
	private Animator animator;

	private bool isDirty;

	private List<IAnimationDataProvider> providers = new List<IAnimationDataProvider>();

	public void Bind(IAnimationDataProvider provider)
	{
		// Binding the same provider twice is ignored; a new binding marks the receiver dirty so
		// its current data is applied on the next LateUpdate.
		if (!providers.Contains(provider))
		{
			providers.Add(provider);
			provider.OnAnimationDataChanged += Provider_OnAnimationDataChanged;
			isDirty = true;
		}
	}

	public void Unbind(IAnimationDataProvider provider)
	{
		// Unbinding does not mark the receiver dirty, so parameters already set on the Animator
		// stay.
		provider.OnAnimationDataChanged -= Provider_OnAnimationDataChanged;
		providers.Remove(provider);
	}

	protected virtual void Awake()
	{
		animator = GetComponentInChildren<Animator>(includeInactive: true);
	}

	protected virtual void OnDestroy()
	{
		if (providers == null)
		{
			return;
		}
		for (int i = 0; i < providers.Count; i++)
		{
			if (providers[i] != null)
			{
				providers[i].OnAnimationDataChanged -= Provider_OnAnimationDataChanged;
			}
		}
	}

	protected virtual void LateUpdate()
	{
		if (isDirty)
		{
			// The flag is cleared before Refresh; if the Animator is missing or inactive the data
			// is skipped, and nothing is tried again until a provider reports another change.
			isDirty = false;
			Refresh();
		}
	}

	private void Refresh()
	{
		if (!(animator == null) && animator.isActiveAndEnabled)
		{
			for (int i = 0; i < providers.Count; i++)
			{
				IAnimationDataProvider animationDataProvider = providers[i];
				if (animationDataProvider == null)
				{
					continue;
				}
				IEnumerable<AnimationData> animationDatas = animationDataProvider.GetAnimationDatas(this);
				foreach (AnimationData item in animationDatas)
				{
					ApplyAnimationData(item);
				}
			}
		}
	}

	private void ApplyAnimationData(AnimationData data)
	{
		// Value is cast to the type the event type names; events with any other type are ignored.
		switch (data.Type)
		{
		case AnimationEventType.Trigger:
			animator.SetTrigger(data.Name);
			break;
		case AnimationEventType.Boolean:
			animator.SetBool(data.Name, (bool)data.Value);
			break;
		case AnimationEventType.Integer:
			animator.SetInteger(data.Name, (int)data.Value);
			break;
		case AnimationEventType.FloatingPoint:
			animator.SetFloat(data.Name, (float)data.Value);
			break;
		}
	}

	private void Provider_OnAnimationDataChanged()
	{
		isDirty = true;
	}
}
