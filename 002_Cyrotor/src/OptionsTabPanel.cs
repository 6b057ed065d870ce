/*
 * Builds one tab of the options window from an options service. Load resolves the service from
 * TypeOfServiceProvider, reads its options, and instantiates one prefab per option by attribute
 * type. It then sorts the table by attribute priority. The public methods walk the table's
 * children to store, compare, commit or restore values, so they depend on Load having filled the
 * table with OptionItem children. Showing the panel refreshes every item immediately.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;
using UnityEngine;

/// <summary>
/// Options tab panel class.
/// </summary>
public class OptionsTabPanel : GuiPanel
{
    #region Unity Serialized Fields

    public AgeTransform OptionsTable;
    public AgeControlScrollView OptionsScrollView;

    public UnityEngine.Transform OptionCheckboxPrefab;
    public UnityEngine.Transform OptionDropListPrefab;
    public UnityEngine.Transform OptionSliderPrefab;
    public UnityEngine.Transform OptionTextFieldPrefab;
    public UnityEngine.Transform OptionKeyMappingPrefab;

    #endregion Unity Serialized Fields

    #region Properties

    /// <summary>
    /// Gets the options of the matching options service provider.
    /// </summary>
    public Option[] Options { get; private set; }

    /// <summary>
    /// Gets the service provider.
    /// </summary>
    public IService ServiceProvider { get; private set; }

    /// <summary>
    /// Gets or sets the type of the service provider.
    /// </summary>
    public Type TypeOfServiceProvider { get; set; }

    /// <summary>
    /// Gets the parent.
    /// </summary>
    public OptionsModalWindow Parent { get; set; }

    #endregion Properties

    #region Public Methods
    /// <summary>
    /// Saves (without commiting) the settings and stores a copy.
    /// </summary>
    public void BackupSettings()
    {
        // Each option stores its current value so RestoreSettings can return to it.
        for (int i = 0; i < this.OptionsTable.Children.Count; i++)
        {
            var optionItem = this.OptionsTable.Children[i].GetComponent<OptionItem>();
            optionItem.Option.Store();
        }
    }

    /// <summary>
    /// Reports whether any option changed and whether any changed option is latent. The scan stops
    /// once both are true, and both stay false for an empty table.
    /// </summary>
    public void CheckWhetherSomeApplicationSettingHasChanged(out bool someOptionHasChanged, out bool someLatentOptionHasChanged)
    {
        someOptionHasChanged = false;
        someLatentOptionHasChanged = false;
        for (int i = 0; i < this.OptionsTable.Children.Count; i++)
        {
            var optionItem = this.OptionsTable.Children[i].GetComponent<OptionItem>();
            if (optionItem.Option.Changed)
            {
                someOptionHasChanged = true;
                if (optionItem.Option.OptionTypeAttribute.Latent)
                {
                    someLatentOptionHasChanged = true;
                }
            }
            if (someOptionHasChanged && someLatentOptionHasChanged)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Commits the settings.
    /// </summary>
    public bool CommitSettings()
    {
        // Only latent options are committed here. Commit results are ORed, so a single option that
        // needs a restart makes the result true; an empty table returns false.
        bool restartRequired = false;
        for (int i = 0; i < this.OptionsTable.Children.Count; i++)
        {
            var optionItem = this.OptionsTable.Children[i].GetComponent<OptionItem>();
            if (optionItem.Option.OptionTypeAttribute.Latent)
            {
                restartRequired |= optionItem.Option.Commit();
            }
        }
        return restartRequired;
    }

    /// <summary>
    /// Restores the settings according to the stored copy.
    /// </summary>
    public void RestoreSettings()
    {
        // Returns each option to the copy made by BackupSettings.
        for (int i = 0; i < this.OptionsTable.Children.Count; i++)
        {
            var optionItem = this.OptionsTable.Children[i].GetComponent<OptionItem>();
            optionItem.Option.Restore();
        }
    }

    #endregion Public Methods

    #region GuiPanel Methods

    public override void Load()
    {
        // Both failure checks log and return early, leaving Options and the table unchanged.
        if (this.TypeOfServiceProvider == null)
        {
            Gui.LogError("Options service provider type is null.");
            return;
        }

        this.ServiceProvider = Services.GetService(this.TypeOfServiceProvider);
        if (this.ServiceProvider == null)
        {
            Gui.LogError("Cannot find the options service provider '{0}'.", this.TypeOfServiceProvider);
            return;
        }

        this.Options = Option.GetOptions(this.ServiceProvider, this.TypeOfServiceProvider, true, true);
        // Index counts every option, including unsupported ones, and prefixes the child name. For
        // example, index 2 for a slider property Volume gives 2VolumeSlider.
        int index = 0;
        foreach (var option in this.Options)
        {
            this.AddOptionTypeAttribute(index, option);
            index++;
        }

        // Once all items exist, children are sorted by ascending attribute priority.
        this.OptionsTable.ChildrenComparer = new AttributeItemsComparer();
        this.OptionsTable.Sort();
    }

    public override void Unload()
    {
        // Option items are destroyed before the base unload.
        this.OptionsTable.DestroyAllChildren();
        base.Unload();
    }

    #endregion GuiPanel Methods

    #region GuiGuiPanel Methods

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // RefreshNow refreshes at once so values are current when the tab appears.
        this.RefreshNow();
    }

    protected override void Refresh()
    {
        var options = this.OptionsTable.GetChildren<OptionItem>(false);
        foreach (var option in options)
        {
            option.Refresh();
        }
    }

    #endregion GuiGuiPanel Methods

    #region Private Methods

    /// <summary>
    /// Maps the attribute type to a prefab, checking drop list, slider, toggle, text field and key
    /// mapping in that order. Other types are logged and no child is created.
    /// </summary>
    private void AddOptionTypeAttribute(int index, Option option)
    {
        UnityEngine.Transform prefab = null;
        string prefabName = string.Empty;

        if (option.OptionTypeAttribute is OptionTypeDropListAttribute)
        {
            prefab = this.OptionDropListPrefab;
            prefabName = "" + index + option.PropertyName + "DropList";
        }
        else if (option.OptionTypeAttribute is OptionTypeSliderAttribute)
        {
            prefab = this.OptionSliderPrefab;
            prefabName = "" + index + option.PropertyName + "Slider";
        }
        else if (option.OptionTypeAttribute is OptionTypeToggleAttribute)
        {
            prefab = this.OptionCheckboxPrefab;
            prefabName = "" + index + option.PropertyName + "Checkbox";
        }
        else if (option.OptionTypeAttribute is OptionTypeTextfieldAttribute)
        {
            prefab = this.OptionTextFieldPrefab;
            prefabName = "" + index + option.PropertyName + "TextField";
        }
        else if (option.OptionTypeAttribute is OptionTypeKeyMappingAttribute)
        {
            prefab = this.OptionKeyMappingPrefab;
            prefabName = "" + index + option.PropertyName + "KeyMapping";
        }
        else
        {
            Gui.LogError("Unsupported attribute (type: '{0}') for option (name: '{1}').", option.OptionTypeAttribute.GetType(), option.PropertyName);
            return;
        }

        // The child is created in the table and initialized. Its OptionItem then receives the
        // option, the parent window and this panel.
        AgeTransform optionAgeTransform = this.OptionsTable.InstantiateChild(prefab, prefabName);
        optionAgeTransform.Init();
        Gui.Assert(optionAgeTransform != null, "Failed to instanciate the option type attribute (name: '{0}') from prefab (name: '{1}').", prefabName, prefab.name);
        var optionItem = optionAgeTransform.GetComponent<OptionItem>();
        Gui.Assert(optionItem != null, "Failed to retrieve the item component in the instanciated prefab (name: '{0}') from prefab (name: '{1}').", prefabName, prefab.name);
        optionItem.Load(option, this.Parent, this);
    }

    /// <summary>
    /// Orders option items by ascending attribute priority. An item whose option is null sorts
    /// before the other.
    /// </summary>
    private class AttributeItemsComparer : IComparer<AgeTransform>
    {
        #region IComparer Interface
        public int Compare(AgeTransform left, AgeTransform right)
        {
            var leftController = left.GetComponent<OptionItem>();
            var rightController = right.GetComponent<OptionItem>();

            if (leftController.Option == null)
            {
                return -1;
            }

            if (rightController.Option == null)
            {
                return 1;
            }

            return leftController.Option.OptionTypeAttribute.Priority.CompareTo(rightController.Option.OptionTypeAttribute.Priority);
        }
        #endregion IComparer Interface
    }
    #endregion Private Methods
}
