/*
 * Base class for datatable entries read from XML: the Name attribute is stored as a string and
 * converted to and from the StaticString Name, and a downloadable-content check decides whether
 * the entry may be used.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class DatatableElement : IDatatableElement
{
    protected DatatableElement()
    { 
    }

    [XmlIgnore]
    public virtual StaticString Name { get; protected set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }

        set
        {
            this.Name = value;
        }
    }

    #region IDownloadableContent Members

    [XmlIgnore]
    public virtual DownloadableContentRestrictionCategory DownloadableContentRestrictionCategory
    {
        get { return global::DownloadableContentRestrictionCategory.DatabaseElement; }
    }

    /// <summary>
    /// Returns false only when the service exists, can check this element's category and name, and
    /// reports it restricted; with no service or no check result it returns true, and failureInfo
    /// is whatever the service left in it.
    /// </summary>
    public virtual bool IsIncludedInDownloadableContent(out FailureInfo failureInfo)
    {
        IDownloadableContentService service = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
        failureInfo = null;
        bool status = false;
        if (service != null && service.TryCheckAgainstRestrictions(this.DownloadableContentRestrictionCategory, this.Name, out status, out failureInfo)
            && status == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Override point called after deserialization; the base does nothing.
    /// </summary>
    public virtual void PostDeserialization()
    {
    }

    #endregion
}
