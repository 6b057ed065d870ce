/// <summary>
/// Callback receiving a screen together with a new width and height.
/// </summary>
public delegate void IAgeScreenResolutionCallback(IAgeScreen screen, int width, int height);
