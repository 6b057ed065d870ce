/*
 * A debug window that lets the user pick an election action for a pending election process.
 * RequireUserInteraction stores the process and a callback and clears both selections.
 * RenderWindowBody then draws each candidate's support as a selectable entry, followed by one
 * button per action loaded from the ElectionActionDefinition database. BuildContext loads that
 * database until it succeeds and fetches the active player's Senate, which decides whether each
 * action button is enabled. A click on an enabled action, with both a candidate and a target
 * chosen, sends the two indices to the callback, drops the callback and the process, and hides the
 * window. So each RequireUserInteraction call yields at most one callback.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DebugUIWindow_ElectionUserInteraction : DebugUIWindow_Draggable
{
    /// <summary>
    /// The args passed by DrawAction are two boxed ints: the selected candidate index first, then
    /// the target index.
    /// </summary>
    public delegate void ElectionUserInteractionHandler(ElectionActionDefinition action, params object[] args);

    private bool initialized;

    private ElectionActionDefinition[] actions;

    /// <summary>
    /// Index into ElectionResult.Candidates of the current process, set by a plain click; -1 means
    /// nothing is selected.
    /// </summary>
    private int selectedCandidateIndex;

    /// <summary>
    /// Index set by Ctrl+click; -1 means no target is selected.
    /// </summary>
    private int selectedCandidateTargetIndex;

    private ElectionProcess electionProcess;

    private ElectionUserInteractionHandler onUserInteractionValidated;

    private Senate Senate { get; set; }

    /// <summary>
    /// Each step must succeed in order: the action list (loaded once), the base context, then
    /// player controller service, active controller, Empire, DepartmentOfDomesticAffairs, and
    /// finally the Senate. Any missing link returns false without touching the Senate field.
    /// </summary>
    public override bool BuildContext()
    {
        if (!this.initialized)
        {
            this.initialized = this.Initialize();
            if (!this.initialized)
            {
                return false;
            }
        }

        if (!base.BuildContext())
        {
            return false;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
        {
            return false;
        }

        Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (empire == null)
        {
            return false;
        }

        DepartmentOfDomesticAffairs agency = empire.GetAgency<DepartmentOfDomesticAffairs>();
        if (agency == null)
        {
            return false;
        }

        this.Senate = agency.Senate;
        return true;
    }

    public void RequireUserInteraction(ElectionProcess electionProcess, ElectionUserInteractionHandler onUserInteractionValidated)
    {
        this.electionProcess = electionProcess;
        this.onUserInteractionValidated = onUserInteractionValidated;
        // The indices refer to this process's candidate list, so choices from an earlier request
        // are cleared.
        this.selectedCandidateIndex = -1;
        this.selectedCandidateTargetIndex = -1;
    }

    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(400f, 300f);
    }

    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;
        this.DrawCandidates();
        GUILayout.Label("Selected an action");
        // The callback is null before the first request and after an action is validated, so no
        // action buttons appear then.
        if (this.onUserInteractionValidated != null)
        {
            foreach (ElectionActionDefinition action in this.actions)
            {
                if (this.DrawAction(action))
                {
                    // DrawAction has just nulled electionProcess, and drawing the next action
                    // would read electionProcess.Empire, so the loop must stop here.
                    break;
                }
            }
        }
    }

    private void DrawCandidates()
    {
        if (this.electionProcess == null)
        {
            return;
        }

        GUILayout.Label("Selected a candidate (Ctrl+Click for target):");
        GUILayout.BeginHorizontal();
        // The selected candidate is a green box and the target a red box; neither is clickable.
        // Only the other candidates are buttons, so one candidate cannot be clicked into both
        // roles.
        for (int i = 0; i < this.electionProcess.ElectionResult.Candidates.Count; i++)
        {
            if (i == this.selectedCandidateIndex)
            {
                Color color = GUI.color;
                GUI.color = Color.green;
                GUILayout.Box(this.electionProcess.ElectionResult.Candidates[i].Support.ToString("0.00"));
                GUI.color = color;
            }
            else if (i == this.selectedCandidateTargetIndex)
            {
                Color previousColor = GUI.color;
                GUI.color = Color.red;
                GUILayout.Box(this.electionProcess.ElectionResult.Candidates[i].Support.ToString("0.00"));
                GUI.color = previousColor;
            }
            else if (GUILayout.Button(this.electionProcess.ElectionResult.Candidates[i].Support.ToString("0.00")))
            {
                // Only the left Control key switches a click to choosing the target.
                if (Input.GetKey(KeyCode.LeftControl))
                {
                    this.selectedCandidateTargetIndex = i;
                }
                else
                {
                    this.selectedCandidateIndex = i;
                }
            }
        }
        GUILayout.EndHorizontal();
    }

    private bool DrawAction(ElectionActionDefinition action)
    {
        // A button drawn while GUI.enabled is false cannot be clicked, so failing prerequisites
        // against the Senate make the action unavailable.
        GUI.enabled = PrerequisiteHelper.CheckPrerequisites(this.Senate, action, new string[]
        {
            "Prerequisite"
        });
        string arg = Gui.FormatCosts_UnityGUI(action, this.electionProcess.Empire, null);
        if (GUILayout.Button(action.ToString() + " " + arg))
        {
            // Both choices are required; a missing one is logged and the window stays open with
            // its current selections.
            if (this.selectedCandidateIndex < 0)
            {
                Diagnostics.LogError("No senator selected.");
                return false;
            }

            if (this.selectedCandidateTargetIndex < 0)
            {
                Diagnostics.LogError("The action '{0}' requires a target.", new object[]
                {
                    action.Name
                });
                return false;
            }

            this.onUserInteractionValidated(action, new object[]
            {
                this.selectedCandidateIndex,
                this.selectedCandidateTargetIndex
            });
            // Clearing the callback stops the action buttons from being drawn on later frames and
            // prevents a second invocation for the same request.
            this.onUserInteractionValidated = null;
            this.electionProcess = null;
            this.Setvisible(false, null);
            DebugUIController.RequestHide = true;
            return true;
        }

        // Restores the enabled state so the prerequisite result does not carry over to other
        // controls.
        GUI.enabled = true;
        return false;
    }

    /// <summary>
    /// Fails when the database is absent or empty, which leaves initialized false so the next
    /// BuildContext tries again.
    /// </summary>
    private bool Initialize()
    {
        IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>(false);
        if (database == null || database.GetValues().Length == 0)
        {
            return false;
        }

        this.actions = database.GetValues();
        return true;
    }
}
