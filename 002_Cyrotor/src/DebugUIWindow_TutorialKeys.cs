/*
 * Lists the tutorial keys now active in the tutorial management service. Each key gets one boxed
 * row with its name, its count and a button that copies the name to the system clipboard. Rows
 * alternate between OddColor and EvenColor.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DebugUIWindow_TutorialKeys : DebugUIWindow_Draggable
{
	/// <summary>
	/// Tint for the first, third and fifth rows and so on; EvenColor tints the others.
	/// </summary>
	public Color OddColor;

	public Color EvenColor;

	private ITutorialManagementService tutorialManagementService;

	private Vector2 scrollPosition = Vector2.zero;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		this.tutorialManagementService = Services.GetService<ITutorialManagementService>();
		if (this.tutorialManagementService == null)
		{
			return false;
		}

		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		this.size = new Vector2(340f, 500f);
	}

	protected override void RenderWindowBody()
	{
		// Flipped before each row is drawn, so the first row gets OddColor.
		bool odd = false;
		this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);
		// The key array is rebuilt from ActiveKeys on every frame.
		TutorialKey[] tutorialKeys = TutorialKey.ToTutorialKeyArray(this.tutorialManagementService.ActiveKeys);
		for (int index = 0; index < tutorialKeys.Length; index++)
		{
			odd = !odd;
			GUI.color = odd ? this.OddColor : this.EvenColor;
			GUILayout.BeginHorizontal("Box", new GUILayoutOption[0]);
			// Color goes back to white right after the box opens, so only the box background is
			// tinted, not the labels.
			GUI.color = Color.white;
			GUILayout.Label((string)tutorialKeys[index].Name, new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			GUILayout.Label(tutorialKeys[index].Count.ToString(), new GUILayoutOption[0]);
			// "C" copies the key name to the clipboard.
			if (GUILayout.Button("C", new GUILayoutOption[0]))
			{
				GUIUtility.systemCopyBuffer = (string)tutorialKeys[index].Name;
			}

			GUILayout.EndHorizontal();
		}

		GUILayout.EndScrollView();
	}
}
