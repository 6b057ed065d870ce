/*
 * When shown, hides its own window at once and adds the descriptor named DescriptorName to the
 * player's empire. It then triggers the tutorial named QuestName through the quest management
 * service. BuildContext requires a player empire, and both names are public fields set from
 * outside this class.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;

public class DebugUIWindow_BeginGamescomTutorial : DebugUIWindow_Draggable
{
	public string QuestName;

	public string DescriptorName;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}
		if (Gui.PlayerEmpire == null)
		{
			return false;
		}
		return true;
	}

	protected override void OnShow()
	{
		base.OnShow();
		base.Setvisible(false, null);
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(descriptorDatabase);
		SimulationDescriptor descriptor;
		// A missing entry is only logged; the method goes on afterwards.
		if (!descriptorDatabase.TryGetValue(this.DescriptorName, out descriptor))
		{
			Game.LogError("Could not retrieve Descriptor '{0}'", new object[]
			{
				this.DescriptorName
			});
		}
        Gui.PlayerEmpire.AddDescriptor(descriptor, false);
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		Gui.AssertNotNull(questManagementService);
		IDatabase<TutorialDefinition> tutorialDatabase = Databases.GetDatabase<TutorialDefinition>(false);
		Game.AssertNotNull(tutorialDatabase);
		TutorialDefinition tutorialDefinition;
		if (!tutorialDatabase.TryGetValue(this.QuestName, out tutorialDefinition))
		{
			Game.LogError("Could not retrieve Tutorial '{0}'", new object[]
			{
				this.QuestName
			});
		}
		questManagementService.TryTriggerTutorial(tutorialDefinition, null, null, Gui.PlayerEmpire, true);
	}

	/// <summary>
	/// The body is empty because the window does all its work in OnShow.
	/// </summary>
	protected override void RenderWindowBody()
	{
	}
}
