/*
 * Lists the star systems affected by a population change, one line per change, each bound to its
 * colonized star system looked up by GUID in the game entity repository. The repository is held as
 * a weak reference that is filled once the service exists after game creation and dropped when the
 * game is released. Refresh rebuilds the lines and rearranges the container; selecting a system
 * closes the notification and opens that system's management view.
 */
using System.Collections;
using Cyrotor;
using UnityEngine;

public class PopulationChangeNotificationWindow : NotificationWindow
{
    public Transform PopulationChangeLinePrefab;
    public AgeTransform PopulationChangeLinesTable;
    public AgeTransform ContentContainer;
    public float MaxMainContainerHeight;

    private WeakReference<IGameEntityRepositoryService> gameEntityRepository;
    /// <summary>
    /// True only when the notification's exact runtime type is NotificationPopulationLost;
    /// subclasses give false.
    /// </summary>
    private bool isPopLost = false;
    private NotificationPopulationChange NotificationPopulationChange { get; set; }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        // Waits for the repository service before storing it, so BindPopulationChangeLine can use
        // it once the game exists.
        yield return Gui.WaitForServiceThenAssignWeakRef<IGameEntityRepositoryService>(serviceWeakRef => gameEntityRepository = serviceWeakRef);
    }

    protected override void OnGameReleasing()
    {
        this.gameEntityRepository = null;

        base.OnGameReleasing();
    }

    protected override void Refresh()
    {
        base.Refresh();

        NotificationPopulationChange = this.GuiNotification as NotificationPopulationChange;
        isPopLost = this.NotificationPopulationChange.GetType() == typeof (NotificationPopulationLost) ? true : false;
        Gui.AssertNotNull(NotificationPopulationChange);

        // Reserve and refresh the population change lines.
        PopulationChangeLinesTable.ReserveChildren(NotificationPopulationChange.PopulationChanges.Count,
            PopulationChangeLinePrefab, "PopulationChangeLine");
        PopulationChangeLinesTable.RefreshChildrenIList(NotificationPopulationChange.PopulationChanges,
            BindPopulationChangeLine);
        PopulationChangeLinesTable.ArrangeChildren();

        // Ajust backing frames to content.
        ContentContainer.ArrangeChildren();
    }

    private void BindPopulationChangeLine(AgeTransform tableItem, NotificationPopulationChange.PopulationChange populationChange, int index)
    {
        PopulationChangeNotificationLine line = tableItem.GetComponent<PopulationChangeNotificationLine>();

        if (line != null)
        {
            IGameEntity colonizedStarSystem;
            // A star system missing from the repository leaves its line unbound instead of showing
            // the previous binding.
            if (gameEntityRepository.Target.TryGetValue(populationChange.StarSystemGUID, out colonizedStarSystem))
            {
                line.Bind(colonizedStarSystem as ColonizedStarSystem, populationChange.PopulationAffinity, gameObject,
                    isPopLost);
                line.RefreshContent();
            }
            else
            {
                line.Unbind();
            }
        }
    }

    /// <summary>
    /// Closes the notification before switching to the management view of the system's node.
    /// </summary>
    private void OnSelectSystemCb(ColonizedStarSystem colonizeStarSystem)
    {
        Gui.GuiNotificationService.ToggleGuiNotification(GuiNotification, false);
        Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(colonizeStarSystem.Node.GUID);
    }
}
