/*
 * Tab toggle for one options category. Initialize builds the title key and, when a tooltip exists,
 * the description key from the category name; Audio, for example, gives %OptionToggleAudioTitle.
 * The name is kept in CategoryName.
 */
using UnityEngine;

/// <summary>
/// Tab toggle class.
/// </summary>
public class OptionsTabToggle : GuiBehaviour
{
    #region Unity Serialized Fields

    public AgeControlToggle Toggle;
    public AgePrimitiveLabel TitleLabel;
    #endregion Unity Serialized Fields

    #region Properties
    public string CategoryName { get; private set; }
    #endregion Properties


    #region Public Methods

    public void Initialize(string applicationSettingsCategory)
    {
        TitleLabel.Text = "%OptionToggle" + applicationSettingsCategory + "Title";
        if (Toggle.AgeTransform.AgeTooltip != null)
        {
            Toggle.AgeTransform.AgeTooltip.Content = "%OptionToggle" + applicationSettingsCategory + "Description";
        }
        this.CategoryName = applicationSettingsCategory;
    }
    #endregion Public Methods
}
