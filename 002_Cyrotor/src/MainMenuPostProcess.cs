/*
 * Applies a full-screen material effect to the main menu and scatters scrambled text labels over
 * it, pulsing both on a timer set by CurrentAttackLevel. Start disables the component and runs
 * UpdateState. UpdateState checks every ten seconds until the menu screen and container are
 * visible and have items, then injects the labels and enables Update. Update removes the labels
 * and restarts that wait as soon as the conditions fail. Otherwise it sets each label's alpha and
 * the material's _Amount from the current phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Extensions;
using UnityEngine;

public class MainMenuPostProcess : MonoBehaviour
{
	private bool MainMenuAvailable()
	{
		MainMenuScreen componentInChildren = base.GetComponentInChildren<MainMenuScreen>();
		// Requires a MainMenuScreen child that is enabled and visible, an enabled and visible
		// container, and a level other than Disabled. The item count check below must also find at
		// least one menu item.
		if (componentInChildren && componentInChildren.enabled && componentInChildren.Visible && this.MainMenuContainer.enabled && this.MainMenuContainer.Visible && this.CurrentAttackLevel != MainMenuPostProcess.AttackLevel.Disabled)
		{
			AgeTransform mainMenuItemsContainer = componentInChildren.MainMenuItemsContainer;
			int childCount = mainMenuItemsContainer.transform.childCount;
			return childCount > 0;
		}
		return false;
	}

	private MainMenuPostProcess.EffectParamaters CurrentEffectParameters()
	{
		if (this.CurrentAttackLevel == MainMenuPostProcess.AttackLevel.Disabled)
		{
			return null;
		}
		// Subtracting Level0 maps Level0 to 0 and Level1 to 1, which fits the two-entry Parameters
		// array.
		int parameterIndex = this.CurrentAttackLevel - MainMenuPostProcess.AttackLevel.Level0;
		return this.Parameters[parameterIndex];
	}

	private void InjectLabelOnMenuItems()
	{
		MainMenuScreen componentInChildren = base.GetComponentInChildren<MainMenuScreen>();
		AgeTransform mainMenuItemsContainer = componentInChildren.MainMenuItemsContainer;
		int childCount = mainMenuItemsContainer.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Transform child = mainMenuItemsContainer.transform.GetChild(i);
			AgeTransform component = child.GetComponent<AgeTransform>();
			if (component != null)
			{
				// Each menu item that has an AgeTransform gets its own label, parented to the item
				// and placed at a random x of 0–100 and y of 0–20.
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.RandomLabelPrefab);
				gameObject.transform.parent = child;
				gameObject.name = "EndlessLabel";
				AgeTransform labelTransform = gameObject.GetComponent<AgeTransform>();
				labelTransform.Init();
				AgePrimitiveLabel label = gameObject.GetComponent<AgePrimitiveLabel>();
				string s = string.Copy(label.Text);
				int labelLength = 10;
				char[] labelChars = new char[labelLength];
				for (int j = 0; j < labelLength; j++)
				{
					// The integer Random.Range excludes its upper bound, so indices run from 0 to
					// Length-2. For the text "ABC" only 'A' and 'B' are sampled.
					int index = UnityEngine.Random.Range(0, s.Length - 1);
					labelChars[j] = s[index];
				}
				label.Text = new string(labelChars);
				labelTransform.Position = new Rect(UnityEngine.Random.Range(0f, 100f), UnityEngine.Random.Range(0f, 20f), 0f, 0f);
				this.labels.Add(label);
			}
		}
	}

	private void InjectRandomLabels()
	{
		MainMenuScreen componentInChildren = base.GetComponentInChildren<MainMenuScreen>();
		AgeTransform ageTransform = componentInChildren.AgeTransform;
		// Forty labels are anchored to the menu screen at random percentages: 0–40 from the left
		// and 0–100 from the top.
		for (int i = 0; i < 40; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.RandomLabelPrefab);
			gameObject.transform.parent = ageTransform.transform;
			gameObject.name = "EndlessLabel";
			AgeTransform labelTransform = gameObject.GetComponent<AgeTransform>();
			labelTransform.Init();
			AgePrimitiveLabel label = gameObject.GetComponent<AgePrimitiveLabel>();
			string s = string.Copy(label.Text);
			int labelLength = 10;
			char[] labelChars = new char[labelLength];
			for (int j = 0; j < labelLength; j++)
			{
				int index = UnityEngine.Random.Range(0, s.Length - 1);
				labelChars[j] = s[index];
			}
			label.Text = new string(labelChars);
			labelTransform.Anchored = true;
			labelTransform.AttachLeft = true;
			labelTransform.PercentLeft = UnityEngine.Random.Range(0f, 40f);
			labelTransform.AttachTop = true;
			labelTransform.PercentTop = UnityEngine.Random.Range(0f, 100f);
			this.labels.Add(label);
		}
	}

	private void InjectLinkLabel()
	{
		// The link label keeps its prefab text and is tracked in labels so that it is removed with
		// the others.
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.LinkLabelPrefab);
		gameObject.transform.parent = this.MainMenuContainer.transform;
		gameObject.name = "EndlessLinkLabel";
		AgeTransform linkTransform = gameObject.GetComponent<AgeTransform>();
		linkTransform.Init();
		AgePrimitiveLabel linkLabel = gameObject.GetComponent<AgePrimitiveLabel>();
		this.labels.Add(linkLabel);
	}

	private bool ShouldBeActivated()
	{
		return this.MainMenuAvailable() && this.CurrentAttackLevel != MainMenuPostProcess.AttackLevel.Disabled;
	}

	private IEnumerator UpdateState()
	{
		while (!this.ShouldBeActivated())
		{
			// The first check runs at once, and later checks come every ten seconds until the menu
			// qualifies.
			yield return new WaitForSeconds(10f);
		}
		this.InjectLabelOnMenuItems();
		this.InjectRandomLabels();
		this.InjectLinkLabel();
		// Enabling the component starts Update only after all labels exist.
		this.enabled = true;
		yield break;
	}

	private void Start()
	{
		// Disabled at first so Update cannot run before the labels are injected.
		base.enabled = false;
		base.StartCoroutine(this.UpdateState());
	}

	private void Update()
	{
		if (!this.ShouldBeActivated())
		{
			// Teardown disables the component, destroys every injected label and restarts the
			// wait, so labels are injected afresh the next time the menu qualifies.
			this.enabled = false;
			foreach (AgePrimitiveLabel agePrimitiveLabel in this.labels)
			{
				UnityEngine.Object.DestroyImmediate(agePrimitiveLabel.transform.gameObject);
			}
			this.labels.Clear();
			base.StartCoroutine(this.UpdateState());
		}
		MainMenuPostProcess.EffectParamaters effectParamaters = this.CurrentEffectParameters();
		if (effectParamaters != null)
		{
			// Example: with frequency 5 and duration 3, t = 6.5 gives 1.5/3 = 0.5, while t = 9
			// gives 4/3, clamped to 1. The phase rises from 0 to 1 over the first 3 s of each 5 s
			// cycle and then holds at 1.
			float phase = Mathf.Clamp01(Time.time % effectParamaters.EffectFrequency / effectParamaters.EffectDuration);
			foreach (AgePrimitiveLabel agePrimitiveLabel in this.labels)
			{
				// With a decay of 10 and LabelAlpha 0.2, the alpha peaks at 0.2 when the phase is
				// 0.1. It is 0 at phase 0 and about 0.0002 at phase 1.
				agePrimitiveLabel.AgeTransform.Alpha = this.Impulse(phase, effectParamaters.LabelImpulseDecay) * effectParamaters.LabelAlpha;
			}
			this.Material.SetFloat("_Amount", phase);
		}
	}

	/// <summary>
	/// Computes kx·e^(1−kx), which is 0 at kx = 0, peaks at 1 when kx = 1, and decays after that.
	/// </summary>
	private float Impulse(float k, float x)
	{
		float kx = k * x;
		return kx * Mathf.Exp(1f - kx);
	}

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// Draws three vertices with no mesh bound, so the material's shader must produce the
		// covering triangle itself while sampling the source image.
		RenderTexture.active = destination;
		this.Material.SetTexture("_MainTex", source);
		this.Material.SetPass(0);
		Graphics.DrawProcedural(MeshTopology.Triangles, 3);
	}

	public Material Material;

	public GameObject RandomLabelPrefab;

	public GameObject LinkLabelPrefab;

	public AgeTransform MainMenuContainer;

	public MainMenuPostProcess.AttackLevel CurrentAttackLevel;

	/// <summary>
	/// One entry each for Level0 and Level1.
	/// </summary>
	public MainMenuPostProcess.EffectParamaters[] Parameters = new MainMenuPostProcess.EffectParamaters[2];

	private List<AgePrimitiveLabel> labels = new List<AgePrimitiveLabel>();

	public enum AttackLevel
	{
		Disabled,
		Level0,
		Level1
	}

	[Serializable]
	public class EffectParamaters
	{
		public float EffectFrequency = 5f;

		public float EffectDuration = 3f;

		public float LabelImpulseDecay = 10f;

		public float LabelAlpha = 0.2f;
	}
}
