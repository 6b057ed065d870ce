using System.Collections;

using Cyrotor;
using Cyrotor.Unity.Framework;

public partial class ElectionProcessTask_ComputeSupport_UserInteraction : ElectionProcessTask
{
	private bool validated;

	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_ComputeSupport_UserInteraction"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_ComputeSupport_UserInteraction(ElectionProcessTaskDefinition taskDefinition)
		: base(taskDefinition)
	{
	}

	#region Public methods
	/// <inheritdoc cref="ElectionProcessTask.Execute"/>
	public override IEnumerator Execute(ElectionProcess electionContext)
	{
		yield return base.Execute(electionContext);

		if (electionContext.Succeed == false)
		{
			yield break;
		}

		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();

		// Only the active player's empire waits for the GUI; other empires leave support
		// untouched.
		if (electionContext.Empire != playerControllerRepositoryService.ActivePlayerController.Empire)
		{
			yield break;
		}

		// The flag is reset so that a value left from an earlier election cannot end the wait
		// below at once.
		this.validated = false;
		ElectionModalWindow window = Gui.GuiService.GetWindow<ElectionModalWindow>(true);
		Gui.AssertNotNull(window);
		window.ShowElectionPanel(typeof(ElectionBeforePanel), 0, new ElectionModalWindow.ElectionGuiReadyHandler(this.OnGuiValidated), new object[] { electionContext.ElectionResult });

		// Yielding null suspends the task for a frame until the window's callback sets validated.
		while (!this.validated)
		{
			yield return null;
		}
	}
	#endregion

	/// <summary>
	/// The window's callback: the player is done, so Execute stops waiting.
	/// </summary>
	private void OnGuiValidated(params object[] args)
	{
		this.validated = true;
	}
}
