/// <summary>
/// Element with a settable localized name and file name.
/// </summary>
public interface ICustomizableElement
{
	string LocalizedName { get; set; }
	string FileName { get; set; }
}
