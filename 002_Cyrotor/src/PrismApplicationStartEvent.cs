using System.Collections;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Prism;

using Newtonsoft.Json;

/// <summary>
/// Specifies an application start event.
/// </summary>
public class PrismApplicationStartEvent : PrismEvent
{
	#region Constant Fields
	/// <summary>
	/// Specifies the id of the prism event related to the start of application.
	/// </summary>
	public static readonly StaticString Id = (StaticString)"5.01.03";

	/// <summary>
	/// Specifies the name of the prism event related to the start of application.
	/// </summary>
	public static readonly StaticString Name = (StaticString)"Application Start";
	#endregion

	#region Fields

	/// <summary>
	/// JSON property names are the keys sent in the payload; renaming them changes the sent data.
	/// </summary>
	[JsonProperty("graphicsDeviceId")]
	public int GraphicsDeviceId;

	[JsonProperty("graphicsDeviceVendorId")]
	public int GraphicsDeviceVendorId;

	[JsonProperty("graphicsDeviceVersionId")]
	public string GraphicsDeviceVersionId;

	[JsonProperty("defaultSupportHxFxPlugin")]
	public string DefaultSupportHxFxPlugin;

	[JsonProperty("gameVersion")]
	public string GameVersion;

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="PrismApplicationStartEvent"/> class.
	/// </summary>
	public PrismApplicationStartEvent()
	{
		EventID = Id;
		EventName = Name;
	}
	#endregion Constructors

	#region Methods

	/// <summary>
	/// Does not call base.FillCoroutine and completes on its first step. The graphics values are
	/// read from UnityEngine.SystemInfo at fill time.
	/// </summary>
	public override IEnumerator FillCoroutine()
	{
		this.GraphicsDeviceId = UnityEngine.SystemInfo.graphicsDeviceID;
		this.GraphicsDeviceVendorId = UnityEngine.SystemInfo.graphicsDeviceVendorID;
		this.GraphicsDeviceVersionId = UnityEngine.SystemInfo.graphicsDeviceVersion;
		this.DefaultSupportHxFxPlugin = HxFxPlugin.DefaultSupportHxFxPlugin.ToString();
		// This is the version string assigned in the application's static constructor.
		this.GameVersion = Application.Version.ToString();

		yield break;
	}

	#endregion Methods
}
