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
	AllwaysActivatedCamera,
	// The galaxy view's own context, which the files also call the galaxy scene, the world or the
	// gameplay context, is the default one.
	Galaxy = Default,
	GalaxyScene = Default,
	World = Default,
	Gameplay = Default,
}
