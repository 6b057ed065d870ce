/*
 * A toggle row naming one Unity resource. Bind stores the resource and a parent GameObject.
 * Clicking the toggle sends OnResourceExportPropertyItemClick with the resource to that parent,
 * and Unbind clears both references.
 */
using System;
using UnityEngine;

public class ResourceExportItem : GuiBehaviour
{
    #region Unity Serialized Fields

    public AgePrimitiveLabel ResourceTitleLabel;
    public AgeControlToggle Toggle;

    #endregion Unity Serialized Fields

    #region Private Fields

    private UnityEngine.Object resource;
    private GameObject parent;

    #endregion Private Fields

    #region Public Methods
    public void Bind(UnityEngine.Object resource, GameObject parent)
    {
        this.ResourceTitleLabel.Text = resource.name;
        this.resource = resource;
        this.parent = parent;
    }

    public void Unbind()
    {
        this.resource = null;
        this.parent = null;
    }
    #endregion Public Methods

    #region AgeControlToggle Callbacks

    private void OnToggleClickCb(GameObject obj = null)
    {
        this.parent.SendMessage("OnResourceExportPropertyItemClick", this.resource);
    }

    #endregion AgeControlToggle Callbacks
}
