/*
 * Shows the variables of one quest instance for one empire in a draggable debug window, and lets
 * int, float and string values be edited and written back. The quests window binds it with
 * BindQuestExecutable, and Unbind resets it. Each GUI pass, RenderWindowBody looks up the quest
 * executable through the service locator and draws one row per variable. When a row's Ok button is
 * pressed, the text typed for that variable is stored in the variable. The quest's progressions
 * are then refreshed and its instructions posted. editableVariableNames carries the in-progress
 * text from frame to frame.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Debug UI Window to ease the display of the Quest Variables attached to a quest.
/// </summary>
public class DebugUIWindow_QuestVariables : DebugUIWindow_Draggable
{
    [HideInInspector]
    public ulong  InstanceID = 0;
    [HideInInspector]
    public int    EmpireIndex;
    protected Vector2 scrollPosition = Vector2.zero;
    /// <summary>
    /// Keyed by variable name. An entry is seeded with the current value the first time that
    /// variable is drawn, then holds whatever the user types, so later changes made elsewhere don't
    /// show until Unbind clears it.
    /// </summary>
    protected Dictionary<string, string> editableVariableNames = new Dictionary<string, string>();

    #region DebugUIWindow overrides

    /// <summary>
    /// Adds no checks of its own; the window is usable exactly when the base context builds.
    /// </summary>
    public override bool BuildContext()
    {
        if (!base.BuildContext())
        {
            return false;
        }
        return true;
    }

    #endregion

    #region DebugUIWindow_Quests

    public void BindQuestExecutable( ulong instanceID, int empireIndex)
    {
        this.InstanceID = instanceID;
        this.EmpireIndex = empireIndex;
    }

    /// <summary>
    /// Setting EmpireIndex to -1 makes RenderWindowBody skip drawing until the window is bound
    /// again.
    /// </summary>
    public virtual void Unbind()
    {
        this.InstanceID = 0;
        this.EmpireIndex = -1;
        this.editableVariableNames.Clear();
    }

    #endregion
    #region DebugUIWindow_Draggable overrides

    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(510f, 600);
    }

    protected override void RenderWindowBody()
    {

        if(InstanceID >= 0 && EmpireIndex >= 0)
        {
            //Get the quest
            IQuestRepositoryService questRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IQuestRepositoryService>();
            IQuestManagementService questManager = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
            if(questRepositoryService != null && questManager != null)
            {
                var quest = questRepositoryService.GetQuestExecutable(InstanceID);
                if( quest != null)
                {
                    //Quest Description            
                    GUILayout.BeginHorizontal("Box");
                    GUILayout.Label(string.Format("Variables for Quest {0}", quest.QuestDefinition.Name), GUILayout.Width(500f));
                    GUILayout.EndHorizontal();

                    // The content skin applies only to the scroll area and is reset to null at the
                    // end of the block.
                    GUI.skin = DebugUIController.ContentSkin;

                    scrollPosition = GUILayout.BeginScrollView(scrollPosition);

                    var variables = quest.GetAllVariablesForEmpire(EmpireIndex);

                    if (variables != null)
                    {
                        foreach (QuestVariable variable in variables)
                        {
                            GUILayout.BeginHorizontal(GUILayout.Width(500f));
                            bool modified = false;

                            var varDef = quest.QuestDefinition.GetVariableDefinitionByName(variable.Name, null, null);
                            // Variables flagged SendToClient skip the int and float attempts. They
                            // are edited only if they hold a string, and are otherwise shown
                            // read-only through ToString.
                            bool sendToClient = varDef != null && varDef.SendToClient;

                            // Each variable field has a different type.
                            // So we have to cast it properly so the user may edit the value.
                            // TryGetValue may fail when the value is neither an int, a float nor a string.

                            if (!sendToClient && DrawEditableVariable<int>(variable, out modified))
                            {
                                if (modified)
                                {
                                    // int.Parse throws if the field does not hold a valid integer,
                                    // such as "12a", and the exception leaves the GUI pass.
                                    variable.Object = int.Parse(editableVariableNames[variable.Name]);
                                }
                            }
                            else if (!sendToClient && DrawEditableVariable<float>(variable, out modified))
                            {
                                if (modified)
                                {
                                    // float.Parse uses the current culture, so the decimal
                                    // separator typed must match it.
                                    variable.Object = float.Parse(editableVariableNames[variable.Name]);
                                }
                            }
                            else if (DrawEditableVariable<string>(variable, out modified))
                            {
                                if (modified)
                                {
                                    variable.Object = editableVariableNames[variable.Name];
                                    // String edits also push a localization-variable update aimed
                                    // only at the bound empire, so displayed text picks up the new
                                    // value.
                                    int[] empireArray = { EmpireIndex };
                                    quest.PushInstruction(new QuestInstruction_UpdateLocalizationVariable(empireArray, variable.Name, editableVariableNames[variable.Name]));
                                }
                            }
                            else
                            {
                                GUILayout.Label(variable.ToString());
                            }
                            if (modified)
                            {
                                // Runs for an edit of any type, after the value has been assigned,
                                // so progressions see the new value before instructions are
                                // posted.
                                quest.RefreshAllProgressions();
                                questManager.PostInstructions(quest);
                            }

                            GUILayout.EndHorizontal();
                        }
                    }

                    GUILayout.EndScrollView();

                    GUI.skin = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the variable's value can be read as T, and in that case draws the label,
    /// text field and Ok button. The order of the callers' type attempts (int, float, string)
    /// decides which one claims a row. For example, an int 5 is seeded as "5" on first draw.
    /// valueChanged is true only in the frame where Ok is clicked.
    /// </summary>
    protected bool DrawEditableVariable<T>(QuestVariable variable, out bool valueChanged)
    {
        valueChanged = false;
        T value;
        if (variable.TryGetValue<T>(out value))
        {
            if(!(editableVariableNames.ContainsKey(variable.Name)))
                editableVariableNames.Add(variable.Name, value.ToString());
            GUILayout.Label("Name: " + variable.Name + " Value: ");
            // The TextField's return value is written back on every pass so typed characters
            // persist between frames.
            editableVariableNames[variable.Name] = GUILayout.TextField(editableVariableNames[variable.Name].ToString(), GUILayout.Width(180));
            if(GUILayout.Button("Ok", GUILayout.Width(40)))
            {
                valueChanged = true;
            }
            return true;
        }
        return false;
    }
    #endregion

}
