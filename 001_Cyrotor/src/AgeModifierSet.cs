using UnityEngine;

using Cyrotor.Extensions;

/// <summary>
/// Holds the modifier items of one object and fans start, pause, reset, reverse and interaction
/// calls out to them.
/// </summary>
public class AgeModifierSet : AgeComponent
{
	[SerializeField]
	private AgeModifierItem[] modifierItems;
	[SerializeField]
	private AgeModifierSetTemplate template;

	// Internal properties
	private AgeTransform privateTransform;
	private bool initialized = false;

	// Internal state
	private AgeInteractionState currentInteractionState = AgeInteractionState.Normal;

	#region Properties

	/// <summary>
	/// During play, the transform cached in Awake is returned; in the editor it is looked up each
	/// time, since Awake may not have run.
	/// </summary>
	public AgeTransform AgeTransform
	{
		get 
		{
			if (Application.isPlaying)
				return privateTransform;
			else
				return GetComponent<AgeTransform>();
		}
		// Only for serialization
		private set { }
	}

	/// <summary>
	/// Array of modifier items contained in this Modifier set.
	/// </summary>
	public AgeModifierItem[] ModifierItems
	{
		get
		{
			return modifierItems;
		}

		set
		{
			modifierItems = value;
		}
	}

	/// <summary>
	/// Whether any modifier is currently running
	/// </summary>
	public bool ModifiersRunning
	{
		get
		{
			bool result = false;

			if (ModifierItems != null && ModifierItems.Length > 0)
			{
				for (int j = 0; j < ModifierItems.Length; j++)
				{
					AgeModifierMode mode = ModifierItems[j].ModifierMode;
					if (mode == AgeModifierMode.InteractionSwitch ||
						mode == AgeModifierMode.Interpolation ||
						mode == AgeModifierMode.Array)
					{
						if (ModifierItems[j].IsRunning)
						{
							result = true;
							break;
						}
					}
				}
			}

			return result;
		}

		// Only for serialization
		private set { }
	}

	/// <summary>
	/// Whether any modifier is currently reversed
	/// </summary>
	public bool AreModifiersReversed
	{
		get
		{
			bool result = false;

			if (ModifierItems != null && ModifierItems.Length > 0)
			{
				for (int j = 0; j < ModifierItems.Length; j++)
				{
					AgeModifierMode mode = ModifierItems[j].ModifierMode;
					if (mode == AgeModifierMode.InteractionSwitch ||
						mode == AgeModifierMode.Interpolation ||
						mode == AgeModifierMode.Array)
					{
						if (ModifierItems[j].IsReverse)
						{
							result = true;
							break;
						}
					}
				}
			}

			return result;
		}

		// Only for serialization
		private set { }
	}

	// Legacy template.  All modifier sets for the prefab will share the same template.  Changing this in version series 2.24.x and earlier
	// will cause all components of the template prefab to update in editor.  At run-time each instantiated control will have its modifier 
	// cloned, so live update will not occur.  Because of this behavior, in editor we use the permanent storage of modifier items.
	public AgeModifierSetTemplate Template
	{
		// Assigning the same template again does nothing, and assigning null keeps the current
		// items instead of clearing them.
		set
		{
			if (template != value)
			{
				template = value;
				if (template != null)
				{
					ApplyTemplate();
				}
			}
		}

		get { return template; }
	}

	#endregion

	/// <summary>
	/// Each item is cloned so that sets sharing one template never share item instances. An empty
	/// or null template list leaves the current items untouched.
	/// </summary>
	public void ApplyTemplate()
	{
		if (template != null && template.ModifierItems != null && template.ModifierItems.Length > 0)
		{
			modifierItems = new AgeModifierItem[template.ModifierItems.Length];
			for (int i = 0; i < ModifierItems.Length; i++)
			{
				modifierItems[i] = template.ModifierItems[i].Clone();
				InitItem(i);
			}

		}
	}

	/// <summary>
	/// Inits modifiers.
	/// </summary>
	public void Init()
	{
		if (!initialized)
		{

			if (Template != null) 
			{
				ApplyTemplate();
			}
			else if (ModifierItems != null && modifierItems.Length > 0) 
			{
				for (int i = 0; i < ModifierItems.Length; i++)
				{
					InitItem(i);
				}
			}
		}
		initialized = true;
	}

	/// <summary>
	/// Maps hover and on onto one of four states; the first assignment to Normal is then
	/// overwritten by exactly one of the branches.
	/// </summary>
	public void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
	{
		// Update state
		currentInteractionState = AgeInteractionState.Normal;
		if (state.Hover == false && state.On == false)
		{
			currentInteractionState = AgeInteractionState.Normal;
		}
		else if (state.Hover == true && state.On == false)
		{
			currentInteractionState = AgeInteractionState.Hover;
		}
		else if (state.Hover == false && state.On == true)
		{
			currentInteractionState = AgeInteractionState.On;
		}
		else if (state.Hover == true && state.On == true)
		{
			currentInteractionState = AgeInteractionState.HoverOn;
		}

		// Update modifiers
		if (ModifierItems != null && ModifierItems.Length > 0)
		{
			for (int j = 0; j < ModifierItems.Length; j++)
			{
				if (ModifierItems[j].ModifierMode == AgeModifierMode.InteractionSwitch)
				{
					ModifierItems[j].OnUpdateInteraction(currentInteractionState);
				}
				else if (ModifierItems[j].ModifierMode == AgeModifierMode.InteractionPropagator)
				{
					// During play, children come from the cached AgeTransform hierarchy; in the
					// editor they come from the Unity transform children. The original state, not
					// the mapped one, is passed down to the children.
					if (Application.isPlaying == true)
					{
						for (int i = 0; i < AgeTransform.Children.Count; i++)
						{
							AgeModifierSet[] ms = AgeTransform.Children[i].AgeModifierSets;

							if (ms != null && ms.Length > 0)
							{
								for (int m = 0; m < ms.Length; m++)
								{
									ms[m].OnUpdateInteraction(state);
								}
							}
						}

					}
					else 
					{
						foreach (Transform child in transform)
						{
							AgeTransform t = child.GetComponent<AgeTransform>();
							// Assumes every child carries an AgeTransform; a child without one
							// would throw here.
							AgeModifierSet[] ms = t.AgeModifierSets;

							if (ms != null && ms.Length > 0)
							{
								for (int m = 0; m < ms.Length; m++)
								{
									ms[m].OnUpdateInteraction(state);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// All modifiers have a target.
	/// This function allow to update the target of modifiers, to affect another object.
	/// </summary>
	public void RefreshTarget()
	{
		// Fixed items take value 0 and Interpolation items take value 1, which is their end value;
		// switch items reapply the last interaction state.
		if (ModifierItems != null && ModifierItems.Length > 0)
		{
			for (int j = 0; j < ModifierItems.Length; j++)
			{
				ModifierItems[j].TargetGameObject = gameObject;
				
				if (ModifierItems[j].ModifierMode == AgeModifierMode.Fixed)
				{
					ModifierItems[j].SetTargetValue(ModifierItems[j].GetValue(0));
				}
				else if (ModifierItems[j].ModifierMode == AgeModifierMode.Interpolation)
				{
					ModifierItems[j].SetTargetValue(ModifierItems[j].GetValue(1));
				}
				else if (ModifierItems[j].ModifierMode == AgeModifierMode.InteractionSwitch)
				{
					ModifierItems[j].OnUpdateInteraction(currentInteractionState);
				}
			}
		}
	}

	/// <summary>
	/// Starts the modifiers..
	/// </summary>
	/// <param name="forward">If set to <c>true</c> will start the animation forward, else will start the animation reverse.</param>
	public void StartModifiers(bool forward)
	{
		if (ModifierItems != null && modifierItems.Length > 0)
		{
			for (int j = 0; j < ModifierItems.Length; j++)
			{
				AgeModifierItem modifier = ModifierItems[j];
				if (modifier.ModifierMode == AgeModifierMode.InteractionSwitch || modifier.ModifierMode == AgeModifierMode.Interpolation || modifier.ModifierMode == AgeModifierMode.Array)
				{
					if (forward) modifier.StartAnimation();
					else modifier.StartAnimationReverse();
				}
			}
		}
	}
	
	public void PauseModifiers()
	{
		if (ModifierItems != null && modifierItems.Length > 0)
		{
			for (int j = 0; j < ModifierItems.Length; j++)
			{
				AgeModifierItem modifier = ModifierItems[j];
				if (modifier.ModifierMode == AgeModifierMode.InteractionSwitch || modifier.ModifierMode == AgeModifierMode.Interpolation || modifier.ModifierMode == AgeModifierMode.Array)
				{
					modifier.PauseAnimation();
				}
			}
		}
	}

	/// <summary>
	/// Resets the modifiers to their starting state
	/// </summary>
	/// <param name="toStart">If set to <c>true</c> resets the animation to start .</param>
	public void ResetModifiers(bool toStart, bool applyValue = false)
	{
		// Reset interaction state
		currentInteractionState = AgeInteractionState.Normal;

		if (ModifierItems != null && modifierItems.Length > 0)
		{
			for (int j = 0; j < ModifierItems.Length; j++)
			{
				AgeModifierItem modifier = ModifierItems[j];
				if (modifier.ModifierMode == AgeModifierMode.InteractionSwitch || modifier.ModifierMode == AgeModifierMode.Interpolation || modifier.ModifierMode == AgeModifierMode.Array)
				{
					if (toStart) modifier.Reset(applyValue);
					else modifier.ResetToEnd(applyValue);
				}
			}
		}
	}

	/// <summary>
	/// Reverses the modifiers..
	/// </summary>
	public void ReverseModifiers()
	{
		if (ModifierItems != null && modifierItems.Length > 0)
		{
			for (int j = 0; j < ModifierItems.Length; j++)
			{
				AgeModifierItem modifier = ModifierItems[j];
				if (modifier.ModifierMode == AgeModifierMode.InteractionSwitch || modifier.ModifierMode == AgeModifierMode.Interpolation || modifier.ModifierMode == AgeModifierMode.Array)
				{
					modifier.ReverseAnimation();
				}
			}
		}
	}

	/// <summary>
	/// Finds the modifier item according to targetting class and targetting property.
	/// </summary>
	/// <returns><c>true</c>, if the modifier item is found, <c>false</c> otherwise</returns>
	/// <param name="className">Class name : the type of the targeted object.</param>
	/// <param name="propertyName">Property name.</param>
	public bool TryGetModifierItem(string className, string propertyName, out AgeModifierItem foundModifierItem)
	{
		foundModifierItem = GetModifierItem(className, propertyName);
		return (foundModifierItem != null);
	}

	/// <summary>
	/// Finds the modifier item according to targetting class and targetting property.
	/// </summary>
	/// <returns>The modifier item.</returns>
	/// <param name="className">Class name : the type of the targeted object.</param>
	/// <param name="propertyName">Property name.</param>
	public AgeModifierItem GetModifierItem(string className, string propertyName)
	{
		if (ModifierItems != null && ModifierItems.Length > 0)
		{
			for (int j = 0; j < ModifierItems.Length; j++)
			{
				// TargetClassName is resolved through Type.GetType; a name that cannot be resolved
				// returns null, and .FullName then throws. className has to be a full type name to
				// match. The first match wins.
				string modifierTargetClassFullName = System.Type.GetType(ModifierItems [j].TargetClassName).FullName;

				if (modifierTargetClassFullName == className)
				{
					if (ModifierItems[j].TargetPropertyName == propertyName)
					{
						return ModifierItems [j];
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// /// Animates a specific modifier in the set.
	/// </summary>
	/// <param name="className">Class name : the type of the targeted object.</param>
	/// <param name="propertyName">Property name.</param>
	/// <param name="startValue">Start value.</param>
	/// <param name="endValue">End value.</param>
	public void Animate(string className, string propertyName, float startValue, float endValue)
	{
		AgeModifierItem targetModifierItem = GetModifierItem(className, propertyName);

		if (targetModifierItem == null)
		{
			// A missing item only logs a warning, so a mistyped class or property name fails
			// silently at run time.
			Age.LogWarning("Could not find any AgeModifierSet '{0}.{1}' in '{2}'", className, propertyName, gameObject.GetPath() );
		}
		else
		{
			targetModifierItem.Animate(startValue, endValue, false);
		}
	}

	/// <summary>
	/// Animates a specific modifier in the set from its current value to the specified target value.
	/// </summary>
	/// <param name="className">Class name : the type of the targeted object.</param>
	/// <param name="propertyName">Property name.</param>
	/// <param name="endValue">End value.</param>
	public void AnimateTo(string className, string propertyName, float endValue)
	{
		AgeModifierItem targetModifierItem = GetModifierItem(className, propertyName);

		if (targetModifierItem == null)
		{
			Age.LogWarning("Could not find any AgeModifierSet '{0}.{1}' in '{2}'", className, propertyName, gameObject.GetPath() );
		}
		else
		{
			targetModifierItem.AnimateTo(endValue, false);
		}
	}

	/// <summary>
	/// /// Updates the modifier items of the set.
	/// This function is commonly used by the AgeRuntimeManager.
	/// </summary>
	public void UpdateModifiers()
	{
		if (ModifierItems != null && modifierItems.Length > 0)
		{
			for (int j = 0; j < ModifierItems.Length; j++)
			{
				AgeModifierItem modifier = ModifierItems[j];

				if (modifier.ModifierMode == AgeModifierMode.InteractionSwitch || modifier.ModifierMode == AgeModifierMode.Interpolation || modifier.ModifierMode == AgeModifierMode.Array)
				{
					modifier.UpdateModifier();
				}
			}
		}
	}

	/// <summary>
	/// Caches the transform in Awake so the play-mode property getter avoids GetComponent.
	/// </summary>
	protected void Awake()
	{
		// Find the transform we're bound to
		privateTransform = GetComponent<AgeTransform>();
	}

	/// <summary>
	/// Init runs in Start, after every component's Awake, so the transform is cached before the
	/// items bind to the game object.
	/// </summary>
	protected virtual void Start()
	{
		Init();
	}

	#region Internal methods

	/// <summary>
	/// Binds the item to this game object, then resets the animated modes to their start without
	/// applying a value.
	/// </summary>
	private void InitItem(int i)
	{
		AgeModifierItem modifierItem = modifierItems[i];
		modifierItem.Init(gameObject);
		if( modifierItem.ModifierMode == AgeModifierMode.InteractionSwitch || modifierItem.ModifierMode == AgeModifierMode.Interpolation || modifierItem.ModifierMode == AgeModifierMode.Array )
		{
			modifierItem.Reset( false );
		}
	}
	#endregion
}
