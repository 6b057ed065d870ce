/*
 * Lets a portrait part switch between named presets that override its renderer visibility, local
 * position and scale, and particle start size and color, each preset property being read through
 * GetValue with the matching Default field passed in. SetActivePreset or SetActivePresetByName
 * looks a name up in the serialized preset map, then UpdateContent applies the match; a name
 * missing from the map leaves ActivePreset null and nothing is applied. Renderers and the particle
 * system are fetched from the same GameObject, cached while playing but looked up again on every
 * read in edit mode. EnableRenderingState recounts the renderers' enabled flags on each read, so
 * it also reflects changes made outside EnableRendering.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimatedPortraitElement : MonoBehaviour
{
	/// <summary>
	/// Summarises the enabled flags of all renderers; Mixed means some but not all are enabled.
	/// </summary>
	public enum MultiEnableState
	{
		Disabled, 
		Mixed, 
		Enabled
	}

	[Serializable]
	public class Preset
	{
		public string Name;

		public AnimatedPortrait.PresetVector3Property Position = new AnimatedPortrait.PresetVector3Property();

		public AnimatedPortrait.PresetVector3Property Scale = new AnimatedPortrait.PresetVector3Property();

		public AnimatedPortrait.PresetBoolProperty DisableRendering = new AnimatedPortrait.PresetBoolProperty();

		public AnimatedPortrait.PresetFloatProperty ParticleStartSize = new AnimatedPortrait.PresetFloatProperty();

		public AnimatedPortrait.PresetColorProperty ParticleStartColor = new AnimatedPortrait.PresetColorProperty();

		public Preset()
		{
		}

		public Preset(string name)
		{
			Name = name;
		}
	}

	/// <summary>
	/// Its Dictionary is keyed by preset name, and both SetActivePreset methods look names up in
	/// it.
	/// </summary>
	[Serializable]
	public class PresetMap : DictionaryWrapper<string, Preset>
	{
	}

	/// <summary>
	/// Three states so that, while playing, a missing particle system is remembered as NotAvailable
	/// instead of calling GetComponent again on every read.
	/// </summary>
	private enum OptionalComponentAvailability
	{
		Unknown, 
		Available, 
		NotAvailable
	}

	/// <summary>
	/// When true, UpdateContent leaves localPosition and localScale alone, so the Position and
	/// Scale presets are not applied.
	/// </summary>
	public bool IsAnimatedBone = true;

	public bool DefaultDisableRendering;

	public Vector3 DefaultPosition;

	public Vector3 DefaultScale;

	public float DefaultParticleStartSize;

	public Color DefaultParticleStartColor;

	/// <summary>
	/// Both SetActivePreset methods read this map without a null check, so it must already be
	/// deserialized when they run.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private PresetMap presetMap;

	/// <summary>
	/// Starts as Unknown and is set on the first play-mode lookup; nothing here sets it back to
	/// Unknown.
	/// </summary>
	private OptionalComponentAvailability particleSystemAvailability;

	private ParticleSystem particles;

	private Renderer[] renderers;

	private MultiEnableState enableRenderingState;

	public PresetMap Presets => presetMap;

	public Preset ActivePreset { get; private set; }

	public MultiEnableState EnableRenderingState
	{
		get
		{
			CheckEnableRendering();
			return enableRenderingState;
		}
		private set
		{
			enableRenderingState = value;
		}
	}

	/// <summary>
	/// In edit mode each read returns a new GetComponents array; in play mode the first array is
	/// kept for the component's lifetime.
	/// </summary>
	public Renderer[] Renderers
	{
		get
		{
			if (!Application.isPlaying)
			{
				return this.GetComponents<Renderer>();
			}
			if (renderers == null)
			{
				renderers = GetComponents<Renderer>();
			}
			return renderers;
		}
	}

	public ParticleSystem ParticleSystem
	{
		get
		{
			if (!Application.isPlaying)
			{
				particles = this.GetComponent<ParticleSystem>();
				particleSystemAvailability = ((particles != null) ? OptionalComponentAvailability.Available : OptionalComponentAvailability.NotAvailable);
				return particles;
			}
			// A particles value that is already set counts as Available without another
			// GetComponent call.
			if (particleSystemAvailability == OptionalComponentAvailability.Unknown)
			{
				if (particles == null)
				{
					particles = GetComponent<ParticleSystem>();
					particleSystemAvailability = ((particles != null) ? OptionalComponentAvailability.Available : OptionalComponentAvailability.NotAvailable);
				}
				else
				{
					particleSystemAvailability = OptionalComponentAvailability.Available;
				}
			}
			return particles;
		}
	}

	/// <summary>
	/// Also fills the particles field, which UpdateContent then reads directly.
	/// </summary>
	public bool HasParticleSystem
	{
		get
		{
			if (!Application.isPlaying)
			{
				return ParticleSystem != null;
			}
			if (particleSystemAvailability == OptionalComponentAvailability.Unknown)
			{
				particles = GetComponent<ParticleSystem>();
				particleSystemAvailability = ((particles != null) ? OptionalComponentAvailability.Available : OptionalComponentAvailability.NotAvailable);
			}
			return particleSystemAvailability == OptionalComponentAvailability.Available;
		}
	}

	public void SetActivePreset(AnimatedPortraitPreset portraitPreset)
	{
		// A null preset clears ActivePreset without calling UpdateContent, so the last applied
		// values stay on the object.
		if (portraitPreset == null)
		{
			ActivePreset = null;
			return;
		}
		presetMap.Dictionary.TryGetValue(portraitPreset.Name, out Preset value);
		ActivePreset = value;
		UpdateContent();
	}

	public void SetActivePresetByName(string presetName)
	{
		if (string.IsNullOrEmpty(presetName))
		{
			ActivePreset = null;
			return;
		}
		presetMap.Dictionary.TryGetValue(presetName, out Preset value);
		ActivePreset = value;
		UpdateContent();
	}

	/// <summary>
	/// Applies rendering first, then the transform (only for non-animated bones), then particle
	/// settings; nothing happens while ActivePreset is null.
	/// </summary>
	public void UpdateContent()
	{
		if (ActivePreset != null)
		{
			EnableRendering(!ActivePreset.DisableRendering.GetValue(DefaultDisableRendering));
			if (!IsAnimatedBone)
			{
				base.transform.localPosition = ActivePreset.Position.GetValue(DefaultPosition);
				base.transform.localScale = ActivePreset.Scale.GetValue(DefaultScale);
			}
			if (HasParticleSystem)
			{
				// MainModule is a struct that acts as a handle onto the particle system, so
				// setting fields on this local copy changes the particle system itself.
				ParticleSystem.MainModule main = particles.main;
				main.startSizeMultiplier = ActivePreset.ParticleStartSize.GetValue(DefaultParticleStartSize);
				main.startColor = ActivePreset.ParticleStartColor.GetValue(DefaultParticleStartColor);
			}
		}
	}

	public void EnableRendering(bool enable)
	{
		// Stores the state directly instead of recounting, so with zero renderers it still reads
		// Enabled or Disabled until the getter recounts.
		EnableRenderingState = ((!enable) ? MultiEnableState.Disabled : MultiEnableState.Enabled);
		int i = 0;
		for (int rendererCount = Renderers.Length; i < rendererCount; i++)
		{
			Renderers[i].enabled = enable;
		}
	}

	/// <summary>
	/// Example: 3 renderers with 2 enabled gives Mixed. With zero renderers enabledCount equals
	/// rendererCount (0 == 0), so the state becomes Enabled.
	/// </summary>
	public void CheckEnableRendering()
	{
		int enabledCount = 0;
		int rendererCount = Renderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			if (Renderers[i].enabled)
			{
				enabledCount++;
			}
		}
		if (enabledCount == rendererCount)
		{
			EnableRenderingState = MultiEnableState.Enabled;
		}
		else if (enabledCount == 0)
		{
			EnableRenderingState = MultiEnableState.Disabled;
		}
		else
		{
			EnableRenderingState = MultiEnableState.Mixed;
		}
	}
}
