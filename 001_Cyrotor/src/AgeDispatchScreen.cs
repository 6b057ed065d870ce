/*
 * Groups several child screens under one root and forwards most screen operations to each of them
 * in turn, while AgeManager sees it as a single screen. Children join through RegisterScreen,
 * which subscribes to their sorting-order events. A change there only marks the list dirty, and
 * SortScreens reorders it lazily before hierarchy and GUI passes. When DispatchAlpha or
 * DispatchVisible is set, the root's alpha and visibility are copied onto each child, both at
 * registration and whenever UpdateHierarchy sees them change. Init must run before updates so that
 * the root snapshot exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AgeDispatchScreen : AgeComponent, IAgeScreen, IAgeScreenContainer
{
	public event						IAgeScreenResolutionCallback						OnScreenResolutionChanged;

public			GameObject												UnityGameObject										{ get { return base.gameObject; } }

/// <summary>
/// Cached on first access; GetComponent runs only while the cache is null.
/// </summary>
public			AgeTransform											Root													{ get { if (rootTransform == null) { rootTransform = base.GetComponent<AgeTransform>(); } return rootTransform; } }

public			IAgeScreenCallback										OnSortingOrderChanged 								{ get; set; }

public			Vector2													Cursor												{ get { return AgeManager.Instance.AgeCursor.AgeScreenLocalPosition(this); } }

/// <summary>
/// Raises OnSortingOrderChanged only when the value actually changes, so setting the same order
/// twice notifies only once.
/// </summary>
public			float													SortingOrder											{ get { return sortingOrder; } set { if (sortingOrder != value) { sortingOrder = value; if (OnSortingOrderChanged != null) { OnSortingOrderChanged(this); } } } }
/// <summary>
/// True only if the root is visible and at least one child is; with no children it is false.
/// </summary>
public			bool													IsVisible											{ get { if (!Root.Visible) { return false; } for (int i = 0; i < dispatchedScreens.Count; ++i) { if (dispatchedScreens[i].IsVisible) { return true; } } return false; } }
public			bool													HasDirtyPosition										{ get { for (int i = 0; i < dispatchedScreens.Count; ++i) { if (dispatchedScreens[i].HasDirtyPosition) { return true; } } return false; } }

public			int														ScreenCount													{ get { return dispatchedScreens.Count; } }

public			IAgeCamera												Camera											{ get { return null; } }
public			Matrix4x4												GuiMatrix										{ get {	return Matrix4x4.identity; } }
public			Matrix4x4												PixelToUniformMatrix								{ get { return Matrix4x4.identity; } }

/// <summary>
/// The setter can only raise the flag and ignores false; only SortScreens clears it, after sorting.
/// </summary>
public			bool													ScreenSortingDirty							{ get { return screenSortingIsDirty; } set { if (value == true) { screenSortingIsDirty = true; } } }


/// <summary>
/// The dispatch screen draws nothing itself, so its local space is the camera's.
/// </summary>
public Vector2											CameraToLocalPoint(Vector2 cameraPoint)		{ return cameraPoint; }
public Vector2											LocalToCameraPoint(Vector2 position)		{ return position; }

public IAgeScreen										GetScreenAt(int index)						{ return dispatchedScreens[index]; }

/// <summary>
/// Asserts against duplicates and subscribes to the child's sorting changes so a later reorder is
/// picked up lazily. It pushes the current root snapshot if dispatching is on and flags a resort
/// for the next pass.
/// </summary>
public void												RegisterScreen(IAgeScreen screen)			{ Age.Assert(!dispatchedScreens.Contains(screen)); dispatchedScreens.Add(screen); screen.OnSortingOrderChanged += new IAgeScreenCallback(OnScreenSortingOrderChanged); DispatchRootProperties(screen); screenSortingIsDirty = true; }
/// <summary>
/// The handler is removed through a new delegate instance, which works because delegate removal
/// matches by target and method.
/// </summary>
public void												UnregisterScreen(IAgeScreen screen)			{ if (dispatchedScreens == null) { return; } dispatchedScreens.Remove(screen); screen.OnSortingOrderChanged -= new IAgeScreenCallback(OnScreenSortingOrderChanged); screenSortingIsDirty = true; }
/// <summary>
/// Only destroys the child roots' game objects; the list itself is not changed here.
/// </summary>
public void 											DestroyAllScreens()							{ for (int i = 0; i < dispatchedScreens.Count; ++i) { UnityEngine.Object.Destroy(dispatchedScreens[i].Root.gameObject); } }
				
/// <summary>
/// Snapshots the root's alpha and visibility so UpdateHierarchy can compare later values against
/// them.
/// </summary>
public virtual void										Init()												{ Age.AssertNotNull(AgeManager.Instance); AgeManager.Instance.RegisterScreen(this); rootAlpha = Root.Alpha; rootVisibility = Root.Visible; }
public virtual void										Clean()												{ if (AgeManager.Instance != null) { AgeManager.Instance.UnregisterScreen(this); } }
public void												Reset()												{ Root.Reset(); for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].Reset(); } }

public	void											OnRootPositionChanged()								{																									}
/// <summary>
/// Change is detected against the snapshot and pushed only on the call where it happens, so
/// children may set their own alpha or visibility between root changes. Example: with DispatchAlpha
/// true, a snapshot of 1 and Root.Alpha now 0.5, each child root gets 0.5 once, the snapshot
/// becomes 0.5, and the next call pushes nothing. Children then update in sorted order.
/// </summary>
public	void											UpdateHierarchy(Rect renderArea, bool forceUpdate = false)	{ SortScreens(); bool dispatchDirtyAlpha = DispatchAlpha && rootAlpha != Root.Alpha; bool dispatchDirtyVisibility = DispatchVisible && rootVisibility != Root.Visible; rootAlpha = Root.Alpha; rootVisibility = Root.Visible; for (int i = 0; i < dispatchedScreens.Count; ++i) { if (dispatchedScreens[i].Root != null) { AgeTransform root = dispatchedScreens[i].Root; if (dispatchDirtyAlpha) { root.Alpha = rootAlpha; } if (dispatchDirtyVisibility) { root.Visible = rootVisibility; } }  dispatchedScreens[i].UpdateHierarchy(renderArea, forceUpdate); } }
public	void											ApplyHighDefinitionHierarchical(float scale)			{ for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].ApplyHighDefinitionHierarchical(scale); } }
/// <summary>
/// Children are notified first, then listeners of this screen's own event.
/// </summary>
public	void											OnResolutionChanged(int newWidth, int newHeight)		{ for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].OnResolutionChanged(newWidth, newHeight); } if (OnScreenResolutionChanged != null) { OnScreenResolutionChanged(this, newWidth, newHeight); } }
public	void											SwitchToHighDefinition(bool highDefinition, float scale, AgeAtlas atlasToRebuild) { for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].SwitchToHighDefinition(highDefinition, scale, atlasToRebuild); } }
public	void											BuildAtlasFonts(AgeAtlas atlas)						{ for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].BuildAtlasFonts(atlas); } }
public	void											RegisterUnatlasedTextures(AgeAtlas atlas)			{ for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].RegisterUnatlasedTextures(atlas); } }		
public	void 											SetDirtyPosition()									{ for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].SetDirtyPosition(); } }
		
/// <summary>
/// Sorting first means children initialize, update and clean in sorting order.
/// </summary>
public virtual void										InitGUI()											{ SortScreens(); for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].InitGUI(); } }
public virtual void										UpdateGUI()											{ SortScreens(); for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].UpdateGUI(); } }
public virtual void										CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)					{ SortScreens(); for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].CleanGUI(cleanFlags); } }

													
/// <summary>
/// The ref values thread through the children in list order, so each child starts from what earlier
/// ones found. No sort happens here, so the order is the one left by the last sort.
/// </summary>
public	void											UpdateInteractivity(IAgeCursor cursor, AgeRenderInfo renderInfo, ref float activeZ, ref AgeControl activeControl, ref AgeTransform overrolledTransform, ref bool mouseCovered, ref bool wheelGrabbed, bool continueActive, bool stopSearchingForTooltips) { for (int i = 0; i < dispatchedScreens.Count; ++i) { dispatchedScreens[i].UpdateInteractivity(cursor, renderInfo, ref activeZ, ref activeControl, ref overrolledTransform, ref mouseCovered, ref wheelGrabbed, continueActive, stopSearchingForTooltips); } }

public bool									DispatchVisible					= false;
public bool									DispatchAlpha					= false;

bool										screenSortingIsDirty			= false;
/// <summary>
/// Created on the first sort and reused after that.
/// </summary>
IComparer<IAgeScreen> 						comparer						= null;

AgeTransform								rootTransform					= null;

/// <summary>
/// Serialized but hidden in the inspector; changes made through SortingOrder notify listeners.
/// </summary>
[HideInInspector, SerializeField] float 	sortingOrder					= 0f;

float										rootAlpha						= 0f;
bool										rootVisibility					= false;

List<IAgeScreen>							dispatchedScreens				= new List<IAgeScreen>();

void OnScreenSortingOrderChanged(IAgeScreen screen)
{
	screenSortingIsDirty = true;
}

void SortScreens()
{
	if (!screenSortingIsDirty) { return; }
	if (comparer == null) { comparer = new AgeUtils.ScreenSortingOrderComparer(); }
	// List.Sort is not stable, so children with equal sorting orders may change their relative
	// order.
	dispatchedScreens.Sort(comparer);
	screenSortingIsDirty = false;
}

void DispatchRootProperties(IAgeScreen screen)
{
	// Uses the last snapshot, not Root's live values.
	if (DispatchAlpha) { screen.Root.Alpha = rootAlpha; }
	if (DispatchVisible) { screen.Root.Visible = rootVisibility; }
}

}
