/*
 * Renders one modding log entry as message text plus an icon. Error entries are tinted red with
 * the error icon; any other type is tinted white with the informative icon.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Represents a line in the modding log.
/// </summary>
public class ModLogMessageLine : GuiBehaviour
{
    #region Unity Serialized Fields

    public AgePrimitiveImage MessageIcon;
    public AgePrimitiveLabel MessageTitle;

    #endregion Unity Serialized Fields

    #region Public Methods

    public void Refresh(ModdingLogPanel.LogMessageType type, string message)
    {
        this.MessageTitle.Text = message;

        if (type == ModdingLogPanel.LogMessageType.Error)
        {
            this.MessageTitle.TintColor = Color.red;
            this.MessageIcon.TintColor = Color.red;
            // Icons are looked up by name among the AgeManager's dynamic textures on every
            // refresh.
            this.MessageIcon.Texture = AgeManager.Instance.FindDynamicTexture("LogMessageError");
        }
        else
        {
            this.MessageTitle.TintColor = Color.white;
            this.MessageIcon.TintColor = Color.white;
            this.MessageIcon.Texture = AgeManager.Instance.FindDynamicTexture("LogMessageInformative");
        }
    }

    #endregion Public Methods
}
