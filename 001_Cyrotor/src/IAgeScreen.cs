/*
 * Describes a GUI screen backed by a Unity GameObject, with a root transform, visibility, a
 * sorting order whose changes raise a callback, a camera and GUI matrices. It covers setup,
 * per-frame update, cleaning, resolution and high-definition switches, atlas font building, and
 * point conversion between camera and local space.
 */
using UnityEngine;

public interface IAgeScreen
{
	GameObject UnityGameObject { get; }

	AgeTransform Root { get; }

	IAgeScreenCallback OnSortingOrderChanged { get; set; }

	bool IsVisible { get; }

	float SortingOrder { get; }

	bool HasDirtyPosition { get; }

	Vector2 Cursor { get; }

	IAgeCamera Camera { get; }

	Matrix4x4 GuiMatrix { get; }

	Matrix4x4 PixelToUniformMatrix { get; }

	void Init();

	void InitGUI();

	void UpdateGUI();

	void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive);

	void Reset();

	void OnRootPositionChanged();

	void UpdateHierarchy(Rect renderArea, bool forceUpdate = false);

	void ApplyHighDefinitionHierarchical(float scale);

	void OnResolutionChanged(int newWidth, int newHeight);

	void SwitchToHighDefinition(bool highDefinition, float scale, AgeAtlas atlasToRebuild);

	/// <summary>
	/// The ref parameters carry hit-test results both in and out, so one set of them can be
	/// threaded through several screens' calls.
	/// </summary>
	void UpdateInteractivity(IAgeCursor cursor, AgeRenderInfo renderInfo, ref float activeZ, ref AgeControl activeControl, ref AgeTransform overrolledTransform, ref bool mouseCovered, ref bool wheelGrabbed, bool continueActive, bool stopSearchingForTooltips);

	void SetDirtyPosition();

	void BuildAtlasFonts(AgeAtlas atlas);

	void RegisterUnatlasedTextures(AgeAtlas atlas);

	Vector2 CameraToLocalPoint(Vector2 cameraPoint);

	Vector2 LocalToCameraPoint(Vector2 position);
}
