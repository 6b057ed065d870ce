/*
 * A Unity component that runs a debug editor for encounter scenes. Start loads the runtime module
 * and its plugins, then reads the XML mappings, ship designs, realization event definitions,
 * flotilla and squadron definitions, trajectories and sequence phase durations, and creates two
 * groups. The public and private *GUI methods then let the user spawn flotillas, squadrons and
 * ships, pick them from lists, move them into a group, apply a trajectory, and set the initiator
 * and target of a realization event before sending it to the DirectorController. Selection flows
 * from flotilla to ship to sub-entity, and the most recent choice lands in selectedEntity, which
 * the realization event panel reads. Update advances every flotilla and squadron motion behaviour
 * to the director's cursor time each frame. Removal clears an entity from the realization event
 * and the director's camera targets before its GameObject is destroyed, and the GUI methods rely
 * on the arrays that Start fills.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Runtime.Plugins;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View.Mapping;
using Cyrotor.Unity.View.Mapping.Xml;
using UnityEngine;
using Cyrotor;
using Cyrotor.Math;

public class RealizationEventController : MonoBehaviour
{

	public RealizationEventController()
	{
	}

	/// <summary>
	/// The event being edited. It stays null until OnRealizationEventContextGUI runs with at least
	/// one definition, because that is the only place that creates it.
	/// </summary>
	public EncounterRealizationEvent RealizationEvent
	{
		get
		{
			return this.realizationEvent;
		}
	}

	/// <summary>
	/// Filled in Start from the realization event database and left null when that database is not
	/// found.
	/// </summary>
	public RealizationEventDefinition[] RealizationEventDefinitions
	{
		get
		{
			return this.realizationEventDefinitions;
		}
	}

	/// <summary>
	/// Replaces the trajectory builders. Each previous builder's GameObject is destroyed at once,
	/// and before that the entity it was assigned to has its Trajectory cleared, so no entity keeps
	/// pointing at a destroyed builder. selectedTrajectoryDefinitionIndex is not reset here. The
	/// pickers clamp it back into range the next time they draw.
	/// </summary>
	public void SetTrajectories(List<TrajectoryBuilder> trajectories)
	{
		if (this.availableTrajectoryBuilders != null)
		{
			for (int i = 0; i < this.availableTrajectoryBuilders.Length; i++)
			{
				if (this.availableTrajectoryBuilders[i].AssignedEntity != null)
				{
					this.availableTrajectoryBuilders[i].AssignedEntity.Trajectory = null;
				}
				UnityEngine.Object.DestroyImmediate(this.availableTrajectoryBuilders[i].gameObject);
			}
			this.availableTrajectoryBuilders = null;
		}
		// ToArray copies the list, so later changes to the caller's list do not change the
		// builders shown here.
		this.availableTrajectoryBuilders = trajectories.ToArray();
	}

	/// <summary>
	/// Draws the squadron panel. It has a definition picker with a Spawn button, a scrolling list
	/// of spawned squadrons for single selection, two group buttons for the selected squadron, and
	/// a trajectory picker that applies the chosen path to it. Every block places itself by
	/// advancing top, so removing a block shifts everything drawn below it.
	/// </summary>
	public void OnSquadronManagerGUI(float width, float height)
	{
		// left is the left margin and top is the running top of the next row. Rows are 20 high and
		// mostly spaced 25 apart.
		float left = 4f;
		float top = 4f;
		GUI.Label(new Rect(left, top, width, 20f), "Squadrons", "Title");
		// Pressing this flips isInSquadronMode, and the rest of the panel is skipped for that GUI
		// event.
		if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), "F"))
		{
			this.isInSquadronMode = !this.isInSquadronMode;
		}
		else
		{
			top += 25f;
			// With no squadron definitions nothing below the title is drawn, not even the list of
			// squadrons already spawned.
			if (this.availableSquadronDefinitions.Length != 0)
			{
				// The arrows wrap around. With 3 definitions, "<" at index 0 gives -1 and then 2,
				// and ">" at index 2 gives 3 and then 0.
				if (GUI.Button(new Rect(left, top, 20f, 20f), "<"))
				{
					this.selectedSquadronDefinitionIndex--;
					if (this.selectedSquadronDefinitionIndex < 0)
					{
						this.selectedSquadronDefinitionIndex = this.availableSquadronDefinitions.Length - 1;
					}
				}
				if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), ">"))
				{
					this.selectedSquadronDefinitionIndex++;
					if (this.selectedSquadronDefinitionIndex > this.availableSquadronDefinitions.Length - 1)
					{
						this.selectedSquadronDefinitionIndex = 0;
					}
				}
				// This clamp keeps the index inside [0, Length - 1] even when the buttons never
				// touched it, so the array access below cannot go out of range.
				if (this.selectedSquadronDefinitionIndex < 0)
				{
					this.selectedSquadronDefinitionIndex = 0;
				}
				else if (this.selectedSquadronDefinitionIndex > this.availableSquadronDefinitions.Length - 1)
				{
					this.selectedSquadronDefinitionIndex = this.availableSquadronDefinitions.Length - 1;
				}
				EditorEncounterSquadronDefinition editorEncounterSquadronDefinition = this.availableSquadronDefinitions[this.selectedSquadronDefinitionIndex];
				if (editorEncounterSquadronDefinition != null)
				{
					// The label sits between the two 20-wide arrow buttons. With width 200 and
					// left 4 it starts at x 29 and is 200 - 50 - 8 = 142 wide.
					GUI.Label(new Rect(left + 25f, top, width - 50f - left - left, 20f), editorEncounterSquadronDefinition.Name);
					if (GUI.Button(new Rect(left, top + 25f, width, 20f), "Spawn"))
					{
						// The returned squadron is not kept here, because
						// InstantiateSquadronFromDefinition already appends it to squadrons and
						// registers it with the director.
						this.InstantiateSquadronFromDefinition(editorEncounterSquadronDefinition);
					}
				}
				// Skips the picker row and the Spawn row, 25 each.
				top += 50f;
				if (this.squadrons.Count > 0)
				{
					// The visible area is 80 high, which is four 20-high rows, and the content
					// grows by 20 per squadron. With 6 squadrons the content is 120 high and
					// scrolls. The content is 16 narrower than the panel, which leaves room for
					// the vertical scrollbar.
					this.squadronsScrollPosition = GUI.BeginScrollView(new Rect(left, top, width - 2f, 80f), this.squadronsScrollPosition, new Rect(left, top, width - 16f, this.squadrons.Count * 20f));
					float rowTop = top;
					int newSelectedIndex = this.selectedSquadronIndex;
					for (int i = 0; i < this.squadrons.Count; i++)
					{
						// newSelectedIndex starts at the current selection, so rows the user did not touch
						// leave it unchanged. Checking a row selects it, and unchecking the
						// selected row clears it. If several rows change in one event, the last
						// one wins.
						bool wasSelected = this.squadrons[i] == this.selectedSquadron;
						bool isSelected = wasSelected;
						isSelected = GUI.Toggle(new Rect(left, rowTop, width - 31f, 20f), wasSelected, this.squadrons[i].Name + " " + this.squadrons[i].GetGroupShortName());
						if (!wasSelected && isSelected)
						{
							newSelectedIndex = i;
						}
						else if (wasSelected && !isSelected)
						{
							newSelectedIndex = -1;
						}
						rowTop += 20f;
					}
					// SelectSquadron only runs when the selection actually changed in this event.
					// A new index whose squadron is already selected causes no call.
					if (newSelectedIndex != this.selectedSquadronIndex)
					{
						this.selectedSquadronIndex = newSelectedIndex;
						if (this.selectedSquadronIndex >= 0)
						{
							if (this.selectedSquadron != this.squadrons[this.selectedSquadronIndex])
							{
								this.SelectSquadron(this.squadrons[this.selectedSquadronIndex]);
							}
						}
						else
						{
							this.SelectSquadron(null);
						}
					}
					GUI.EndScrollView();
				}
				// Advances past the 80-high scroll area plus a 5 gap. It advances even when the
				// list was not drawn, so the rows below stay in the same place.
				top += 85f;
				if (this.selectedSquadron != null)
				{
					// groups[0] and groups[1] are the two groups Start creates, in that order.
					// RegisterEntityInGroup first detaches the squadron from whatever entity
					// parent it has, so pressing the other button moves it between the groups.
					if (GUI.Button(new Rect(left, top, width / 2f - 2f, 20f), "Attacker"))
					{
						this.RegisterEntityInGroup(this.selectedSquadron, this.groups[0]);
					}
					if (GUI.Button(new Rect(left + width / 2f + 2f, top, width / 2f - 2f, 20f), "Defender"))
					{
						this.RegisterEntityInGroup(this.selectedSquadron, this.groups[1]);
					}
				}
				top += 25f;
				// The trajectory section needs at least one builder, either from Start or from
				// SetTrajectories.
				if (this.availableTrajectoryBuilders != null && this.availableTrajectoryBuilders.Length != 0)
				{
					GUI.Label(new Rect(left, top, width, 20f), "Trajectories", "SubTitle");
					top += 25f;
					// Same wrap-and-clamp pattern as the definition picker.
					// selectedTrajectoryDefinitionIndex is shared with the flotilla panel.
					if (GUI.Button(new Rect(left, top, 20f, 20f), "<"))
					{
						this.selectedTrajectoryDefinitionIndex--;
						if (this.selectedTrajectoryDefinitionIndex < 0)
						{
							this.selectedTrajectoryDefinitionIndex = this.availableTrajectoryBuilders.Length - 1;
						}
					}
					if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), ">"))
					{
						this.selectedTrajectoryDefinitionIndex++;
						if (this.selectedTrajectoryDefinitionIndex > this.availableTrajectoryBuilders.Length - 1)
						{
							this.selectedTrajectoryDefinitionIndex = 0;
						}
					}
					if (this.selectedTrajectoryDefinitionIndex < 0)
					{
						this.selectedTrajectoryDefinitionIndex = 0;
					}
					else if (this.selectedTrajectoryDefinitionIndex > this.availableTrajectoryBuilders.Length - 1)
					{
						this.selectedTrajectoryDefinitionIndex = this.availableTrajectoryBuilders.Length - 1;
					}
					TrajectoryBuilder trajectoryBuilder = this.availableTrajectoryBuilders[this.selectedTrajectoryDefinitionIndex];
					if (editorEncounterSquadronDefinition != null)
					{
						// GUI.color is saved and restored around the label, so only the trajectory
						// name is tinted. The tint marks the builder whose BezierPath is the
						// selected squadron's current LeaderPath.
						Color color = GUI.color;
						if (this.selectedSquadron != null && this.selectedSquadron.CurrentMotionBehaviourController != null && this.selectedSquadron.CurrentMotionBehaviourController.LeaderPath == trajectoryBuilder.BezierPath)
						{
							GUI.color = new Color(0.44125f, 1f, 0.3975f, 1f);
						}
						GUI.Label(new Rect(left + 25f, top, width - 50f - left - left, 20f), trajectoryBuilder.Name);
						GUI.color = color;
						if (this.selectedSquadron != null && GUI.Button(new Rect(left, top + 25f, width, 20f), "Apply on selected Squadron"))
						{
							// After the trajectory is assigned, a path with more than one
							// sub-curve gets its step durations from battlePhasesDuration. A
							// single-sub-curve path is left alone here, because Update sizes it to
							// the current shot each frame.
							this.selectedSquadron.Trajectory = trajectoryBuilder;
							if (!this.PathDurationDependsOnShotDuration(this.selectedSquadron.CurrentMotionBehaviourController.PathInterpolation))
							{
								this.selectedSquadron.CurrentMotionBehaviourController.SetPathStepDurations(this.battlePhasesDuration);
							}
							if (this.directorController != null)
							{
								// The director's current shot keys are refreshed with the current
								// realization event after the path changes.
								this.directorController.RefreshCurrentShotKeysParameters(new object[]
								{
									this.realizationEvent
								});
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws the flotilla panel. It follows the squadron panel row for row, but each listed
	/// flotilla also has an "X" button that deletes it, and the header button is labelled "S".
	/// </summary>
	public void OnFlotillaManagerGUI(float width, float height)
	{
		float left = 4f;
		float top = 4f;
		GUI.Label(new Rect(left, top, width, 20f), "Flotillas", "Title");
		if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), "S"))
		{
			this.isInSquadronMode = !this.isInSquadronMode;
		}
		else
		{
			top += 25f;
			// With no flotilla definitions the panel stops after the title, as in the squadron
			// panel.
			if (this.availableFlotillaDefinitions.Length != 0)
			{
				if (GUI.Button(new Rect(left, top, 20f, 20f), "<"))
				{
					this.selectedFlotillaDefinitionIndex--;
					if (this.selectedFlotillaDefinitionIndex < 0)
					{
						this.selectedFlotillaDefinitionIndex = this.availableFlotillaDefinitions.Length - 1;
					}
				}
				if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), ">"))
				{
					this.selectedFlotillaDefinitionIndex++;
					if (this.selectedFlotillaDefinitionIndex > this.availableFlotillaDefinitions.Length - 1)
					{
						this.selectedFlotillaDefinitionIndex = 0;
					}
				}
				// Clamps after the wrap so the index stays inside [0, Length - 1] before it is
				// used to read the array.
				if (this.selectedFlotillaDefinitionIndex < 0)
				{
					this.selectedFlotillaDefinitionIndex = 0;
				}
				else if (this.selectedFlotillaDefinitionIndex > this.availableFlotillaDefinitions.Length - 1)
				{
					this.selectedFlotillaDefinitionIndex = this.availableFlotillaDefinitions.Length - 1;
				}
				EditorEncounterFlotillaDefinition editorEncounterFlotillaDefinition = this.availableFlotillaDefinitions[this.selectedFlotillaDefinitionIndex];
				if (editorEncounterFlotillaDefinition != null)
				{
					GUI.Label(new Rect(left + 25f, top, width - 50f - left - left, 20f), editorEncounterFlotillaDefinition.Name);
					if (GUI.Button(new Rect(left, top + 25f, width, 20f), "Spawn"))
					{
						// The flotilla and its ships are created and registered by
						// InstantiateFlotillaFromDefinition. Only the flotilla is added to
						// flotillas.
						this.InstantiateFlotillaFromDefinition(editorEncounterFlotillaDefinition);
					}
				}
				top += 50f;
				if (this.flotillas.Count > 0)
				{
					// Same 80-high view of four rows as the squadron list. Each row is 20 high and
					// holds a toggle and an 18-square delete button.
					this.flotillasScrollPosition = GUI.BeginScrollView(new Rect(left, top, width - 2f, 80f), this.flotillasScrollPosition, new Rect(left, top, width - 16f, this.flotillas.Count * 20f));
					float rowTop = top;
					int newSelectedIndex = this.selectedFlotillaIndex;
					for (int i = 0; i < this.flotillas.Count; i++)
					{
						bool wasSelected = this.flotillas[i] == this.selectedFlotilla;
						bool isSelected = wasSelected;
						isSelected = GUI.Toggle(new Rect(left, rowTop, width - 31f, 20f), wasSelected, this.flotillas[i].Name + " " + this.flotillas[i].GetGroupShortName());
						Color color = GUI.color;
						// The delete button is drawn in red.
						GUI.color = Color.red;
						if (GUI.Button(new Rect(left + width - 26f, rowTop + 1f, 18f, 18f), "X"))
						{
							// RemoveFlotilla detaches, deselects and destroys the flotilla and its
							// ships, but it does not touch the flotillas list. The RemoveAt below
							// takes the entry out of that list.
							this.RemoveFlotilla(this.flotillas[i]);
							// If the deleted row was the pending selection, the pending selection
							// is cleared so it cannot point at a row that no longer exists.
							if (newSelectedIndex == i)
							{
								newSelectedIndex = -1;
							}
							// Removes during iteration. i-- makes the next pass look at the
							// element that slid into this slot. rowTop is not advanced, so that
							// element is drawn in the freed row.
							this.flotillas.RemoveAt(i);
							i--;
						}
						else
						{
							GUI.color = color;
							if (!wasSelected && isSelected)
							{
								newSelectedIndex = i;
							}
							else if (wasSelected && !isSelected)
							{
								newSelectedIndex = -1;
							}
							rowTop += 20f;
						}
					}
					// Same change-only selection rule as the squadron list. SelectFlotilla also
					// rebuilds the ships list that OnSelectedFlotillaGUI shows.
					if (newSelectedIndex != this.selectedFlotillaIndex)
					{
						this.selectedFlotillaIndex = newSelectedIndex;
						if (this.selectedFlotillaIndex >= 0)
						{
							if (this.selectedFlotilla != this.flotillas[this.selectedFlotillaIndex])
							{
								this.SelectFlotilla(this.flotillas[this.selectedFlotillaIndex]);
							}
						}
						else
						{
							this.SelectFlotilla(null);
						}
					}
					GUI.EndScrollView();
				}
				// 80 for the scroll area and 5 for the gap, applied whether or not the list was
				// drawn.
				top += 85f;
				if (this.selectedFlotilla != null)
				{
					if (GUI.Button(new Rect(left, top, width / 2f - 2f, 20f), "Attacker"))
					{
						// Moves the selected flotilla into groups[0] or groups[1], detaching it
						// from its current entity parent first.
						this.RegisterEntityInGroup(this.selectedFlotilla, this.groups[0]);
					}
					if (GUI.Button(new Rect(left + width / 2f + 2f, top, width / 2f - 2f, 20f), "Defender"))
					{
						this.RegisterEntityInGroup(this.selectedFlotilla, this.groups[1]);
					}
				}
				top += 25f;
				if (this.availableTrajectoryBuilders != null && this.availableTrajectoryBuilders.Length != 0)
				{
					GUI.Label(new Rect(left, top, width, 20f), "Trajectories", "SubTitle");
					top += 25f;
					// Shares selectedTrajectoryDefinitionIndex with the squadron panel, so the
					// picker keeps its position when the user switches between the two panels.
					if (GUI.Button(new Rect(left, top, 20f, 20f), "<"))
					{
						this.selectedTrajectoryDefinitionIndex--;
						if (this.selectedTrajectoryDefinitionIndex < 0)
						{
							this.selectedTrajectoryDefinitionIndex = this.availableTrajectoryBuilders.Length - 1;
						}
					}
					if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), ">"))
					{
						this.selectedTrajectoryDefinitionIndex++;
						if (this.selectedTrajectoryDefinitionIndex > this.availableTrajectoryBuilders.Length - 1)
						{
							this.selectedTrajectoryDefinitionIndex = 0;
						}
					}
					if (this.selectedTrajectoryDefinitionIndex < 0)
					{
						this.selectedTrajectoryDefinitionIndex = 0;
					}
					else if (this.selectedTrajectoryDefinitionIndex > this.availableTrajectoryBuilders.Length - 1)
					{
						this.selectedTrajectoryDefinitionIndex = this.availableTrajectoryBuilders.Length - 1;
					}
					TrajectoryBuilder trajectoryBuilder = this.availableTrajectoryBuilders[this.selectedTrajectoryDefinitionIndex];
					if (editorEncounterFlotillaDefinition != null)
					{
						// Tints the trajectory label when its path is the selected flotilla's
						// current leader path, then restores the saved color.
						Color savedColor = GUI.color;
						if (this.selectedFlotilla != null && this.selectedFlotilla.CurrentMotionBehaviourController != null && this.selectedFlotilla.CurrentMotionBehaviourController.LeaderPath == trajectoryBuilder.BezierPath)
						{
							GUI.color = new Color(0.44125f, 1f, 0.3975f, 1f);
						}
						GUI.Label(new Rect(left + 25f, top, width - 50f - left - left, 20f), trajectoryBuilder.Name);
						GUI.color = savedColor;
						if (this.selectedFlotilla != null && GUI.Button(new Rect(left, top + 25f, width, 20f), "Apply on selected flotilla"))
						{
							// Durations follow the same rule as for squadrons. Paths with several
							// sub-curves take battlePhasesDuration now, and single-sub-curve paths
							// are sized by Update.
							this.selectedFlotilla.Trajectory = trajectoryBuilder;
							if (!this.PathDurationDependsOnShotDuration(this.selectedFlotilla.CurrentMotionBehaviourController.PathInterpolation))
							{
								this.selectedFlotilla.CurrentMotionBehaviourController.SetPathStepDurations(this.battlePhasesDuration);
							}
							if (this.directorController != null)
							{
								this.directorController.RefreshCurrentShotKeysParameters(new object[]
								{
									this.realizationEvent
								});
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws the ship list of the selected flotilla. selectedFlotilla must be non-null, because the
	/// title reads its Name. A ship design picker spawns new ships straight into the flotilla, and
	/// the list lets the user select or delete ships.
	/// </summary>
	public void OnSelectedFlotillaGUI(float width, float height)
	{
		float left = 4f;
		float top = 4f;
		GUI.Label(new Rect(left, top, width, 20f), this.selectedFlotilla.Name + "'s ships", "Title");
		top += 25f;
		// With no ship designs loaded in Start, neither the picker nor the ship list is drawn.
		if (this.availableShipDesigns.Count != 0)
		{
			if (GUI.Button(new Rect(left, top, 20f, 20f), "<"))
			{
				this.selectedShipDesignIndex--;
				if (this.selectedShipDesignIndex < 0)
				{
					this.selectedShipDesignIndex = this.availableShipDesigns.Count - 1;
				}
			}
			if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), ">"))
			{
				this.selectedShipDesignIndex++;
				if (this.selectedShipDesignIndex > this.availableShipDesigns.Count - 1)
				{
					this.selectedShipDesignIndex = 0;
				}
			}
			if (this.selectedShipDesignIndex < 0)
			{
				this.selectedShipDesignIndex = 0;
			}
			else if (this.selectedShipDesignIndex > this.availableShipDesigns.Count - 1)
			{
				this.selectedShipDesignIndex = this.availableShipDesigns.Count - 1;
			}
			ShipDesign shipDesign = this.availableShipDesigns[this.selectedShipDesignIndex];
			if (shipDesign != null)
			{
				GUI.Label(new Rect(left + 25f, top, width - 50f - left - left, 20f), shipDesign.DefaultName);
				if (GUI.Button(new Rect(left, top + 25f, width, 20f), "Spawn"))
				{
					// InstantiateShipFromShipDesign already appends the ship to ships and
					// registers it as a camera target. Here it is attached to the flotilla and to
					// its formation.
					GalaxyEncounterShip_Debug galaxyEncounterShip_Debug = this.InstantiateShipFromShipDesign(shipDesign);
					this.selectedFlotilla.AddSubEntity(galaxyEncounterShip_Debug);
					this.selectedFlotilla.AddShipInFormation(galaxyEncounterShip_Debug);
					// When the flotilla is already moving, the new ship's motion data is reset and
					// registered as a follower of the flotilla's controller, so it joins the
					// current path.
					if (this.selectedFlotilla.CurrentMotionBehaviourController != null)
					{
						galaxyEncounterShip_Debug.ResetMotionBehaviourData();
						this.selectedFlotilla.CurrentMotionBehaviourController.RegisterFollower(galaxyEncounterShip_Debug.MotionBehaviourData, false);
					}
				}
			}
			top += 50f;
			if (this.ships.Count != 0)
			{
				// The ship list shows 120 pixels, which is six 20-high rows.
				this.shipsScrollPosition = GUI.BeginScrollView(new Rect(left, top, width - 2f, 120f), this.shipsScrollPosition, new Rect(left, top, width - 16f, this.ships.Count * 20f));
				float rowTop = top;
				int newSelectedIndex = this.selectedShipIndex;
				for (int i = 0; i < this.ships.Count; i++)
				{
					bool wasSelected = this.ships[i] == this.selectedShip;
					bool isSelected = wasSelected;
					isSelected = GUI.Toggle(new Rect(left, rowTop, width - 31f, 20f), wasSelected, this.ships[i].Name);
					Color color = GUI.color;
					GUI.color = Color.red;
					if (GUI.Button(new Rect(left + width - 26f, rowTop + 1f, 18f, 18f), "X"))
					{
						// RemoveShip deselects, detaches and destroys the ship but leaves it in
						// ships. The RemoveAt and i-- below remove the entry and revisit the row
						// that slid into this slot, as in the flotilla list.
						this.RemoveShip(this.ships[i]);
						if (newSelectedIndex == i)
						{
							newSelectedIndex = -1;
						}
						this.ships.RemoveAt(i);
						i--;
					}
					else
					{
						GUI.color = color;
						if (!wasSelected && isSelected)
						{
							newSelectedIndex = i;
						}
						else if (wasSelected && !isSelected)
						{
							newSelectedIndex = -1;
						}
						rowTop += 20f;
					}
				}
				// The ship selection changes only when a row toggled in this event.
				if (newSelectedIndex != this.selectedShipIndex)
				{
					this.selectedShipIndex = newSelectedIndex;
					if (this.selectedShipIndex >= 0)
					{
						if (this.selectedShip != this.ships[this.selectedShipIndex])
						{
							this.SelectShip(this.ships[this.selectedShipIndex]);
						}
					}
					else
					{
						this.SelectShip(null);
					}
				}
				GUI.EndScrollView();
			}
		}
	}

	/// <summary>
	/// Draws the sub-entity browser for the selected ship: a picker over sub-entity types and a
	/// list of the sub-entities of that type. SelectShip(null) empties
	/// selectedShipSubEntitiesByType, so the early return below also covers the case where no ship
	/// is selected, before selectedShip.Name is read.
	/// </summary>
	private void OnSelectedShipGUI(float width, float height)
	{
		float left = 4f;
		float top = 4f;
		if (this.selectedShipSubEntitiesByType.Count == 0)
		{
			return;
		}
		GUI.Label(new Rect(left, top, width, 20f), this.selectedShip.Name + "'s sub entities", "Title");
		top += 25f;
		// The type list is filled together with the dictionary in RegisterSubEntities, so the
		// index picks a type that has a key in the dictionary.
		if (GUI.Button(new Rect(left, top, 20f, 20f), "<"))
		{
			this.selectedEntityTypeIndex--;
			if (this.selectedEntityTypeIndex < 0)
			{
				this.selectedEntityTypeIndex = this.selectedShipSubEntityTypes.Count - 1;
			}
		}
		if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), ">"))
		{
			this.selectedEntityTypeIndex++;
			if (this.selectedEntityTypeIndex > this.selectedShipSubEntityTypes.Count - 1)
			{
				this.selectedEntityTypeIndex = 0;
			}
		}
		if (this.selectedEntityTypeIndex < 0)
		{
			this.selectedEntityTypeIndex = 0;
		}
		else if (this.selectedEntityTypeIndex > this.selectedShipSubEntityTypes.Count - 1)
		{
			this.selectedEntityTypeIndex = this.selectedShipSubEntityTypes.Count - 1;
		}
		EncounterEntityType encounterEntityType = this.selectedShipSubEntityTypes[this.selectedEntityTypeIndex];
		GUI.Label(new Rect(left + 25f, top, width - 50f - left - left, 20f), encounterEntityType.ToString());
		top += 25f;
		if (this.selectedShipSubEntitiesByType.ContainsKey(encounterEntityType))
		{
			// The view is 140 high, which is seven rows, and the content height is 20 per
			// sub-entity of the chosen type.
			this.entitiesScrollPosition = GUI.BeginScrollView(new Rect(left, top, width - 2f, 140f), this.entitiesScrollPosition, new Rect(left, top, width - 16f, this.selectedShipSubEntitiesByType[encounterEntityType].Count * 20f));
			float rowTop = top;
			int newSelectedIndex = this.selectedSubEntityIndex;
			for (int i = 0; i < this.selectedShipSubEntitiesByType[encounterEntityType].Count; i++)
			{
				// Rows are compared with selectedEntity, so the row that is currently the
				// realization event's candidate appears checked.
				bool wasSelected = this.selectedShipSubEntitiesByType[encounterEntityType][i] == this.selectedEntity;
				bool isSelected = wasSelected;
				isSelected = GUI.Toggle(new Rect(left, rowTop, width - 8f, 20f), wasSelected, this.selectedShipSubEntitiesByType[encounterEntityType][i].Name);
				if (!wasSelected && isSelected)
				{
					// selectedSubEntityIndex stores the packed value, not the row number. This
					// keeps it distinct across types and on the same scale as newSelectedIndex in the
					// comparison below.
					newSelectedIndex = this.GetSelectedShipSubEntityIndex(encounterEntityType, i);
				}
				else if (wasSelected && !isSelected)
				{
					newSelectedIndex = -1;
				}
				rowTop += 20f;
			}
			// A packed index of 0 or more is decoded back to an entity. Clearing the selection
			// falls back to the ship itself as the selected entity.
			if (newSelectedIndex != this.selectedSubEntityIndex)
			{
				this.selectedSubEntityIndex = newSelectedIndex;
				if (this.selectedSubEntityIndex >= 0)
				{
					GalaxyEncounterEntity_Debug selectedShipSubEntity = this.GetSelectedShipSubEntity(this.selectedShipSubEntitiesByType, this.selectedSubEntityIndex);
					if (this.selectedEntity != selectedShipSubEntity)
					{
						this.selectedEntity = selectedShipSubEntity;
					}
				}
				else
				{
					this.selectedEntity = this.selectedShip;
				}
			}
			GUI.EndScrollView();
		}
	}

	/// <summary>
	/// Draws the realization event panel. It picks a definition, keeps realizationEvent matched to
	/// the definition's name, shows the initiator and target, and offers Set buttons for
	/// selectedEntity when its type is allowed. Apply hands the event to the director.
	/// </summary>
	private void OnRealizationEventContextGUI(float width, float height)
	{
		float left = 4f;
		float top = 4f;
		// With no definitions the panel is not drawn and no event is created.
		if (this.realizationEventDefinitions.Length == 0)
		{
			return;
		}
		GUI.Label(new Rect(left, top, width, 20f), "Realization event definition", "Title");
		top += 25f;
		if (GUI.Button(new Rect(left, top, 20f, 20f), "<"))
		{
			this.selectedRealizationEventIndex--;
			if (this.selectedRealizationEventIndex < 0)
			{
				this.selectedRealizationEventIndex = this.realizationEventDefinitions.Length - 1;
			}
		}
		if (GUI.Button(new Rect(left + width - 20f, top, 20f, 20f), ">"))
		{
			this.selectedRealizationEventIndex++;
			if (this.selectedRealizationEventIndex > this.realizationEventDefinitions.Length - 1)
			{
				this.selectedRealizationEventIndex = 0;
			}
		}
		if (this.selectedRealizationEventIndex < 0)
		{
			this.selectedRealizationEventIndex = 0;
		}
		else if (this.selectedRealizationEventIndex > this.realizationEventDefinitions.Length - 1)
		{
			this.selectedRealizationEventIndex = this.realizationEventDefinitions.Length - 1;
		}
		RealizationEventDefinition realizationEventDefinition = this.realizationEventDefinitions[this.selectedRealizationEventIndex];
		GUI.Label(new Rect(left + 25f, top, width - 50f - left - left, 20f), realizationEventDefinition.Name);
		// A new event is built whenever the picked definition's name differs from the current
		// event's name, and the old one is disposed. Switching from definition A to B and back to
		// A therefore gives a fresh event each time, and the initiator and target chosen earlier
		// are lost.
		if (this.realizationEvent == null || this.realizationEvent.Name != realizationEventDefinition.Name)
		{
			if (this.realizationEvent != null)
			{
				this.realizationEvent.Dispose();
			}
			this.realizationEvent = new EncounterRealizationEvent(realizationEventDefinition.Name, 0.0, 0u);
		}
		top += 25f;
		GUI.Label(new Rect(left, top, 55f, 20f), "Initiator:");
		string str = string.Empty;
		// The entity is shown through IEncounterEntity.Name. The str variable is reused for the
		// target row below.
		if (this.realizationEvent.Initiator == null)
		{
			str = "None";
		}
		else
		{
			str = ((IEncounterEntity)this.realizationEvent.Initiator).Name;
		}
		GUI.Label(new Rect(left + 60f, top, width - 60f - 45f, 20f), str);
		// GUI.Button is the last operand, so the Set button is only drawn when an entity is
		// selected and its type is accepted as an initiator by the definition.
		if (this.selectedEntity != null && realizationEventDefinition.IsEntityTypeAvailableAsInitiator(this.selectedEntity.Type) && GUI.Button(new Rect(width - 40f + left, top, 40f, 20f), "Set"))
		{
			this.realizationEvent.Initiator = this.selectedEntity;
		}
		top += 20f;
		GUI.Label(new Rect(left, top, 55f, 20f), "Target:");
		if (this.realizationEvent.Target == null)
		{
			str = "None";
		}
		else
		{
			str = ((IEncounterEntity)this.realizationEvent.Target).Name;
		}
		GUI.Label(new Rect(left + 60f, top, width - 60f - 45f, 20f), str);
		// The same gating as the initiator row, but checked against the definition's target rule.
		if (this.selectedEntity != null && realizationEventDefinition.IsEntityTypeAvailableAsTarget(this.selectedEntity.Type) && GUI.Button(new Rect(width - 40f + left, top, 40f, 20f), "Set"))
		{
			this.realizationEvent.Target = this.selectedEntity;
		}
		top += 25f;
		// GUI.Button is the first operand, so Apply is always drawn. Without a director, pressing
		// it does nothing.
		if (GUI.Button(new Rect(left, top, width, 20f), "Apply") && this.directorController != null)
		{
			this.directorController.ApplyRealizationEvent(this.realizationEvent);
			// The refresh reads the event back through the director's RealizationEventController
			// property instead of using this component's field.
			this.directorController.RefreshCurrentShotKeysParameters(new object[]
			{
				this.directorController.RealizationEventController.RealizationEvent
			});
		}
	}

	/// <summary>
	/// True when the path has exactly one sub-curve. Update gives such a path a single step whose
	/// duration follows the current camera shot. Paths with more sub-curves use
	/// battlePhasesDuration, one entry per step.
	/// </summary>
	private bool PathDurationDependsOnShotDuration(BezierPathDetailedInterpolation path)
	{
		return path.SubCurves.Length == 1;
	}

	/// <summary>
	/// A linear search that returns the first design whose DefaultName equals the name. It returns
	/// null when none matches, and InstantiateFlotillaFromDefinition then skips that name.
	/// </summary>
	private ShipDesign GetShipDesignFromName(StaticString name)
	{
		for (int i = 0; i < this.availableShipDesigns.Count; i++)
		{
			if (this.availableShipDesigns[i].DefaultName == name)
			{
				return this.availableShipDesigns[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Packs a type and a row into one int as type * 100000 + row. For a type whose value is 3 and
	/// row 7 this gives 300007. Decoding relies on the row staying below 100000 and the type value
	/// being non-negative.
	/// </summary>
	private int GetSelectedShipSubEntityIndex(EncounterEntityType subEntityType, int subEntityIndexForType)
	{
		return (int)subEntityType * 100000 + subEntityIndexForType;
	}

	private GalaxyEncounterEntity_Debug GetSelectedShipSubEntity(Dictionary<EncounterEntityType, List<GalaxyEncounterEntity_Debug>> subEntities, int subEntityIndex)
	{
		// Reverses the packing. 300007 / 100000 = 3 is the type, and 300007 - 300000 = 7 is the
		// row.
		int typeValue = subEntityIndex / 100000;
		int index = subEntityIndex - typeValue * 100000;
		EncounterEntityType key = (EncounterEntityType)typeValue;
		List<GalaxyEncounterEntity_Debug> subEntitiesOfType = null;
		// Returns null when the type has no list or the row is outside it, so a stale packed index
		// never reads past the list.
		if (subEntities.TryGetValue(key, out subEntitiesOfType) && 0 <= index && index < subEntitiesOfType.Count)
		{
			return subEntitiesOfType[index];
		}
		return null;
	}

	/// <summary>
	/// Loads everything the panels need, in order. First the database file, then the named runtime
	/// module, whose DatabasePlugins are each loaded. Then the mapping database and traversal that
	/// ship instantiation uses, ship designs, definitions, trajectory builders and phase durations.
	/// Last, the two groups are created.
	/// </summary>
	private void Start()
	{
		if (!Databases.LoadDatabase<RuntimeModule>(this.databaseConfigurationFile, null, null))
		{
			Diagnostics.LogError("Couldn't load the database");
		}
		IDatabase<RuntimeModule> database = Databases.GetDatabase<RuntimeModule>(false);
		RuntimeModule runtimeModule = null;
		if (!database.TryGetValue(this.databaseConfigurationName, out runtimeModule))
		{
			Diagnostics.LogError("Failed to retrieve runtime module '" + this.databaseConfigurationName + "' from the database.");
		}
		// Every plugin that is a DatabasePlugin is loaded with the module it belongs to. Other
		// plugin kinds are skipped by the as-cast.
		for (int i = 0; i < runtimeModule.Plugins.Length; i++)
		{
			DatabasePlugin databasePlugin = runtimeModule.Plugins[i] as DatabasePlugin;
			if (databasePlugin != null)
			{
				databasePlugin.LoadPlugin(runtimeModule);
			}
		}
		this.traversal = new SimulationObjectTraversal();
		this.xmlMappingDatabase = Databases.GetDatabase<XmlMapping>(false);
		if (this.xmlMappingDatabase == null)
		{
			Diagnostics.LogError("Invalid null mapping database.");
		}
		IDatabase<ShipDesignDefinition> shipDesignDatabase = Databases.GetDatabase<ShipDesignDefinition>(false);
		if (shipDesignDatabase != null)
		{
			// The list is cleared first, so building the designs again does not duplicate them.
			this.availableShipDesigns.Clear();
			ShipDesignDefinition[] values = shipDesignDatabase.GetValues();
			for (int j = 0; j < values.Length; j++)
			{
				// Each ShipDesign is built from its definition with GameEntityGUID.Zero and zero
				// counters and is kept for the ship pickers and name lookups.
				ShipDesign shipDesign = new ShipDesign(GameEntityGUID.Zero, 0u, 0u);
				shipDesign.BuildShipDesignFromDefinition(values[j]);
				this.availableShipDesigns.Add(shipDesign);
			}
		}
		IDatabase<RealizationEventDefinition> realizationEventDatabase = Databases.GetDatabase<RealizationEventDefinition>(false);
		if (realizationEventDatabase != null)
		{
			this.realizationEventDefinitions = realizationEventDatabase.GetValues();
		}
		// The director must sit on the same GameObject. When it is absent, every director call in
		// this class is skipped by its null check.
		this.directorController = base.GetComponent<DirectorController>();
		IDatabase<EditorEncounterFlotillaDefinition> flotillaDefinitionDatabase = Databases.GetDatabase<EditorEncounterFlotillaDefinition>(false);
		if (flotillaDefinitionDatabase != null)
		{
			this.availableFlotillaDefinitions = flotillaDefinitionDatabase.GetValues();
		}
		IDatabase<EditorEncounterSquadronDefinition> squadronDefinitionDatabase = Databases.GetDatabase<EditorEncounterSquadronDefinition>(false);
		if (squadronDefinitionDatabase != null)
		{
			this.availableSquadronDefinitions = squadronDefinitionDatabase.GetValues();
		}
		IDatabase<EncounterFlotillaTrajectoryDefinition> trajectoryDatabase = Databases.GetDatabase<EncounterFlotillaTrajectoryDefinition>(false);
		if (trajectoryDatabase != null)
		{
			EncounterFlotillaTrajectoryDefinition[] trajectoryDefinitions = trajectoryDatabase.GetValues();
			// One builder per trajectory definition, each on its own child GameObject made by
			// CreateTrajectoryBuilder.
			this.availableTrajectoryBuilders = new TrajectoryBuilder[trajectoryDefinitions.Length];
			for (int k = 0; k < trajectoryDefinitions.Length; k++)
			{
				this.availableTrajectoryBuilders[k] = this.CreateTrajectoryBuilder(trajectoryDefinitions[k]);
			}
		}
		IDatabase<EncounterSequenceDefinition> sequenceDatabase = Databases.GetDatabase<EncounterSequenceDefinition>(false);
		if (sequenceDatabase != null)
		{
			EncounterSequenceDefinition[] sequenceDefinitions = sequenceDatabase.GetValues();
			// Only the first sequence definition is used. When there is none, or no database, the
			// five default durations in battlePhasesDuration stay.
			if (sequenceDefinitions.Length > 0)
			{
				EncounterSequenceDefinition encounterSequenceDefinition = sequenceDefinitions[0];
				this.battlePhasesDuration = new double[encounterSequenceDefinition.Phases.Length];
				for (int l = 0; l < encounterSequenceDefinition.Phases.Length; l++)
				{
					double duration = encounterSequenceDefinition.Phases[l].Duration;
					// Negative durations become 20 seconds. Phases [-1, 15] become [20, 15], and
					// the array length follows the phase count, replacing the default of five.
					if (duration < 0.0)
					{
						duration = 20.0;
					}
					this.battlePhasesDuration[l] = duration;
				}
			}
		}
		// The attacker group is added first and the defender group second, so the panels' left
		// button uses groups[0] and the right button uses groups[1].
		this.groups.Add(this.InstantiateGroup("GroupRoleAttacker", "A"));
		this.groups.Add(this.InstantiateGroup("GroupRoleDefender", "D"));
		if (this.directorController != null)
		{
			for (int m = 0; m < this.groups.Count; m++)
			{
				// The groups are registered as static camera targets, unlike spawned entities,
				// which use RegisterCameraTarget.
				this.directorController.RegisterStaticCameraTarget(this.groups[m]);
			}
		}
	}

	/// <summary>
	/// Each frame H flips showGUI. With a director, every flotilla and squadron that has a motion
	/// controller is then moved to the director's cursor time, after its path is resized to the
	/// current shot when it has a single sub-curve.
	/// </summary>
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.H))
		{
			this.showGUI = !this.showGUI;
		}
		if (this.directorController == null)
		{
			return;
		}
		// The duration stays 0 when there is no current camera shot, so single-sub-curve paths
		// then get a zero-length step.
		double shotDuration = 0.0;
		if (this.directorController.CurrentCameraShotController != null)
		{
			shotDuration = this.directorController.CurrentCameraShotController.Shot.Duration;
		}
		double[] pathStepDurations = new double[]
		{
			shotDuration
		};
		for (int i = 0; i < this.flotillas.Count; i++)
		{
			if (this.flotillas[i].CurrentMotionBehaviourController != null)
			{
				if (this.PathDurationDependsOnShotDuration(this.flotillas[i].CurrentMotionBehaviourController.PathInterpolation))
				{
					// Step durations are only set when they are missing or their first entry
					// differs from the shot. With a 12.5 s shot and [10], the controller is set to
					// [12.5] once, and later frames skip the call.
					if (this.flotillas[i].CurrentMotionBehaviourController.PathStepsDuration == null || this.flotillas[i].CurrentMotionBehaviourController.PathStepsDuration[0] != shotDuration)
					{
						this.flotillas[i].CurrentMotionBehaviourController.SetPathStepDurations(pathStepDurations);
					}
				}
				this.flotillas[i].UpdateMotionBehaviour(this.directorController.CursorCurrentTime);
			}
		}
		for (int j = 0; j < this.squadrons.Count; j++)
		{
			if (this.squadrons[j].CurrentMotionBehaviourController != null)
			{
				if (this.PathDurationDependsOnShotDuration(this.squadrons[j].CurrentMotionBehaviourController.PathInterpolation))
				{
					if (this.squadrons[j].CurrentMotionBehaviourController.PathStepsDuration == null || this.squadrons[j].CurrentMotionBehaviourController.PathStepsDuration[0] != shotDuration)
					{
						this.squadrons[j].CurrentMotionBehaviourController.SetPathStepDurations(pathStepDurations);
					}
				}
				this.squadrons[j].UpdateMotionBehaviour(this.directorController.CursorCurrentTime);
			}
		}
	}

	/// <summary>
	/// Sets both selectedSquadron and selectedEntity, so the realization event panel targets the
	/// squadron. On a non-null pick, the trajectory picker jumps to the first builder whose
	/// definition's path is the squadron's leader path, and it stays where it was when none
	/// matches.
	/// </summary>
	private void SelectSquadron(GalaxyEncounterSquadron_Debug squadron)
	{
		this.selectedSquadron = squadron;
		this.selectedEntity = squadron;
		if (this.selectedSquadron != null)
		{
			if (this.availableTrajectoryBuilders != null)
			{
				for (int i = 0; i < this.availableTrajectoryBuilders.Length; i++)
				{
					EncounterFlotillaTrajectoryDefinition trajectoryDefinition = this.availableTrajectoryBuilders[i].TrajectoryDefinition;
					if (this.selectedSquadron.CurrentMotionBehaviourController != null && this.selectedSquadron.CurrentMotionBehaviourController.LeaderPath == trajectoryDefinition.BezierPath)
					{
						this.selectedTrajectoryDefinitionIndex = i;
						break;
					}
				}
			}
		}
		else
		{
			// Deselecting also resets the list index, so no row appears checked.
			this.selectedSquadronIndex = -1;
		}
	}

	/// <summary>
	/// Selects a flotilla and resets everything below it. The ship selection is cleared, and ships
	/// is rebuilt from the flotilla's sub-entities. selectedFlotilla is assigned before
	/// SelectShip(null), so that call falls back to the new flotilla as selectedEntity.
	/// </summary>
	private void SelectFlotilla(GalaxyEncounterFlotilla_Debug flotilla)
	{
		this.selectedFlotilla = flotilla;
		this.selectedEntity = flotilla;
		this.SelectShip(null);
		this.ships.Clear();
		if (this.selectedFlotilla != null)
		{
			foreach (GalaxyEncounterEntity_Debug e in this.selectedFlotilla.SubEntities)
			{
				// The as-cast turns a sub-entity that is not a GalaxyEncounterShip_Debug into a
				// null entry in ships.
				this.ships.Add(e as GalaxyEncounterShip_Debug);
			}
			// Moves the shared trajectory picker to the flotilla's current path. The first match
			// wins.
			if (this.availableTrajectoryBuilders != null)
			{
				for (int i = 0; i < this.availableTrajectoryBuilders.Length; i++)
				{
					EncounterFlotillaTrajectoryDefinition trajectoryDefinition = this.availableTrajectoryBuilders[i].TrajectoryDefinition;
					if (this.selectedFlotilla.CurrentMotionBehaviourController != null && this.selectedFlotilla.CurrentMotionBehaviourController.LeaderPath == trajectoryDefinition.BezierPath)
					{
						this.selectedTrajectoryDefinitionIndex = i;
						break;
					}
				}
			}
		}
		else
		{
			this.selectedFlotillaIndex = -1;
		}
	}

	/// <summary>
	/// Makes a ship the selected entity and rebuilds the sub-entity type list and dictionary from
	/// its whole sub-tree. Passing null clears both and falls back to the selected flotilla. The
	/// packed sub-entity index is reset either way.
	/// </summary>
	private void SelectShip(GalaxyEncounterEntity_Debug ship)
	{
		this.selectedShip = ship;
		this.selectedEntity = ship;
		this.selectedShipSubEntityTypes.Clear();
		this.selectedShipSubEntitiesByType.Clear();
		if (this.selectedShip != null)
		{
			this.RegisterSubEntities(this.selectedShip);
		}
		else
		{
			this.selectedEntity = this.selectedFlotilla;
			this.selectedShipIndex = -1;
		}
		this.selectedSubEntityIndex = -1;
	}

	/// <summary>
	/// Walks the sub-tree depth first and groups every descendant by Type, adding each new type to
	/// the list in the order it is first seen. For a ship with sections S1 (modules M1, M2) and S2,
	/// this gives ShipSection [S1, S2], Module [M1, M2] and types [ShipSection, Module].
	/// </summary>
	private void RegisterSubEntities(GalaxyEncounterEntity_Debug entity)
	{
		foreach (GalaxyEncounterEntity_Debug galaxyEncounterEntity_Debug in entity.SubEntities)
		{
			List<GalaxyEncounterEntity_Debug> subEntitiesOfType = null;
			if (!this.selectedShipSubEntitiesByType.TryGetValue(galaxyEncounterEntity_Debug.Type, out subEntitiesOfType))
			{
				subEntitiesOfType = new List<GalaxyEncounterEntity_Debug>();
				this.selectedShipSubEntitiesByType.Add(galaxyEncounterEntity_Debug.Type, subEntitiesOfType);
				if (!this.selectedShipSubEntityTypes.Contains(galaxyEncounterEntity_Debug.Type))
				{
					this.selectedShipSubEntityTypes.Add(galaxyEncounterEntity_Debug.Type);
				}
			}
			subEntitiesOfType.Add(galaxyEncounterEntity_Debug);
			this.RegisterSubEntities(galaxyEncounterEntity_Debug);
		}
	}

	/// <summary>
	/// Drops references to a removed entity. It clears the entity as initiator or target of the
	/// current event and unregisters it as a camera target. It does not destroy anything.
	/// </summary>
	private void OnEntityRemoved(GalaxyEncounterEntity_Debug entity)
	{
		if (this.realizationEvent != null)
		{
			if (this.realizationEvent.Initiator == entity)
			{
				this.realizationEvent.Initiator = null;
			}
			if (this.realizationEvent.Target == entity)
			{
				this.realizationEvent.Target = null;
			}
		}
		if (this.directorController != null)
		{
			this.directorController.UnregisterCameraTarget(entity);
		}
	}

	/// <summary>
	/// Runs OnEntityRemoved on the entity and then on each descendant, parent before children.
	/// Destroying the objects is left to the caller.
	/// </summary>
	private void RemoveEntityRecursive(GalaxyEncounterEntity_Debug entity)
	{
		this.OnEntityRemoved(entity);
		foreach (GalaxyEncounterEntity_Debug galaxyEncounterEntity_Debug in entity.SubEntities)
		{
			this.RemoveEntityRecursive(galaxyEncounterEntity_Debug);
		}
	}

	/// <summary>
	/// Detaches the entity from an entity parent when it has one, then adds it to the group. A null
	/// group only detaches it, which RemoveFlotilla uses. The director's shot keys are refreshed
	/// afterwards.
	/// </summary>
	private void RegisterEntityInGroup(GalaxyEncounterEntity_Debug entity, GalaxyEncounterGroup_Debug group)
	{
		if (entity.Parent is GalaxyEncounterEntity_Debug)
		{
			(entity.Parent as GalaxyEncounterEntity_Debug).RemoveSubEntity(entity);
		}
		if (group != null)
		{
			group.AddSubEntity(entity);
		}
		if (this.directorController != null)
		{
			this.directorController.RefreshCurrentShotKeysParameters(new object[]
			{
				this.realizationEvent
			});
		}
	}

	/// <summary>
	/// Creates a group entity on a new GameObject named after the group, with the short name used
	/// in list labels.
	/// </summary>
	private GalaxyEncounterGroup_Debug InstantiateGroup(StaticString groupName, string shortName)
	{
		GameObject gameObject = new GameObject();
		GalaxyEncounterGroup_Debug galaxyEncounterGroup_Debug = gameObject.AddComponent<GalaxyEncounterGroup_Debug>();
		galaxyEncounterGroup_Debug.Type = EncounterEntityType.Group;
		galaxyEncounterGroup_Debug.Name = groupName;
		galaxyEncounterGroup_Debug.ShortName = shortName;
		galaxyEncounterGroup_Debug.Ignite();
		galaxyEncounterGroup_Debug.VisualTransform = gameObject.transform;
		gameObject.name = groupName;
		return galaxyEncounterGroup_Debug;
	}

	/// <summary>
	/// Builds a flotilla from a definition. Each ship design name that resolves to a loaded design
	/// becomes a ship sub-entity, and unknown names are skipped. The formation is refreshed once
	/// after all ships are added.
	/// </summary>
	private GalaxyEncounterFlotilla_Debug InstantiateFlotillaFromDefinition(EditorEncounterFlotillaDefinition flotillaDefinition)
	{
		GameObject gameObject = new GameObject();
		GalaxyEncounterFlotilla_Debug galaxyEncounterFlotilla_Debug = gameObject.AddComponent<GalaxyEncounterFlotilla_Debug>();
		galaxyEncounterFlotilla_Debug.Type = EncounterEntityType.Flotilla;
		galaxyEncounterFlotilla_Debug.Name = flotillaDefinition.Name;
		galaxyEncounterFlotilla_Debug.FlotillaDefinition = flotillaDefinition;
		galaxyEncounterFlotilla_Debug.Ignite();
		galaxyEncounterFlotilla_Debug.VisualTransform = gameObject.transform;
		gameObject.name = flotillaDefinition.Name;
		for (int i = 0; i < flotillaDefinition.ShipDesignNames.Length; i++)
		{
			ShipDesign shipDesignFromName = this.GetShipDesignFromName(flotillaDefinition.ShipDesignNames[i]);
			if (shipDesignFromName != null)
			{
				GalaxyEncounterShip_Debug galaxyEncounterShip_Debug = this.InstantiateShipFromShipDesign(shipDesignFromName);
				// InstantiateShipFromShipDesign appends every new ship to ships. It is taken out
				// again here, because that list only shows the selected flotilla's ships and
				// SelectFlotilla rebuilds it.
				this.ships.Remove(galaxyEncounterShip_Debug);
				galaxyEncounterFlotilla_Debug.AddSubEntity(galaxyEncounterShip_Debug);
			}
		}
		galaxyEncounterFlotilla_Debug.RefreshFormation();
		this.flotillas.Add(galaxyEncounterFlotilla_Debug);
		if (this.directorController != null)
		{
			this.directorController.RegisterCameraTarget(galaxyEncounterFlotilla_Debug);
		}
		return galaxyEncounterFlotilla_Debug;
	}

	/// <summary>
	/// Builds a squadron from a definition. Its Type is EncounterEntityType.Module. Units are added
	/// only when the prefab at UnitPrefabPath loads from Resources, and then UnitsCount of them are
	/// added, so a missing prefab gives an empty squadron.
	/// </summary>
	private GalaxyEncounterSquadron_Debug InstantiateSquadronFromDefinition(EditorEncounterSquadronDefinition squadronDefinition)
	{
		GameObject gameObject = new GameObject();
		GalaxyEncounterSquadron_Debug galaxyEncounterSquadron_Debug = gameObject.AddComponent<GalaxyEncounterSquadron_Debug>();
		galaxyEncounterSquadron_Debug.Type = EncounterEntityType.Module;
		galaxyEncounterSquadron_Debug.Name = squadronDefinition.Name;
		galaxyEncounterSquadron_Debug.SquadronDefinition = squadronDefinition;
		galaxyEncounterSquadron_Debug.Ignite();
		galaxyEncounterSquadron_Debug.VisualTransform = gameObject.transform;
		gameObject.name = squadronDefinition.Name;
		GameObject unitPrefab = Resources.Load<GameObject>(squadronDefinition.UnitPrefabPath);
		if (unitPrefab != null)
		{
			for (int i = 0; i < squadronDefinition.UnitsCount; i++)
			{
				GameObject unitObject = new GameObject();
				GalaxyEncounterSquadronUnit_Debug galaxyEncounterSquadronUnit_Debug = unitObject.AddComponent<GalaxyEncounterSquadronUnit_Debug>();
				// Each unit is an empty GameObject carrying the unit component, with an instance
				// of the prefab parented under it as the visual.
				GameObject unitVisual = UnityEngine.Object.Instantiate<GameObject>(unitPrefab);
				unitVisual.transform.parent = galaxyEncounterSquadronUnit_Debug.transform;
				IGalaxyModule[] galaxyModules = unitVisual.GetComponentsInChildren<IGalaxyModule>();
				if (galaxyModules != null)
				{
					for (int j = 0; j < galaxyModules.Length; j++)
					{
						// Each module in the visual is loaded and set to its initial status, the
						// same way as for ships.
						galaxyModules[j].ForceLoadIFN();
						galaxyModules[j].SetInitialStatus(true, GalaxyModuleStatusModifier.None);
					}
				}
				galaxyEncounterSquadron_Debug.AddSquadronUnit(galaxyEncounterSquadronUnit_Debug);
			}
		}
		galaxyEncounterSquadron_Debug.RefreshFormation();
		this.squadrons.Add(galaxyEncounterSquadron_Debug);
		if (this.directorController != null)
		{
			this.directorController.RegisterCameraTarget(galaxyEncounterSquadron_Debug);
		}
		return galaxyEncounterSquadron_Debug;
	}

	/// <summary>
	/// Builds a ship from a design through the "EncounterShip" mapping and returns null when the
	/// mapping yields no GameObject. Sections and weapon modules become sub-entities and camera
	/// targets. A section takes its visual by name or gets a new child object, and a weapon module
	/// takes its turret by name or gets a new child object.
	/// </summary>
	private GalaxyEncounterShip_Debug InstantiateShipFromShipDesign(ShipDesign shipDesign)
	{
		InterpreterContext context = null;
		// context starts null and is passed by ref to AddMappingInfo before it is handed to the
		// mapping traversal.
		shipDesign.Ship.AddMappingInfo(ref context, null);
		GameObject gameObject = this.Instantiate("EncounterShip", shipDesign.Ship.SimulationObject, context);
		if (gameObject != null)
		{
			GalaxyEncounterShip_Debug galaxyEncounterShip_Debug = gameObject.AddComponent<GalaxyEncounterShip_Debug>();
			galaxyEncounterShip_Debug.Type = EncounterEntityType.Ship;
			galaxyEncounterShip_Debug.VisualTransform = gameObject.transform;
			galaxyEncounterShip_Debug.Name = shipDesign.DefaultName;
			galaxyEncounterShip_Debug.SimulationObject = shipDesign.Ship.SimulationObject;
			galaxyEncounterShip_Debug.Ignite();
			// The root is placed at the origin with no rotation, whatever the mapping produced.
			gameObject.transform.position = Vector3.zero;
			gameObject.transform.rotation = Quaternion.identity;
			IGalaxyModule[] galaxyModules = gameObject.GetComponentsInChildren<IGalaxyModule>();
			if (galaxyModules != null)
			{
				for (int i = 0; i < galaxyModules.Length; i++)
				{
					galaxyModules[i].ForceLoadIFN();
					galaxyModules[i].SetInitialStatus(true, GalaxyModuleStatusModifier.None);
				}
			}
			this.ships.Add(galaxyEncounterShip_Debug);
			if (this.directorController != null)
			{
				this.directorController.RegisterCameraTarget(galaxyEncounterShip_Debug);
			}
			// The ShipFaction descriptor must start with "ShipFaction", and the rest becomes the
			// affinity passed to turret mappings. "ShipFactionAlpha" gives "Alpha".
			StaticString staticString = (string)shipDesign.Ship.GetDescriptorNameFromType("ShipFaction");
			string factionPrefix = "ShipFaction";
			View.Assert(((string)staticString).StartsWith(factionPrefix));
			string shortAffinity = ((string)staticString).Substring(factionPrefix.Length);
			// These three lookups cover the whole instantiated hierarchy and are made once, before
			// the section loop searches them by name.
			GalaxyModuleShipSection[] sectionVisuals = gameObject.GetComponentsInChildren<GalaxyModuleShipSection>();
			GalaxyModuleTurret[] turrets = gameObject.GetComponentsInChildren<GalaxyModuleTurret>();
			GalaxyModuleHull[] hulls = gameObject.GetComponentsInChildren<GalaxyModuleHull>();
			if (hulls != null)
			{
				for (int j = 0; j < hulls.Length; j++)
				{
					hulls[j].DeployIn(0f);
				}
			}
			for (int k = 0; k < shipDesign.Ship.Sections.Length; k++)
			{
				ShipSection shipSection = shipDesign.Ship.Sections[k];
				GameObject sectionObject = null;
				if (shipSection.Definition.VisualSectionNames != null && shipSection.Definition.VisualSectionNames.Length > 0)
				{
					// Only the first visual section name is tried. Without a match the section
					// gets an empty child GameObject named after its definition.
					GalaxyModuleShipSection sectionVisualByName = this.GetSectionVisualByName(sectionVisuals, shipSection.Definition.VisualSectionNames[0]);
					if (sectionVisualByName != null)
					{
						sectionObject = sectionVisualByName.gameObject;
					}
				}
				if (sectionObject == null)
				{
					sectionObject = new GameObject();
					sectionObject.transform.parent = gameObject.transform;
					sectionObject.name = shipSection.Definition.Name;
				}
				GalaxyEncounterShipSubEntity_Debug sectionSubEntity = sectionObject.AddComponent<GalaxyEncounterShipSubEntity_Debug>();
				sectionSubEntity.GalaxyEncounterShip = galaxyEncounterShip_Debug;
				sectionSubEntity.Type = EncounterEntityType.ShipSection;
				sectionSubEntity.VisualTransform = sectionObject.transform;
				sectionSubEntity.Name = shipSection.Definition.Name;
				sectionSubEntity.SimulationObject = shipSection.SimulationObject;
				sectionSubEntity.LocalRotation = Quaternion.identity;
				galaxyEncounterShip_Debug.AddSubEntity(sectionSubEntity);
				if (this.directorController != null)
				{
					this.directorController.RegisterCameraTarget(sectionSubEntity);
				}
				for (int l = 0; l < shipSection.Modules.Count; l++)
				{
					Module module = shipSection.Modules[l];
					// Only weapon modules become sub-entities. Other modules in the section are
					// skipped.
					if (module.Definition is WeaponModuleDefinition)
					{
						GameObject moduleObject = null;
						if (module.Slot.Definition.VisualSlotNames != null && module.Slot.Definition.VisualSlotNames.Length > 0)
						{
							// Every visual slot name that matches a turret gets its own weapon
							// instance from the "WeaponModule" mapping. The first matching
							// turret's object becomes the module sub-entity's visual.
							for (int m = 0; m < module.Slot.Definition.VisualSlotNames.Length; m++)
							{
								GalaxyModuleTurret turretByName = this.GetTurretByName(turrets, module.Slot.Definition.VisualSlotNames[m]);
								if (turretByName != null)
								{
									if (moduleObject == null)
									{
										moduleObject = turretByName.gameObject;
									}
									InterpreterContext interpreterContext = new InterpreterContext();
									WeaponModuleDefinition weaponModuleDefinition = module.Definition as WeaponModuleDefinition;
									interpreterContext.Register("WeaponType", weaponModuleDefinition.MappingType);
									interpreterContext.Register("Tier", weaponModuleDefinition.Tier);
									interpreterContext.Register("TurretType", turretByName.TurretType);
									interpreterContext.Register("ShortAffinityMapping", shortAffinity);
									turretByName.InstanciedTurret = this.Instantiate("WeaponModule", module.SimulationObject, interpreterContext);
									turretByName.DeployIn(0f);
								}
							}
						}
						if (moduleObject == null)
						{
							moduleObject = new GameObject();
							moduleObject.transform.parent = sectionObject.transform;
							moduleObject.name = module.Slot.Definition.Name;
						}
						GalaxyEncounterShipSubEntity_Debug moduleSubEntity = moduleObject.AddComponent<GalaxyEncounterShipSubEntity_Debug>();
						moduleSubEntity.GalaxyEncounterShip = galaxyEncounterShip_Debug;
						moduleSubEntity.Type = EncounterEntityType.Module;
						moduleSubEntity.VisualTransform = moduleObject.transform;
						moduleSubEntity.Name = string.Format("{0}.{1}", shipSection.Definition.Name, module.Slot.Definition.Name);
						moduleSubEntity.SimulationObject = module.SimulationObject;
						// The module faces along its slot's first line of sight, or forward when
						// there is none.
						Vector3 aimDirection = Vector3.forward;
						if (module.Slot.Definition.LinesOfSight.Count > 0)
						{
							aimDirection = module.Slot.Definition.LinesOfSight[0].Direction;
						}
						moduleSubEntity.LocalRotation = Quaternion.LookRotation(aimDirection, Vector3.up);
						sectionSubEntity.AddSubEntity(moduleSubEntity);
						if (this.directorController != null)
						{
							this.directorController.RegisterCameraTarget(moduleSubEntity);
						}
					}
				}
			}
			return galaxyEncounterShip_Debug;
		}
		return null;
	}

	/// <summary>
	/// Removes a flotilla in this order: it leaves its group, is deselected, then each ship is
	/// deselected if needed, cleared from the event and camera targets, and destroyed. The flotilla
	/// itself goes last. The caller removes it from flotillas.
	/// </summary>
	private void RemoveFlotilla(GalaxyEncounterFlotilla_Debug flotilla)
	{
		if (flotilla == null)
		{
			return;
		}
		this.RegisterEntityInGroup(flotilla, null);
		if (this.selectedFlotilla == flotilla)
		{
			this.SelectFlotilla(null);
		}
		foreach (GalaxyEncounterEntity_Debug galaxyEncounterEntity_Debug in flotilla.SubEntities)
		{
			if (this.selectedShip == galaxyEncounterEntity_Debug)
			{
				this.SelectShip(null);
			}
			this.RemoveEntityRecursive(galaxyEncounterEntity_Debug);
			UnityEngine.Object.DestroyImmediate(galaxyEncounterEntity_Debug.gameObject);
		}
		this.OnEntityRemoved(flotilla);
		UnityEngine.Object.DestroyImmediate(flotilla.gameObject);
	}

	/// <summary>
	/// Deselects the ship, detaches it from its entity parent, clears it and its sub-entities from
	/// the event and camera targets, then destroys its GameObject. The caller removes it from
	/// ships.
	/// </summary>
	private void RemoveShip(GalaxyEncounterShip_Debug ship)
	{
		if (ship == null)
		{
			return;
		}
		if (this.selectedShip == ship)
		{
			this.SelectShip(null);
		}
		if (ship.Parent is GalaxyEncounterEntity_Debug)
		{
			(ship.Parent as GalaxyEncounterEntity_Debug).RemoveSubEntity(ship);
		}
		this.RemoveEntityRecursive(ship);
		UnityEngine.Object.DestroyImmediate(ship.gameObject);
	}

	/// <summary>
	/// Runs the named XML mapping over a simulation object and returns the GameObject it produced,
	/// or null when the mapping is unknown or produced none. The single traversal instance is
	/// reused, so its SimulationObject is overwritten on every call.
	/// </summary>
	private GameObject Instantiate(string mappingName, SimulationObject simulationObject = null, InterpreterContext context = null)
	{
		XmlMapping xmlMapping = null;
		if (this.xmlMappingDatabase.TryGetValue(mappingName, out xmlMapping))
		{
			this.traversal.SimulationObject = simulationObject;
			this.traversal.Traverse(xmlMapping.Nodes, context, null, false);
			if (this.traversal.GameObject != null)
			{
				return this.traversal.GameObject as GameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first section visual whose SectionName matches, or null when the array is null
	/// or nothing matches.
	/// </summary>
	private GalaxyModuleShipSection GetSectionVisualByName(GalaxyModuleShipSection[] visualSections, string sectionVisualName)
	{
		if (visualSections == null)
		{
			return null;
		}
		for (int i = 0; i < visualSections.Length; i++)
		{
			if (visualSections[i].SectionName == sectionVisualName)
			{
				return visualSections[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first turret whose Name matches, or null when the array is null or nothing
	/// matches.
	/// </summary>
	private GalaxyModuleTurret GetTurretByName(GalaxyModuleTurret[] turrets, string turretName)
	{
		if (turrets == null)
		{
			return null;
		}
		for (int i = 0; i < turrets.Length; i++)
		{
			if (turrets[i].Name == turretName)
			{
				return turrets[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Creates a builder on a new GameObject named after the definition and parented under this
	/// component's transform, then hands it the definition.
	/// </summary>
	private TrajectoryBuilder CreateTrajectoryBuilder(EncounterFlotillaTrajectoryDefinition trajectoryDefinition)
	{
		GameObject gameObject = new GameObject(trajectoryDefinition.Name);
		if (gameObject == null)
		{
			return null;
		}
		gameObject.transform.parent = base.transform;
		TrajectoryBuilder trajectoryBuilder = gameObject.AddComponent<TrajectoryBuilder>();
		if (trajectoryBuilder != null)
		{
			trajectoryBuilder.SetDefinition(trajectoryDefinition);
		}
		return trajectoryBuilder;
	}

	public GUISkin Skin;

	/// <summary>
	/// The database file loaded at the start of Start.
	/// </summary>
	[SerializeField]
	private TextAsset databaseConfigurationFile;

	/// <summary>
	/// Key of the runtime module read from the database, whose plugins Start loads.
	/// </summary>
	[SerializeField]
	private string databaseConfigurationName;

	/// <summary>
	/// Holds the two groups Start creates, at index 0 and index 1.
	/// </summary>
	private List<GalaxyEncounterGroup_Debug> groups = new List<GalaxyEncounterGroup_Debug>();

	private bool isInSquadronMode;

	/// <summary>
	/// Null until Start finds the trajectory database or SetTrajectories supplies builders.
	/// </summary>
	private TrajectoryBuilder[] availableTrajectoryBuilders;

	/// <summary>
	/// Shared by the squadron and flotilla pickers, and moved by SelectSquadron and SelectFlotilla
	/// to the current path.
	/// </summary>
	private int selectedTrajectoryDefinitionIndex;

	private EditorEncounterFlotillaDefinition[] availableFlotillaDefinitions;

	private int selectedFlotillaDefinitionIndex;

	private EditorEncounterSquadronDefinition[] availableSquadronDefinitions;

	private int selectedSquadronDefinitionIndex;

	private List<GalaxyEncounterFlotilla_Debug> flotillas = new List<GalaxyEncounterFlotilla_Debug>();

	/// <summary>
	/// -1 means no flotilla is selected.
	/// </summary>
	private int selectedFlotillaIndex = -1;

	private GalaxyEncounterFlotilla_Debug selectedFlotilla;

	private Vector2 flotillasScrollPosition;

	private List<GalaxyEncounterSquadron_Debug> squadrons = new List<GalaxyEncounterSquadron_Debug>();

	private int selectedSquadronIndex = -1;

	private GalaxyEncounterSquadron_Debug selectedSquadron;

	private Vector2 squadronsScrollPosition;

	private List<ShipDesign> availableShipDesigns = new List<ShipDesign>();

	/// <summary>
	/// Shows the selected flotilla's ships. SelectFlotilla rebuilds it, and ships spawned in the
	/// flotilla panel are appended by InstantiateShipFromShipDesign.
	/// </summary>
	private List<GalaxyEncounterShip_Debug> ships = new List<GalaxyEncounterShip_Debug>();

	private int selectedShipIndex = -1;

	private int selectedShipDesignIndex;

	private GalaxyEncounterEntity_Debug selectedShip;

	private Vector2 shipsScrollPosition;

	/// <summary>
	/// Kept in step with selectedShipSubEntitiesByType by RegisterSubEntities, and both are cleared
	/// together by SelectShip.
	/// </summary>
	private List<EncounterEntityType> selectedShipSubEntityTypes = new List<EncounterEntityType>();

	private Dictionary<EncounterEntityType, List<GalaxyEncounterEntity_Debug>> selectedShipSubEntitiesByType = new Dictionary<EncounterEntityType, List<GalaxyEncounterEntity_Debug>>();

	private int selectedEntityTypeIndex;

	/// <summary>
	/// A packed type and row value from GetSelectedShipSubEntityIndex, or -1 when no sub-entity row
	/// is selected.
	/// </summary>
	private int selectedSubEntityIndex = -1;

	/// <summary>
	/// The entity the Set buttons use. It is set by the most recent squadron, flotilla, ship or
	/// sub-entity choice and falls back up the chain on deselection.
	/// </summary>
	private GalaxyEncounterEntity_Debug selectedEntity;

	private Vector2 entitiesScrollPosition;

	private IDatabase<XmlMapping> xmlMappingDatabase;

	private SimulationObjectTraversal traversal;

	/// <summary>
	/// Default step durations, replaced in Start when a sequence definition exists.
	/// </summary>
	private double[] battlePhasesDuration = new double[]
	{
		20.0,
		30.0,
		30.0,
		30.0,
		10.0
	};

	private RealizationEventDefinition[] realizationEventDefinitions;

	private int selectedRealizationEventIndex;

	private bool showGUI = true;

	/// <summary>
	/// Created and replaced by OnRealizationEventContextGUI. Entities are cleared from it by
	/// OnEntityRemoved.
	/// </summary>
	private EncounterRealizationEvent realizationEvent;

	private DirectorController directorController;
}
