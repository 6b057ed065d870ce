/*
 * Fills one selectable row for a diplomatic term choice and reports clicks on it to a client
 * object. Icon, title and tooltip come from the choice's GUI definition when one exists, otherwise
 * the raw choice name and a transparent icon are used. Availability is tested against a reused
 * prerequisite context built from the choosing empire's simulation object: an available row is
 * enabled, a Discard failure hides it, and any other failure disables it and appends the reasons
 * to its tooltip. The seven-argument Bind also stores the client and rank, and the click callbacks
 * need that client.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine.UI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;

public class ContextualDiplomaticTermChoiceItem : GuiBehaviour
{
	// EDITOR FIELDS
	// -------------

	public AgePrimitiveImage Icon = null;
	public AgePrimitiveLabel Title = null;
	public AgePrimitiveLabel Description = null;
	public AgeControlToggle Toggle = null;
	public AgeModifierSet FadeModifier = null;
	public AgeModifierSet TranslateModifier = null;
	public AgeTooltip Tooltip = null;

	// INTERNAL FIELDS
	// ---------------

	int rank = -1;
	GameObject client = null;
	/// <summary>
	/// Reused across binds; Bind and Unbind clear its interpreter registrations so values from a
	/// previous choice do not carry over.
	/// </summary>
	PrerequisiteContext prerequisiteContext = new PrerequisiteContext( );
	List<FailureInfo> failureInfos = new List<FailureInfo>( );


	// PROPERTIES
	// ----------

	public ContextualDiplomaticTermChoice Choice
	{
		get;
		private set;
	}


	// INTERFACE
	// ---------

	public void Bind(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		this.Choice = choice;

		ExtendedGuiElement choiceDefinition = Gui.GetExtendedGuiElement(choice.Name);
		if (choiceDefinition != null)
		{
			Icon.Texture = Gui.GetTexture(choiceDefinition, Gui.ImageSize.Medium);
			// A definition without a medium texture still gets a transparent image, so the icon
			// slot never keeps the previous row's texture.
			if (Icon.Texture == null)
			{
				Icon.Texture = Gui.GetTransparentTexture();
			}
			Icon.TintColor = choiceDefinition.Color;
			Title.Text = choiceDefinition.Title;
			Tooltip.Content = choiceDefinition.Description;
		}
		else
		{
			Icon.Texture = Gui.GetTransparentTexture();
			Title.Text = choice.Name;
			Tooltip.Content = string.Empty;
		}

		this.Description.Text = choice.GetEffectDescriptions(exchange, empireWithChoice, otherEmpire, context);

		this.failureInfos.Clear( );
		// The empire's simulation object is registered both under the interpreter's standard
		// context name and as "StockLocation", so prerequisites that read either name see the same
		// empire.
		this.prerequisiteContext.SimulationObject = empireWithChoice.SimulationObject;
		this.prerequisiteContext.InterpreterContext.Clear( );
		this.prerequisiteContext.InterpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, empireWithChoice.SimulationObject);
		this.prerequisiteContext.InterpreterContext.Register("StockLocation", empireWithChoice.SimulationObject);
		if (choice.IsAvailable(exchange, empireWithChoice, otherEmpire, context, this.prerequisiteContext, this.failureInfos))
		{
			this.AgeTransform.Enable = true;
		}
		else if (FailureInfo.ContainsFlag(ConstructionFlags.Discard, this.failureInfos))
		{
			this.AgeTransform.Visible = false;
		}
		else
		{
			this.AgeTransform.Enable = false;
			// Failure reasons are formatted onto the tooltip already set above, which is the
			// definition description or an empty string.
			this.Tooltip.Content = Gui.FormatFailureInfos(this.Tooltip.Content, this.failureInfos);
		}
	}

	public void Bind(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, GameObject client, int rank)
	{
		// The five-argument Bind runs first, so the client and rank are stored only after display
		// and availability are set.
		this.Bind(exchange, choice, empireWithChoice, otherEmpire, context);

		this.client = client;
		this.rank = rank;
	}

	public void Unbind( )
	{
		this.Choice = null;
		this.client = null;
		this.prerequisiteContext.InterpreterContext.Clear( );
	}

	// MESSAGES
	// --------

	private void OnSwitchCb(GameObject obj = null)
	{
		// Needs the client from the seven-argument Bind; the line passes itself so the receiver
		// can read Choice.
		this.client.SendMessage("OnChoiceSelected", this);
		Gui.PlaySound(4244732026u);
	}

	private void OnDoubleClickCb(GameObject obj = null)
	{
		this.client.SendMessage("OnChoiceDoubleClick", this);
		Gui.PlaySound(4186688846u);
	}
}
