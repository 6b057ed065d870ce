/*
 * Holds one resource's income amount under its definition name, stores both as serialized
 * attributes, and formats them as plain or colorized text. The colorized form uses a GUI element
 * that is looked up once by name and then cached on the item.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ResourceIncomeItem : ISerializable
{
    private float amount;
    private ExtendedGuiElement guiElement;

    public ResourceIncomeItem()
    {
        this.ResourceDefinitionName = null;
        this.Amount = 0;
    }

    public ResourceIncomeItem(StaticString resourceDefinitionName, float amount)
    {
        this.ResourceDefinitionName = resourceDefinitionName;
        this.Amount = amount;
    }

    /// <summary>
    /// The setter stores the value first and only then asserts that it is non-negative, so a
    /// negative amount is already stored when the assertion reports it.
    /// </summary>
    public float Amount
    {
        get { return this.amount; }
        set
        {
            this.amount = value;
            Game.Assert(this.amount >= 0);
        }
    }

    public StaticString ResourceDefinitionName { get; private set; }

    public ExtendedGuiElement GuiElement
    {
        get
        {
            // The element is looked up on first access only. Money and research use their
            // definition name as the key, and every other resource gets the "Resource" prefix, so
            // a name X resolves to "ResourceX".
            if (this.guiElement == null)
            {
                string prefix = string.Empty;

                if (SimulationProperties.Empire.EmpireMoney != this.ResourceDefinitionName && SimulationProperties.Empire.EmpireResearch != this.ResourceDefinitionName)
                {
                    prefix = "Resource";
                }

                this.guiElement = Gui.GetExtendedGuiElement(prefix + this.ResourceDefinitionName);
            }

            Game.AssertNotNull(this.guiElement);
            return this.guiElement;
        }
    }

    void ISerializable.SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.ResourceDefinitionName = serializer.SerializeAttribute<StaticString>("ResourceDefinitionName", this.ResourceDefinitionName);
        this.Amount = serializer.SerializeAttribute<float>("Amount", this.Amount);
    }

    void ISerializable.SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    { }

    public override string ToString()
    {
        // Gives the amount, one space, then the definition name.
        return this.Amount.ToString() + " " + this.ResourceDefinitionName;
    }

    public string ToColorizedString()
    {
        return this.Amount.ToString(0, false, false) + Gui.ColorizeText(GuiElement.SymbolString, GuiElement.Color);
    }
}
