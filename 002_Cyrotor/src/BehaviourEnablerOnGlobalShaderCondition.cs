/*
 * Turns a set of behaviours on or off and hides or unhides a set of FX colliders, depending on
 * whether a global shader float is above zero. Start resolves the property name to an id once, and
 * Update reads the value every frame and applies changes only when the on/off state flips.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using System;
using UnityEngine;

/// <summary>
/// Runs in the editor as well, so the toggling also takes effect outside play mode.
/// </summary>
[ExecuteInEditMode]
public class BehaviourEnablerOnGlobalShaderCondition : MonoBehaviour
{
	public BehaviourEnablerOnGlobalShaderCondition()
	{
	}

	public void Start()
	{
		this.shaderPropertyId = HxGlobalShaderState.PropertyToId(this.shaderPropertyName);
	}

	public void Update()
	{
		float globalFloat = HxGlobalShaderState.GetGlobalFloat(this.shaderPropertyId, true);
		this.EnableOrDisableBehavioursToEnable(globalFloat);
	}

	/// <summary>
	/// A value above zero counts as on; zero or negative counts as off. The cached flag starts
	/// false, so nothing is touched until the value first turns positive. Null arrays count as
	/// empty, and null entries are skipped.
	/// </summary>
	private void EnableOrDisableBehavioursToEnable(float currentValue)
	{
		bool shouldEnable = currentValue > 0f;
		if (shouldEnable != this.behavioursAreEnabled)
		{
			this.behavioursAreEnabled = shouldEnable;
			int behaviourCount = (this.behavioursToEnableIfValueNotDefault == null) ? 0 : this.behavioursToEnableIfValueNotDefault.Length;
			for (int i = 0; i < behaviourCount; i++)
			{
				Behaviour behaviour = this.behavioursToEnableIfValueNotDefault[i];
				if (behaviour != null)
				{
					behaviour.enabled = shouldEnable;
				}
			}
			int colliderCount = (this.colliderToUnhideIfValueNotDefault == null) ? 0 : this.colliderToUnhideIfValueNotDefault.Length;
			for (int j = 0; j < colliderCount; j++)
			{
				HxFxCollider hxFxCollider = this.colliderToUnhideIfValueNotDefault[j];
				if (hxFxCollider != null)
				{
					// A collider's hidden flag is changed only when it disagrees with the target
					// state.
					bool isUnhidden = (hxFxCollider.ColliderMask & HxFxCollider.HiddenMask) == 0;
					if (isUnhidden != shouldEnable)
					{
						if (shouldEnable)
						{
							hxFxCollider.RemoveFlags(HxFxCollider.HiddenMask);
						}
						else
						{
							hxFxCollider.AddFlags(HxFxCollider.HiddenMask);
						}
					}
				}
			}
		}
	}

	[SerializeField]
	private Behaviour[] behavioursToEnableIfValueNotDefault;

	[SerializeField]
	private HxFxCollider[] colliderToUnhideIfValueNotDefault;

	[NonSerialized]
	private bool behavioursAreEnabled;

	[SerializeField]
	private string shaderPropertyName = string.Empty;

	/// <summary>
	/// Stays -1 until Start resolves the property name.
	/// </summary>
	[NonSerialized]
	private int shaderPropertyId = -1;
}
