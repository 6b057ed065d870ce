/*
 * Draws one diplomacy combo box for each other empire of a given empire and posts an order
 * whenever the user picks a different relation state. The constructor prepares display names and
 * one combo state per empire slot. DrawEmpireDiplomaticRelationTool runs each GUI frame and
 * resyncs every combo from the live relation before drawing. Release drops all references, after
 * which the tool cannot be drawn.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.UI;
using UnityEngine;

public class GUILayoutDiplomacyTool
{
	private readonly bool drawFromEditor;

	/// <summary>
	/// One entry per index in game.Empires; entry i tracks the combo for the empire at that index.
	/// </summary>
	private Cyrotor.Unity.UI.ComboBoxState[] comboBoxStates;

	private DiplomaticRelationState[] diplomaticRelationStates;

	private string[] diplomaticRelationStateNames;

	private Game game;

	public GUILayoutDiplomacyTool(Game game, DiplomaticRelationState[] diplomaticRelationStates, bool drawFromEditor)
	{
		this.game = game;
		this.drawFromEditor = drawFromEditor;
		this.comboBoxStates = new Cyrotor.Unity.UI.ComboBoxState[this.game.Empires.Length];
		this.diplomaticRelationStates = diplomaticRelationStates;
		// Display names lose the DiplomaticRelationState prefix, so DiplomaticRelationStateWar
		// becomes War. They keep the order of diplomaticRelationStates, so a combo index maps
		// straight to a state.
		this.diplomaticRelationStateNames = this.diplomaticRelationStates
			.Select(delegate(DiplomaticRelationState match)
			{
				return match.Name.ToString().Replace("DiplomaticRelationState", string.Empty);
			})
			.ToArray<string>();
	}

	public void DrawEmpireDiplomaticRelationTool(Empire empire, bool includeDiplomaticAbilities = false, bool includeTurnsTransitions = false)
	{
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		for (int i = 0; i < this.game.Empires.Length; i++)
		{
			Empire otherEmpire = this.game.Empires[i];
			if (empire.Index == otherEmpire.Index)
			{
				continue;
			}

			DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
			Game.AssertNotNull(diplomaticRelation);

			DiplomaticRelationState state = diplomaticRelation.State;
			// Each frame the combo is resynced from the current state, so changes made elsewhere
			// show up. A state that is not in the list leaves the previous index untouched.
			if (state != null)
			{
				for (int j = 0; j < this.diplomaticRelationStates.Length; j++)
				{
					if (this.diplomaticRelationStates[j].Name == state.Name)
					{
						this.comboBoxStates[i].SelectedIdx = j;
						break;
					}
				}
			}
			else
			{
				this.comboBoxStates[i].SelectedIdx = -1;
			}

			int pickedIndex = this.comboBoxStates[i].SelectedIdx;
			// In editor mode nothing is drawn and pickedIndex stays equal to the current index, so
			// no order is posted.
			if (this.drawFromEditor)
			{
			}
			else
			{
				// The label is the empire name colored with its hex key, with FF appended for full
				// alpha.
				pickedIndex = Cyrotor.Unity.UI.GUILayout.ComboBox(this.comboBoxStates[i].SelectedIdx, string.Format("<color=#{1}FF>{0}</color>", otherEmpire, otherEmpire.Color.ToAgeHexaKey(false)), this.diplomaticRelationStateNames, ref this.comboBoxStates[i].Expanded, ref this.comboBoxStates[i].ScrollPos, 105f, new UnityEngine.GUILayoutOption[0]);
				if (includeDiplomaticAbilities && diplomaticRelation.DiplomaticAbilities.Count > 0)
				{
					string abilitiesText = string.Join(",", diplomaticRelation.DiplomaticAbilities
						.Select<DiplomaticAbility, string>((DiplomaticAbility a) => a.Name.ToString())
						.ToArray<string>());

					UnityEngine.GUILayout.Label(abilitiesText, new GUILayoutOption[0]);
				}

				if (includeTurnsTransitions && diplomaticRelation.State != null && diplomaticRelation.State.AutomaticTransitions != null)
				{
					// SingleOrDefault expects at most one turn-based transition on the state.
					DiplomaticRelationStateTransition turnsTransition = diplomaticRelation.State.AutomaticTransitions.SingleOrDefault((DiplomaticRelationStateTransition t) => t is DiplomaticRelationStateTurnsTransition);
					if (turnsTransition != null)
					{
						Color color = GUI.color;
						GUI.color = Color.cyan;
						UnityEngine.GUILayout.Label(string.Format("{0} in {1} turn(s).", ((DiplomaticRelationStateTurnsTransition)turnsTransition).DestinationState.ToString().Replace("DiplomaticRelationState", string.Empty), ((DiplomaticRelationStateTurnsTransition)turnsTransition).GetRemainingTurns(diplomaticRelation)), new UnityEngine.GUILayoutOption[0]);
						GUI.color = color;
					}
				}
			}

			// A different pick posts an OrderChangeDiplomaticRelationState from this empire toward
			// the other through its client controller. The pick is then stored so the combo shows
			// it until the next resync.
			if (pickedIndex != this.comboBoxStates[i].SelectedIdx)
			{
				OrderChangeDiplomaticRelationState order = new OrderChangeDiplomaticRelationState(empire.Index, otherEmpire.Index, this.diplomaticRelationStates[pickedIndex], false);
				empire.PlayerControllers.Client.PostOrder(order);
			}

			this.comboBoxStates[i].SelectedIdx = pickedIndex;
		}
	}

	public void Release()
	{
		this.game = null;
		this.comboBoxStates = null;
		this.diplomaticRelationStates = null;
		this.diplomaticRelationStateNames = null;
	}
}
