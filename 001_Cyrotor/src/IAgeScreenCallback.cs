/// <summary>
/// Callback taking the screen an event fired on, such as sorting order changes.
/// </summary>
public delegate void IAgeScreenCallback(IAgeScreen screen);
