/*
 * Shows the quest global variables of one bound empire as editable rows and writes edited values
 * back into each variable. Each pass it reads the list from the quest management service state.
 * Each variable is tried as int, then float, then string through the editing helper in
 * DebugUIWindow_QuestVariables, and any variable none of these handles is shown as plain text.
 */
using Cyrotor;
using System.Collections.Generic;
using UnityEngine;

using Services = Cyrotor.Unity.Framework.Services;

public class DebugUIWindow_QuestGlobalVariables : DebugUIWindow_QuestVariables
{
	/// <summary>
	/// Starts at 0. Unbind sets it to -1, which hides the whole body.
	/// </summary>
	private int empireIndex;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		return true;
	}

	public void BindEmpire(int empireIndex)
	{
		this.empireIndex = empireIndex;
	}

	public override void Unbind()
	{
		this.empireIndex = -1;
		base.Unbind();
	}

	protected override void RenderWindowBody()
	{
		if (this.empireIndex >= 0)
		{
			GUILayout.BeginHorizontal("Box");
			GUILayout.Label(string.Format("Global Variables for Empire#{0}", this.empireIndex), GUILayout.Width(500));
			GUILayout.EndHorizontal();

			var questManagementService = Services.GetService<IQuestManagementService>();
			if (questManagementService != null)
			{
				GUI.skin = DebugUIController.ContentSkin;
				base.scrollPosition = GUILayout.BeginScrollView(base.scrollPosition);

				List<QuestVariable> globalVariables = questManagementService.State.GetGlobalVariablesForEmpire(this.empireIndex);
				for (int i = 0; i < globalVariables.Count; i++)
				{
					QuestVariable globalVariable = globalVariables[i];

					GUILayout.BeginHorizontal(GUILayout.Width(500));

					bool changed = false;

					// The chain stops at the first type whose call returns true. When changed is
					// set, the edited text stored in editableVariableNames under the variable name
					// is parsed back to that type and assigned.
					if (this.DrawEditableVariable<int>(globalVariable, out changed))
					{
						if (changed)
						{
							globalVariable.Object = int.Parse(base.editableVariableNames[globalVariable.Name]);
						}
					}
					else
						if (this.DrawEditableVariable<float>(globalVariable, out changed))
					{
						if (changed)
						{
							globalVariable.Object = float.Parse(base.editableVariableNames[globalVariable.Name]);
						}
					}
					else
							if (this.DrawEditableVariable<string>(globalVariable, out changed))
					{
						if (changed)
						{
							globalVariable.Object = base.editableVariableNames[globalVariable.Name];
						}
					}
					else
					{
						GUILayout.Label(globalVariable.ToString());
					}

					GUILayout.EndHorizontal();
				}

				GUILayout.EndScrollView();
				GUI.skin = null;
			}
		}
	}
}
