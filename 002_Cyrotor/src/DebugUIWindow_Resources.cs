/*
 * A debug window that lets the player transfer a typed amount of one resource to their empire or
 * to the colonized star system currently in view. Initialize splits the resource database into
 * empire-level and system-level lists for two combo boxes. BuildContext binds the active empire's
 * treasury. Each frame RenderWindowBody draws an empire row and, only when the view is on a system
 * or planet the empire has colonized, a system row. Transfer parses the amount and posts an
 * OrderTransferResource.
 */
using System.Linq;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.UI;
using UnityEngine;
using UnityGUILayout = UnityEngine.GUILayout;

public class DebugUIWindow_Resources : DebugUIWindow_Draggable
{
    /// <summary>
    /// Combo box state for empire-level resources; its Values come from Initialize and SelectedIdx
    /// selects the resource that Transfer sends.
    /// </summary>
    private Cyrotor.Unity.UI.ComboBoxState empireResourceComboBoxState;
    private Cyrotor.Unity.UI.ComboBoxState systemResourceComboBoxState;

    private DepartmentOfTheTreasury departmentOfTheTreasury;
    private ResourceDefinition[] resourceDefinitions;

    /// <summary>
    /// Raw text of the amount fields, kept between frames and parsed only when Transfer is pressed.
    /// </summary>
    private string empireResourceAmount;
    private string systemResourceAmount;

    /// <summary>
    /// Set only once Initialize succeeds, so an empty or missing resource database is retried on
    /// later BuildContext calls.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Fails unless the resource lists are built, the base context is ready and the active player
    /// has an Empire with a treasury agency.
    /// </summary>
    public override bool BuildContext()
    {
        if (!initialized)
        {
            initialized = Initialize();
            if (!initialized)
            {
                return false;
            }
        }

        if (!base.BuildContext())
        {
            return false;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService =
            Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
        {
            return false;
        }

        Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (empire == null)
        {
            return false;
        }

        departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        if (departmentOfTheTreasury == null)
        {
            return false;
        }
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(450f, 150f);
    }

    protected override void RenderWindowBody()
    {
        // Despite the name, this local holds the treasury's empire, whose color and name label the
        // empire row.
        var departmentOfTheTreasury = this.departmentOfTheTreasury.Empire as Empire;
        GUI.skin = DebugUIController.ContentSkin;

        // The empire row passes GameEntityGUID.Zero as context and a taller drop-down height than
        // the system row.
        this.DrawResource(GameEntityGUID.Zero, ref empireResourceComboBoxState, departmentOfTheTreasury.Color, departmentOfTheTreasury.Name, 106, ref empireResourceAmount);
        
        StarSystemNode currentStarSystemNode = GetCurrentStarSystemNode();
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        if (currentStarSystemNode != null)
        {
            ColonizedStarSystem colonizedStarSystem = null;
            // The system row appears only when this empire has a colonized system at the viewed
            // node's position.
            if (colonizedStarSystemRepositoryService.TryGetValue(departmentOfTheTreasury, currentStarSystemNode.NodePosition, out colonizedStarSystem))
            {
                this.DrawResource(colonizedStarSystem.GUID, ref systemResourceComboBoxState, departmentOfTheTreasury.Color, colonizedStarSystem.LocalizedName, 85, ref systemResourceAmount);
            }
        }

        GUI.skin = null;
    }

    /// <summary>
    /// Returns the node of the star system shown at the current galaxy view level, taken directly
    /// at system level or through the planet at planet level; any other view gives null.
    /// </summary>
    private static StarSystemNode GetCurrentStarSystemNode()
    {
        StarSystemNode result = null;
        IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
        if (viewService != null && viewService.CurrentView != null)
        {
            GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
            if (galaxyView != null && galaxyView.GalaxyViewLevelCurrent != null)
            {
                if (galaxyView.GalaxyViewLevelCurrent is IStarSystemGalaxyViewLevel)
                {
                    IStarSystemGalaxyViewLevel starSystemGalaxyViewLevel = galaxyView.GalaxyViewLevelCurrent as IStarSystemGalaxyViewLevel;
                    if (starSystemGalaxyViewLevel.StarSystem != null)
                    {
                        GalaxyStarSystem galaxyStarSystem = starSystemGalaxyViewLevel.StarSystem;
                        result = galaxyStarSystem.StarSystemNode;
                    }
                }
                else if (galaxyView.GalaxyViewLevelCurrent is IPlanetGalaxyViewLevel)
                {
                    IPlanetGalaxyViewLevel planetGalaxyViewLevel = galaxyView.GalaxyViewLevelCurrent as IPlanetGalaxyViewLevel;
                    if (planetGalaxyViewLevel.Planet != null)
                    {
                        result = planetGalaxyViewLevel.Planet.Planet.StarSystemNode;
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Draws the tinted name, resource combo box, amount field and Transfer button in one row.
    /// </summary>
    private void DrawResource(GameEntityGUID contextGuid, ref Cyrotor.Unity.UI.ComboBoxState state, Color color, string name, float height, ref string resourceAmount)
    {
        UnityGUILayout.BeginHorizontal();
        Color contentColor = GUI.color;
        GUI.color = color;
        UnityGUILayout.Label(name, UnityGUILayout.Width(80));
        // The previous GUI color is restored so only the name label is tinted.
        GUI.color = contentColor;

        state.SelectedIdx = Cyrotor.Unity.UI.GUILayout.ComboBox(state.SelectedIdx, string.Empty, state.Values, ref state.Expanded, ref state.ScrollPos, height);

        resourceAmount = UnityGUILayout.TextField(resourceAmount ?? string.Empty, UnityGUILayout.Width(60));
        if (UnityGUILayout.Button("Transfer", UnityGUILayout.Width(70)))
        {
            // Dropping keyboard focus takes the cursor out of the amount field once Transfer is
            // pressed.
            GUI.FocusControl(null);
            float val;
            // Text that does not parse posts nothing; "12.5" posts an order for 12.5 of the
            // selected resource.
            if (float.TryParse(resourceAmount, out val))
            {
                Order order = new OrderTransferResource(this.departmentOfTheTreasury.Empire.Index, contextGuid, state.Values[state.SelectedIdx], val);
                ((Empire)this.departmentOfTheTreasury.Empire).PlayerControllers.Client.PostOrder(order);
            }
        }

        UnityGUILayout.EndHorizontal();
    }

    private bool Initialize()
    {
        Cyrotor.Unity.Framework.IDatabase<ResourceDefinition> resourceDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ResourceDefinition>(false);
        if (resourceDefinitionDatabase == null)
        {
            return false;
        }

        this.resourceDefinitions = resourceDefinitionDatabase.GetValues();
        if (this.resourceDefinitions.Length == 0)
        {
            return false;
        }

        empireResourceComboBoxState.Values = new string[this.resourceDefinitions.Length];
        // Empire resources are those whose first location path is "EmpireTypeMajor" or
        // "ClassEmpire".
        empireResourceComboBoxState.Values = this.resourceDefinitions.Where(r => 
            r.ResourceLocationDefinitions[0].LocationPath == "EmpireTypeMajor" ||
            r.ResourceLocationDefinitions[0].LocationPath == "ClassEmpire").Select(r => (string)r.Name).ToArray();

        systemResourceComboBoxState.Values = new string[this.resourceDefinitions.Length];
        // System resources are those whose first location path ends in "/ClassColonizedStarSystem"
        // under either empire path.
        systemResourceComboBoxState.Values = this.resourceDefinitions.Where(r =>
            r.ResourceLocationDefinitions[0].LocationPath == "EmpireTypeMajor/ClassColonizedStarSystem" ||
            r.ResourceLocationDefinitions[0].LocationPath == "ClassEmpire/ClassColonizedStarSystem").Select(r => (string)r.Name).ToArray();

        return true;
    }
}
