/*
 * Empire event that carries a downloadable content object newly available to the empire.
 */
using Cyrotor.Unity.Event;

public class EventNewDownloadableContent : EmpireEvent
{
    public EventNewDownloadableContent(Empire empire, DownloadableContent downloadableContent) : base(empire)
    {
        this.DownloadableContent = downloadableContent;
    }

    public DownloadableContent DownloadableContent { get; private set; }
}
