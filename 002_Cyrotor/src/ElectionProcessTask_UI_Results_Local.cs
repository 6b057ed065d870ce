using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

/// <summary>
/// Gets a valid <see cref="ElectionModalWindow"/> and displays the <see cref="ElectionLocalPanel"/> 
/// with methods for validation.
/// </summary>
public class ElectionProcessTask_UI_Results_Local : ElectionProcessTask
{
	#region Constructors

	public ElectionProcessTask_UI_Results_Local(ElectionProcessTaskDefinition taskDefinition)
		: base(taskDefinition)
	{ }

	#endregion

	#region Public Methods

	public override IEnumerator Execute(ElectionProcess electionContext)
	{
		// Kept for the window-close handler, which changes this election's mode.
		this.electionContext = electionContext;

		// Call base
		yield return base.Execute(electionContext);
		if (!electionContext.Succeed)
			yield break;

        // Only display result for the active empire.
        IPlayerControllerRepositoryService playerRepository = Services.GetService<IPlayerControllerRepositoryService>();
        // Elections of other empires end here without showing anything or waiting.
        if (electionContext.Empire != playerRepository.ActivePlayerController.Empire)
            yield break;

		// See which mode to use.
		switch (electionContext.Election.Mode)
		{
			case Election.ElectionMode.Interactive:
				// Interactive : display the GUI and wait for the user to validate.
				this.validated = false;
				this.electionModalWindow = Gui.GuiService.GetWindow<ElectionModalWindow>(true);
				Gui.AssertNotNull(this.electionModalWindow);
				this.electionModalWindow.ShowElectionPanel(typeof(ElectionLocalPanel), 1, this.OnGuiValidated);
				// Closing the window also counts as validation; see ElectionScreenOnClose.
				electionModalWindow.OnClose += ElectionScreenOnClose;
				break;

			case Election.ElectionMode.Headless:
			case Election.ElectionMode.HeadlessAI:
				// Headless : validate now.
				this.validated = true;
				break;

			default:
				// A mode added to the enum must be handled here, or this task throws.
				throw new ArgumentOutOfRangeException(electionContext.Election.Mode.ToString());
		}

		// Wait until validated.
		while (!this.validated)
		{
			yield return null;
		}
	}

	#endregion

	#region Protected Methods

	private void OnGuiValidated(params object[] args)
	{
		this.validated = true;
		// Unsubscribe so a later close does not run ElectionScreenOnClose and change the mode.
		electionModalWindow.OnClose -= ElectionScreenOnClose;
	}

    private void ElectionScreenOnClose()
    {
        OnGuiValidated();
        // A window closed without confirming switches the election to Headless mode.
        electionContext.Election.ChangeMode(Election.ElectionMode.Headless);
    }

	#endregion

	#region Fields

	private bool validated;
	private ElectionProcess electionContext;
	private ElectionModalWindow electionModalWindow;

	#endregion
}
