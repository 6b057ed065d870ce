/*
 * Runs an in-game IMGUI tool for laying out system discovery sequences. It loads a list of
 * SystemDiscoverySequenceDefinition from an XML file rooted at a Datatable element, lists them
 * beside a sun prefab picker, and builds the chosen sequence under this transform through
 * DiscoveryRenderer. Picking a sequence, or a new sun while one is selected, stores a
 * RefreshEnvironment call in pendingAction; RefreshEnvironment tears down the previous objects and
 * particles, rebuilds planets, sun and ships, then applies materials, ship prefabs and radii.
 * SaveFile copies the edited transforms back into the selected definition before writing the whole
 * list out.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;
using UnityEngine;

public class RealizationDiscoveryEnvironmentController : HxFxBehaviour
{
	/// <summary>
	/// Layout values in pixels used when drawing the window; they are hidden from the inspector but
	/// still serialized.
	/// </summary>
	[HideInInspector]
	public int WindowWidth = 270;

	[HideInInspector]
	public int WindowHeight = 240;

	[HideInInspector]
	public int WindowLeftPosition = 40;

	[HideInInspector]
	public int WindowTopPosition = 40;

	[HideInInspector]
	public int TitleHeight = 20;

	[HideInInspector]
	public int HorizontalSeparator = 5;

	[HideInInspector]
	public int VerticalSeparator = 5;

	[HideInInspector]
	public int LineHeight = 20;

	[HideInInspector]
	public int HorizontalMargin = 4;

	[HideInInspector]
	public int VerticalMargin = 4;

	/// <summary>
	/// Width of each of the "+" and "-" buttons drawn beside the sun name.
	/// </summary>
	[HideInInspector]
	public int PlusButtonWidth = 20;

	private bool showLayoutInfo;

	public GUISkin Skin;

	private bool showGUI = true;

	private bool expandedGUI = true;

	private bool expandedPlanetGUI = true;

	private bool expandedShipGUI = true;

	/// <summary>
	/// Resources path handed to DiscoveryRenderer for planets; DefaultSunPrefab below is loaded
	/// only when SunPrefabs is null or empty.
	/// </summary>
	public string DefaultPlanetPrefab = "Prefabs/Game/Environment/Planet/Planet_Discovery";

	public string DefaultSunPrefab = "Prefabs/Game/Environment/StarSystem/StarSystem_Discovery";

	/// <summary>
	/// Indexed by selectedSequencePlanetSizes; each name is matched against the PlanetSize of the
	/// definition's PlanetoidRadiusFromPlanetSizes entries to pick a radius.
	/// </summary>
	public string[] PlanetSizes = new string[]
	{
		"PlanetSizeTiny",
		"PlanetSizeSmall",
		"PlanetSizeMedium",
		"PlanetSizeLarge",
		"PlanetSizeHuge"
	};

	/// <summary>
	/// With the list above, index 2 gives "PlanetSizeMedium" to every planet that has no stored
	/// size yet.
	/// </summary>
	public int DefaultPlanetSizeIndex = 2;

	private Vector2 entitiesScrollPosition;

	[NonSerialized]
	private Action pendingAction;

	/// <summary>
	/// Assigned to planets in turn by planet index modulo the array length.
	/// </summary>
	public Material[] PlanetMaterials;

	public GameObject[] SunPrefabs = new GameObject[0];

	public int SunPrefabIndex;

	public GameObject[] ShipPrefabs = new GameObject[0];

	public GameObject ShipControllerPrefab;

	private List<SystemDiscoverySequenceDefinition> availableSequenceDefinitions = new List<SystemDiscoverySequenceDefinition>();

	private string filePath;

	private SystemDiscoverySequenceDefinition selectedSequenceDefinition;

	private GameObject selectedSequenceGameObject;

	/// <summary>
	/// Filled by DiscoveryRenderer; entry i matches PlanetTransformations[i] of the selected
	/// definition.
	/// </summary>
	private Transform[] selectedSequencePlanetTransforms;

	/// <summary>
	/// Not reset by ClearSelectedSequenceGameObject, so chosen sizes carry over between rebuilds;
	/// the array grows but never shrinks.
	/// </summary>
	private int[] selectedSequencePlanetSizes;

	private Transform sunTransform;

	/// <summary>
	/// Entry i matches ShipTransformations[i]; the selector index array beside it holds the
	/// ShipPrefabs index used for that ship.
	/// </summary>
	private Transform[] selectedSequenceShipObjects;

	private int[] selectedSequenceShipSelectorIndexes;

	/// <summary>
	/// Draws a title, the sun picker and one button per loaded definition, advancing startTop by
	/// ref so the caller can place more content below. Returns without drawing anything when no
	/// definitions are loaded.
	/// </summary>
	private void SystemDiscoverySequenceDefinitionsGUI(int width, int height, ref float startTop)
	{
		if (this.availableSequenceDefinitions == null || this.availableSequenceDefinitions.Count == 0)
		{
			return;
		}
		float left = this.HorizontalMargin;
		GUI.Label(new Rect(left, startTop, width, this.TitleHeight), "Available env", "Title");
		startTop += this.TitleHeight + this.VerticalSeparator;
		string sunPrefabName = "null";
		if (this.SunPrefabs != null && this.SunPrefabIndex >= 0 && this.SunPrefabIndex < this.SunPrefabs.Length)
		{
			sunPrefabName = this.SunPrefabs[this.SunPrefabIndex].name;
		}
		string value = "StarSystem_Discovery_";
		// Strips the prefix for display, so "StarSystem_Discovery_X" is shown as "X".
		if (sunPrefabName.StartsWith(value))
		{
			sunPrefabName = sunPrefabName.Substring(value.Length);
		}
		// With the defaults and width 270: 270 - 40 - 10 - 8 = 212 pixels left for the sun name.
		float labelWidth = width - 2 * this.PlusButtonWidth - this.HorizontalSeparator * 2 - 2 * this.HorizontalMargin;
		GUI.Label(new Rect(left, startTop, labelWidth, this.TitleHeight), sunPrefabName);
		int sunPrefabIndex = this.SunPrefabIndex;
		if (GUI.Button(new Rect(left + labelWidth + this.HorizontalSeparator, startTop, this.PlusButtonWidth, this.TitleHeight), "+"))
		{
			// Wraps forward: with 3 prefabs, index 2 goes to 0.
			sunPrefabIndex = (sunPrefabIndex + 1) % this.SunPrefabs.Length;
		}
		if (GUI.Button(new Rect(left + labelWidth + 2 * this.HorizontalSeparator + this.PlusButtonWidth, startTop, this.PlusButtonWidth, this.TitleHeight), "-"))
		{
			// Adding Length before subtracting keeps the result non-negative: with 3 prefabs,
			// index 0 goes to (0 + 3 - 1) % 3 = 2.
			sunPrefabIndex = (sunPrefabIndex + this.SunPrefabs.Length - 1) % this.SunPrefabs.Length;
		}
		if (sunPrefabIndex != this.SunPrefabIndex)
		{
			this.SunPrefabIndex = sunPrefabIndex;
			// Without a selected sequence the new index is only stored and takes effect at the
			// next build.
			if (this.selectedSequenceDefinition != null)
			{
				this.pendingAction = delegate()
				{
					this.RefreshEnvironment();
				};
			}
		}
		startTop += this.TitleHeight + this.VerticalSeparator;
		// The viewport fits every row: 4 definitions with LineHeight 20 and separator 5 give 100
		// pixels.
		float scrollHeight = (this.LineHeight + this.VerticalSeparator) * (float)this.availableSequenceDefinitions.Count;
		this.entitiesScrollPosition = GUI.BeginScrollView(new Rect(left, startTop, width - 2, scrollHeight), this.entitiesScrollPosition, new Rect(left, startTop, width - 16, this.availableSequenceDefinitions.Count * this.LineHeight));
		float lineTop = startTop;
		SystemDiscoverySequenceDefinition next = this.selectedSequenceDefinition;
		for (int i = 0; i < this.availableSequenceDefinitions.Count; i++)
		{
			if (GUI.Button(new Rect(left, lineTop, width - this.HorizontalMargin * 2, this.LineHeight), (string)this.availableSequenceDefinitions[i].Name))
			{
				next = this.availableSequenceDefinitions[i];
			}
			lineTop += this.LineHeight + this.VerticalSeparator;
		}
		// Clicking the sequence that is already selected leaves pendingAction untouched, so no
		// rebuild is requested.
		if (next != this.selectedSequenceDefinition)
		{
			this.selectedSequenceDefinition = next;
			this.pendingAction = delegate()
			{
				this.RefreshEnvironment();
			};
		}
		startTop = lineTop + this.VerticalSeparator;
		GUI.EndScrollView();
	}

	private void RefreshEnvironment()
	{
		// Clearing first nulls the ref fields that DiscoveryRenderer fills and removes the
		// previous sequence's objects.
		this.ClearSelectedSequenceGameObject();
		this.CreateSelectedSequenceGameObject();
	}

	protected virtual void Start()
	{
		this.LoadPreviousFilePath();
		if (this.PlanetMaterials == null || this.PlanetMaterials.Length == 0)
		{
			global::Cyrotor.Diagnostics.LogError("In [{0}], planetMaterials should be defined", new object[]
			{
				base.name
			});
		}
	}

	protected virtual void Update()
	{
		if (Input.GetKeyDown(KeyCode.H))
		{
			this.showGUI = !this.showGUI;
		}
	}

	private void ClearSelectedSequenceGameObject()
	{
		if (this.selectedSequenceGameObject != null)
		{
			// The second argument is allowDestroyingAssets, so only the scene instance is
			// destroyed.
			UnityEngine.Object.DestroyImmediate(this.selectedSequenceGameObject, false);
			this.selectedSequenceGameObject = null;
		}
		this.selectedSequencePlanetTransforms = null;
		this.sunTransform = null;
		this.selectedSequenceShipObjects = null;
		this.selectedSequenceShipSelectorIndexes = null;
		IHxFxSystem hxFxSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(1);
		if (hxFxSystem != null)
		{
			// Removes particles left over from the previous sequence's effects.
			hxFxSystem.KillAllParticle();
		}
	}

	private void CreateSelectedSequenceGameObject()
	{
		if (this.SunPrefabs == null || this.SunPrefabs.Length == 0)
		{
			// Falls back to a single sun loaded from Resources; on failure the error is logged and
			// the entry stays null.
			this.SunPrefabs = new GameObject[1];
			this.SunPrefabs[0] = (UnityEngine.Resources.Load(this.DefaultSunPrefab) as GameObject);
			if (this.SunPrefabs[0] == null)
			{
				global::Cyrotor.Diagnostics.LogError("Unable to load prefab [{0}]", new object[]
				{
					this.DefaultSunPrefab
				});
			}
		}
		// Clamps into range: with 3 prefabs, index 5 becomes 2 and -1 becomes 0.
		int sunPrefabIndex = Math.Max(0, Math.Min(this.SunPrefabs.Length - 1, this.SunPrefabIndex));
		DiscoveryRenderer.CreateSelectedSequenceGameObjectForEditor(this.selectedSequenceDefinition, base.transform, this.SunPrefabs[sunPrefabIndex], this.ShipControllerPrefab, this.DefaultPlanetPrefab, ref this.selectedSequenceGameObject, ref this.sunTransform, ref this.selectedSequencePlanetTransforms, ref this.selectedSequenceShipObjects);
		// Keeps sizes chosen earlier: stored sizes [3, 1] with 4 planets become [3, 1, 2, 2] with
		// the default index 2.
		if (this.selectedSequencePlanetSizes == null)
		{
			this.selectedSequencePlanetSizes = new int[this.selectedSequencePlanetTransforms.Length];
			for (int i = 0; i < this.selectedSequencePlanetSizes.Length; i++)
			{
				this.selectedSequencePlanetSizes[i] = this.DefaultPlanetSizeIndex;
			}
		}
		else if (this.selectedSequencePlanetSizes.Length < this.selectedSequencePlanetTransforms.Length)
		{
			int[] resizedPlanetSizes = new int[this.selectedSequencePlanetTransforms.Length];
			for (int j = 0; j < resizedPlanetSizes.Length; j++)
			{
				if (j < this.selectedSequencePlanetSizes.Length)
				{
					resizedPlanetSizes[j] = this.selectedSequencePlanetSizes[j];
				}
				else
				{
					resizedPlanetSizes[j] = this.DefaultPlanetSizeIndex;
				}
			}
			this.selectedSequencePlanetSizes = resizedPlanetSizes;
		}
		for (int k = 0; k < this.selectedSequencePlanetTransforms.Length; k++)
		{
			PlanetoidRenderer componentInChildren = this.selectedSequencePlanetTransforms[k].GetComponentInChildren<PlanetoidRenderer>();
			if (componentInChildren != null)
			{
				// With 5 planets and 2 materials the planets get materials 0, 1, 0, 1, 0.
				componentInChildren.Material = this.PlanetMaterials[k % this.PlanetMaterials.Length];
			}
		}
		// Rebuilt on every build from each ShipTransformations entry; a ship without a
		// DiscoverySpaceShipController keeps index 0.
		this.selectedSequenceShipSelectorIndexes = new int[this.selectedSequenceShipObjects.Length];
		for (int l = 0; l < this.selectedSequenceShipObjects.Length; l++)
		{
			this.selectedSequenceShipSelectorIndexes[l] = 0;
			DiscoverySpaceShipController shipController = this.selectedSequenceShipObjects[l].GetComponentInChildren<DiscoverySpaceShipController>();
			if (shipController != null)
			{
				int selectorIndex = this.selectedSequenceDefinition.ShipTransformations[l].SelectorIndex;
				this.selectedSequenceShipSelectorIndexes[l] = selectorIndex;
				// Out-of-range or empty prefab slots leave the ship controller's content
				// unchanged.
				if (selectorIndex < this.ShipPrefabs.Length && this.ShipPrefabs[selectorIndex] != null)
				{
					shipController.SetContentFromShipPrefab(this.ShipPrefabs[selectorIndex]);
				}
			}
		}
		this.UpdatePlanetRadiusFromPlanetSizes();
	}

	/// <summary>
	/// For each planet, finds its size name and copies the Radius of the first
	/// PlanetoidRadiusFromPlanetSizes entry with that PlanetSize; with no match the radius is left
	/// unchanged.
	/// </summary>
	private void UpdatePlanetRadiusFromPlanetSizes()
	{
		int planetCount = (this.selectedSequencePlanetTransforms != null) ? this.selectedSequencePlanetTransforms.Length : 0;
		for (int i = 0; i < planetCount; i++)
		{
			PlanetoidRenderer componentInChildren = this.selectedSequencePlanetTransforms[i].GetComponentInChildren<PlanetoidRenderer>();
			string a = this.PlanetSizes[this.selectedSequencePlanetSizes[i]];
			for (int j = 0; j < this.selectedSequenceDefinition.PlanetoidRadiusFromPlanetSizes.Count; j++)
			{
				if (this.selectedSequenceDefinition.PlanetoidRadiusFromPlanetSizes[j].PlanetSize == a)
				{
					componentInChildren.Radius = this.selectedSequenceDefinition.PlanetoidRadiusFromPlanetSizes[j].Radius;
					break;
				}
			}
		}
	}

	private void LoadPreviousFilePath()
	{
	}

	private void SavePreviousFilePath()
	{
	}

	/// <summary>
	/// An empty path throws before anything changes. Otherwise the list and selection are cleared
	/// first, so a failed read is logged and leaves an empty list with no success message.
	/// </summary>
	private void OpenFile(string openFilePath)
	{
		if (string.IsNullOrEmpty(openFilePath))
		{
			throw new ArgumentException("open file path must be valid.", "openFilePath");
		}
		this.availableSequenceDefinitions.Clear();
		this.selectedSequenceDefinition = null;
		try
		{
			XmlAttributeOverrides overrides = null;
			// Root element Datatable with an empty default namespace; SaveFile builds its
			// serializer the same way so saved files load back.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<SystemDiscoverySequenceDefinition>), overrides, null, new XmlRootAttribute("Datatable"), string.Empty);
			using (StreamReader streamReader = new StreamReader(openFilePath, false))
			{
				List<SystemDiscoverySequenceDefinition> loadedDefinitions = xmlSerializer.Deserialize(streamReader) as List<SystemDiscoverySequenceDefinition>;
				for (int i = 0; i < loadedDefinitions.Count; i++)
				{
					// Each definition gets PostDeserialization before it becomes selectable.
					loadedDefinitions[i].PostDeserialization();
					this.availableSequenceDefinitions.Add(loadedDefinitions[i]);
				}
			}
		}
		catch (System.Exception ex)
		{
			global::Cyrotor.Diagnostics.LogError("Can't open the file {0}.\nException thrown {1}\n{2}", new object[]
			{
				openFilePath,
				ex.Message,
				ex.StackTrace
			});
			return;
		}
		global::Cyrotor.Diagnostics.Log("[{0}] file loaded [{1}] : success", new object[]
		{
			base.GetType(),
			openFilePath
		});
	}

	private void SaveFile(string saveFilePath)
	{
		if (string.IsNullOrEmpty(saveFilePath))
		{
			throw new ArgumentException("save file path must be valid.", "saveFilePath");
		}
		// Scene edits are copied back only while the built objects still match the selection;
		// otherwise the list is written as it stands.
		if (this.selectedSequenceDefinition != null && this.AreSequenceGameObjectsStillValid())
		{
			for (int i = 0; i < this.selectedSequencePlanetTransforms.Length; i++)
			{
				// Planets are stored from world position and world rotation, while ships and the
				// sun use local values below.
				this.selectedSequenceDefinition.PlanetTransformations[i].UpdateFromRelativePosition(this.selectedSequencePlanetTransforms[i].position);
				this.selectedSequenceDefinition.PlanetTransformations[i].PositionAngles = (SerializableVector3)this.selectedSequencePlanetTransforms[i].rotation.eulerAngles;
				// GetComponent looks on the planet transform itself, not its children, so the
				// radius is copied only when the renderer sits there.
				PlanetoidRenderer component = this.selectedSequencePlanetTransforms[i].GetComponent<PlanetoidRenderer>();
				if (component != null)
				{
					this.selectedSequenceDefinition.PlanetTransformations[i].Radius = component.Radius;
				}
			}
			for (int j = 0; j < this.selectedSequenceShipObjects.Length; j++)
			{
				GameObject gameObject = this.selectedSequenceShipObjects[j].gameObject;
				Transform transform = gameObject.transform;
				this.selectedSequenceDefinition.ShipTransformations[j].Name = gameObject.name;
				this.selectedSequenceDefinition.ShipTransformations[j].Position = (SerializableVector3)transform.localPosition;
				this.selectedSequenceDefinition.ShipTransformations[j].Rotation = (SerializableVector3)transform.localEulerAngles;
				this.selectedSequenceDefinition.ShipTransformations[j].SelectorIndex = this.selectedSequenceShipSelectorIndexes[j];
			}
			if (this.selectedSequenceDefinition.StarSystemTransform != null)
			{
				Transform localTransform = this.sunTransform;
				this.selectedSequenceDefinition.StarSystemTransform.Position = (SerializableVector3)localTransform.localPosition;
				this.selectedSequenceDefinition.StarSystemTransform.Rotation = (SerializableVector3)localTransform.localEulerAngles;
				// Only the x axis of the scale is kept, as a single value.
				this.selectedSequenceDefinition.StarSystemTransform.Scale = localTransform.localScale.x;
			}
		}
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<SystemDiscoverySequenceDefinition>), null, null, new XmlRootAttribute("Datatable"), string.Empty);
		// The second argument false overwrites any existing file.
		using (StreamWriter streamWriter = new StreamWriter(saveFilePath, false))
		{
			xmlSerializer.Serialize(streamWriter, this.availableSequenceDefinitions);
		}
		global::Cyrotor.Diagnostics.Log("[{0}] file saved {1} : success", new object[]
		{
			base.GetType(),
			saveFilePath
		});
	}

	/// <summary>
	/// With no selection it is valid only when nothing is built; with a selection, the root object
	/// must exist and, when the definition lists planets, the planet array must have the same count
	/// and no destroyed entry. Ship objects are not checked.
	/// </summary>
	private bool AreSequenceGameObjectsStillValid()
	{
		if (this.selectedSequenceDefinition == null)
		{
			return this.selectedSequenceGameObject == null;
		}
		if (this.selectedSequenceGameObject == null)
		{
			return false;
		}
		if (this.selectedSequenceDefinition.PlanetTransformations != null)
		{
			if (this.selectedSequencePlanetTransforms == null || this.selectedSequencePlanetTransforms.Length != this.selectedSequenceDefinition.PlanetTransformations.Count)
			{
				return false;
			}
			for (int i = 0; i < this.selectedSequencePlanetTransforms.Length; i++)
			{
				if (this.selectedSequencePlanetTransforms[i] == null)
				{
					return false;
				}
			}
		}
		return true;
	}
}
