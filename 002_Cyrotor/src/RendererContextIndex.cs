public enum RendererContextIndex : int
{
	/// <summary>
	/// Implicit values 0 to 5; inserting a member renumbers the later ones.
	/// </summary>
	Default,
	Battle,
	BattleBackground,
	ShipDesignReflection,
	GalaxyScanView,
	AllwaysActivatedCamera
}
