/*
 * Wraps an unlock datatable element for the GUI and supplies its category icon and sub-category
 * color. Both are resolved lazily from GUI elements named by Category and SubCategory. A missing
 * name or element logs a warning and falls back to a transparent texture or a clear color.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class GuiUnlock : GuiWrapper, IUnlockAestheticsProvider
{
	private Texture2D categoryIcon;
	private Color subCategoryColor;

	public GuiUnlock(UnlockDatatableElement unlockElement) : base(unlockElement.Name)
	{
		this.Unlock = unlockElement;
	}

	/// <summary>
	/// Makes Bind in the base constructor log a warning when no GUI element matches the unlock's
	/// name.
	/// </summary>
	public override bool EnforceValidGuiElement
	{
		get
		{
			return true;
		}
	}

	public UnlockDatatableElement Unlock { get; private set; }

   public virtual Texture2D CategoryIcon {
        get {
            // The icon, including the transparent fallback, is stored after the first resolution
            // so later reads reuse it.
            if (this.categoryIcon == null) {
                if (!string.IsNullOrEmpty(this.Category)) {
                    GuiElement extendedGuiElement = Gui.GetGuiElement(this.Category);
                    if (extendedGuiElement != null) {
                        this.categoryIcon = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
                    } else {
                        Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Unlock, "Missing category GuiElement for unlock <" + this.Unlock.Name + ">");
                        this.categoryIcon = Gui.GetTransparentTexture();
                    }
                } else {
                    Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Unlock, "Missing category string for unlock <" + this.Unlock.Name + ">");
                    this.categoryIcon = Gui.GetTransparentTexture();
                }
            }
            return this.categoryIcon;
        }
    }

    public virtual Color CategoryColor {
        get {
            return Color.white;
        }
    }

    public virtual Color SubCategoryColor {
        get {
            // Color.clear also means "not resolved yet", so a failed lookup, or an element whose
            // color is clear, is looked up again and logs its warning on every read.
            if (this.subCategoryColor == Color.clear) {
                if (!string.IsNullOrEmpty(this.SubCategory)) {
                    ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(this.SubCategory);
                    if (extendedGuiElement != null) {
                        this.subCategoryColor = extendedGuiElement.Color;
                    } else {
                        Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Unlock, "Missing SubCategory ExtendedGuiElement '" + this.SubCategory + "' for unlock <" + this.Unlock.Name + ">");
                        this.subCategoryColor = Color.clear;
                    }
                } else {
                    Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Unlock, "Missing SubCategory string for unlock <" + this.Unlock.Name + ">");
                    this.subCategoryColor = Color.clear;
                }
            }
            return this.subCategoryColor;
        }
    }
}
