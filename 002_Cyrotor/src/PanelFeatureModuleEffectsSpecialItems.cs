/*
 * Builds a newline-separated list of the localized titles of those descriptors the provider has,
 * in array order. The group hides when the list is empty, including when the array is null.
 */
using Cyrotor;

public class PanelFeatureModuleEffectsSpecialItems : GuiBehaviour
{
	public void Refresh(string[] descriptors, IModuleEffectsProvider moduleEffectsProvider)
	{
		this.SpecialsLabel.Text = string.Empty;
		if (descriptors != null)
		{
			for (int i = 0; i < descriptors.Length; i++)
			{
				StaticString staticString = new StaticString(descriptors[i]);
				if (moduleEffectsProvider.HasDescriptor(staticString))
				{
					if (!string.IsNullOrEmpty(this.SpecialsLabel.Text))
					{
						this.SpecialsLabel.Text += "\n";
					}
					this.SpecialsLabel.Text += Gui.GetLocalizedTitle(staticString);
				}
			}
		}
		base.AgeTransform.Visible = !string.IsNullOrEmpty(this.SpecialsLabel.Text);
	}

	public AgePrimitiveLabel SpecialsLabel;
}
