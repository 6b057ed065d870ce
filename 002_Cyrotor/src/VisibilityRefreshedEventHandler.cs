/// <summary>
/// Sender-and-args handler type used by IVisibilityService's VisibilityRefreshed event.
/// </summary>
public delegate void VisibilityRefreshedEventHandler(object sender, VisibilityRefreshedEventArgs args);
