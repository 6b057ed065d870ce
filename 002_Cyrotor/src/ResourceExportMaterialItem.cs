/*
 * Shows a material name above a table with one ResourceExportPropertyItem per texture. Refresh
 * sizes the table to the list, binds each row to its property name and texture, and then lays out
 * the table before this item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceExportMaterialItem : GuiBehaviour
{
    #region Unity Serialized Fields

    public AgePrimitiveLabel MaterialNameLabel;

    public UnityEngine.Transform PropertyItemPrefab;
    public AgeTransform PropertyItemsTable;

    #endregion Unity Serialized Fields

    #region Public Methods

    public void Refresh(string materialName, List<ResourceExportPanel.ResourceTexture> textures)
    {   
        this.MaterialNameLabel.Text = materialName;

        // Reserving textures.Count children makes the table match the list length before rows are
        // bound.
        this.PropertyItemsTable.ReserveChildren(textures.Count, this.PropertyItemPrefab, "ResourcePropertyItem");
        this.PropertyItemsTable.RefreshChildrenIList<ResourceExportPanel.ResourceTexture>(textures, RefreshResourceTexture);
        this.PropertyItemsTable.ArrangeChildren();

        this.AgeTransform.ArrangeChildren();
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Rows without a ResourceExportPropertyItem component are skipped.
    /// </summary>
    private void RefreshResourceTexture(AgeTransform child, ResourceExportPanel.ResourceTexture texture, int index)
    {
        var resourceExportPropertyItem = child.GetComponent<ResourceExportPropertyItem>();
        if (resourceExportPropertyItem != null)
        {
            resourceExportPropertyItem.Refresh(texture.PropertyName, texture.Texture);
        }
    }

    #endregion Private Methods
}
