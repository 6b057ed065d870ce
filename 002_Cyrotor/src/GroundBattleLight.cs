/*
 * Reports a Unity Light's range, intensity and colour to the viewer's ground battle terrain
 * renderer. It registers on Start and OnEnable and unregisters on OnDisable and OnDestroy;
 * isRegistered keeps it registered at most once.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

public class GroundBattleLight : MonoBehaviour
{
	private Light unityLight;

	private GroundBattleTerrainRenderer viewerRenderer;

	private bool isRegistered;

	public float Radius
	{
		get
		{
			return (this.unityLight != null) ? this.unityLight.range : 0f;
		}
	}

	public float Intensity
	{
		get
		{
			// A disabled light reports zero intensity, while Radius and Color still report its
			// values.
			return (this.unityLight != null && this.unityLight.enabled) ? this.unityLight.intensity : 0f;
		}
	}

	public Color Color
	{
		get
		{
			return (this.unityLight != null) ? this.unityLight.color : Color.clear;
		}
	}

	/// <summary>
	/// Unity calls OnEnable before Start, while viewerRenderer is still null. The first OnEnable
	/// registers nothing, so Start performs the first registration.
	/// </summary>
	protected virtual void Start()
	{
		this.unityLight = base.GetComponent<Light>();
		this.viewerRenderer = GroundBattleViewer.Instance.GroundBattleRenderer;
		this.Register();
	}

	protected virtual void OnEnable()
	{
		this.Register();
	}

	protected virtual void OnDisable()
	{
		this.Unregister();
	}

	protected virtual void OnDestroy()
	{
		this.Unregister();
	}

	private void Register()
	{
		if (this.isRegistered || this.viewerRenderer == null)
		{
			return;
		}
		this.viewerRenderer.RegisterLight(this);
		this.isRegistered = true;
	}

	private void Unregister()
	{
		if (!this.isRegistered || this.viewerRenderer == null)
		{
			return;
		}
		this.viewerRenderer.UnregisterLight(this);
		this.isRegistered = false;
	}
}
