/*
 * Debug window with a button that reloads the AI. When there is an active player empire, it also
 * shows a link to that empire's page on the local AI debug web server. BuildContext reports ready
 * only when both the AI service and a running game exist. RenderWindowBody relies on that and uses
 * aiService without a null check.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class DebugUIWindow_AI : DebugUIWindow_Draggable
{
	[SerializeField]
	private Texture2D reloadButtonTexture;

	private GUIContent reloadButton;

	private IAIService aiService;

	public override bool BuildContext()
	{
		this.aiService = Services.GetService<IAIService>();
		if (this.aiService == null)
		{
			return false;
		}

		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return false;
		}

		return base.BuildContext();
	}

	protected override void Awake()
	{
		this.size = new Vector2(200, 300);
		this.reloadButton = new GUIContent(this.reloadButtonTexture, "Reload AI dll");
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;

		// if the AI is not reloading
		GUI.enabled &= this.aiService.IsAICurrentlyReloading == false;

		GUILayout.BeginHorizontal();
		if (GUILayout.Button(this.reloadButton, GUILayout.Width(28f)))
		{
			this.aiService.Reload();
		}
		// Shows the tooltip of whichever control is hovered, so hovering the icon button displays
		// its text beside it.
		GUILayout.Label(GUI.tooltip);
		GUILayout.EndHorizontal();

		// Stays -1, and no link is drawn, when there is no active player controller or it has no
		// empire.
		int empireIndex = -1;

		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null)
		{
			empireIndex = playerControllerRepositoryService.ActivePlayerController.Empire.Index;
		}

		if (empireIndex >= 0)
		{
			this.DisplayEmpireAIDebug(empireIndex);
		}

		GUI.enabled = true;
	}

	private void DisplayEmpireAIDebug(int empireIndex)
	{
		this.DisplayLink(string.Format("/empire/{0}", empireIndex), string.Format("Empire {0} summary", empireIndex));

		GUILayout.Space(10);
	}

	private void DisplayLink(string uri, string name = null)
	{
		int port = Cyrotor.Unity.Framework.Application.Preferences.AIDebugServerPort;
		string uriLocalhost = string.Format("http://localhost:{0}/#{1}", port, uri);

		name = name ?? uriLocalhost;

		GUIContent buttonName = new GUIContent(name);
		GUI.tooltip = uriLocalhost;
		if (GUILayout.Button(buttonName))
		{
			UnityEngine.Application.OpenURL(uriLocalhost);
		}
	}
}
