using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Passes when the downloadable content named by the content is shared by the session, so every
/// player sees the same definitions.
/// </summary>
public class DownloadableContentPrerequisite : Prerequisite
{
    public DownloadableContentPrerequisite()
    {
    }

    [XmlIgnore]
    public StaticString DownloadableContentName { get; private set; }

    [XmlText]
    public override string PrerequisiteContent
    {
        get
        {
            return this.DownloadableContentName;
        }

        set
        {
            this.DownloadableContentName = value;
        }
    }

    public override bool Check(PrerequisiteContext context)
    {
        IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
        bool isChecked = service != null && service.IsShared(this.DownloadableContentName);
        return base.Inverted ? !isChecked : isChecked;
    }

    public override string ToString()
    {
        return string.Format("DLC {0}", this.DownloadableContentName);
    }
}
