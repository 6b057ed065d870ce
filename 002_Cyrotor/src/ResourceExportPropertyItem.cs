/*
 * Displays one material texture property as a thumbnail of the texture, together with the property
 * name and the texture's own name.
 */
using UnityEngine;

public class ResourceExportPropertyItem : GuiBehaviour
{
    #region Unity Serialized Fields

    public AgePrimitiveImage TextureMiniatureIcon;
    public AgePrimitiveLabel PropertyNameLabel;
    public AgePrimitiveLabel TextureNameLabel;

    #endregion Unity Serialized Fields

    #region Public Methods
    public void Refresh(string propertyName, Texture2D texture)
    {
        this.TextureMiniatureIcon.Image = texture;
        this.PropertyNameLabel.Text = propertyName;
        this.TextureNameLabel.Text = texture.name;
    }
    #endregion Public Methods
}
