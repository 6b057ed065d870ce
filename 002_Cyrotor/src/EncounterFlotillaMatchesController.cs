/*
 * Loads a database configuration at startup, resolves one named runtime module, starts its
 * database plugins, then creates one child GameObject with an EncounterFlotillaMatchController for
 * each flotilla match definition it finds. Start runs the whole load through LoadDatabases.
 * LoadDatabases fills matchControllers in the same order as the definitions returned by the
 * database. When position overriding is on, the matches are laid out left to right along X so they
 * can be viewed side by side. GenerateFlotillaMatchDefinitionsToSave walks those controllers to
 * collect the edited definitions.
 */
using System.Xml.XPath;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Runtime.Plugins;
using UnityEngine;

public class EncounterFlotillaMatchesController : MonoBehaviour
{
    [SerializeField]
    private TextAsset databaseConfigurationFile;

    [SerializeField]
    private string databaseConfigurationName;

    /// <summary>
    /// One controller per loaded match definition, at the same index as the database values; it
    /// stays null when no match database is found.
    /// </summary>
    private EncounterFlotillaMatchController[] matchControllers;

    [SerializeField]
    private string flotillaMatchesFileName = "EncounterFlotillaMatchDefinitions.xml";

    [SerializeField]
    private string flotillaMatchesFilePath = "Public/Simulation/Battles";

    [SerializeField]
    private bool overrideMatchesPositionForEditing = true;

    /// <summary>
    /// Extra X gap, in world units, left between neighbouring matches when positions are
    /// overridden.
    /// </summary>
    [SerializeField]
    private float offsetBetweenMatches = 20;

    [SerializeField]
    private bool autoRefreshMatchesPosition = true;

    public void SaveMatches()
    {
        SaveInternal();
    }

    private void Start()
    {
        LoadDatabases();
    }

    private void LoadDatabases()
    {
        // Load the database
        if (!Databases.LoadDatabase<RuntimeModule>(this.databaseConfigurationFile, null, null))
        {
            Diagnostics.LogError("Couldn't load the database");
        }

        // Load the main module (games)
        IDatabase<RuntimeModule> runtimeModuleDatabase = Databases.GetDatabase<RuntimeModule>(false);
        RuntimeModule runtimeModule = null;

        // Returns here when the module database is absent or has no entry under
        // databaseConfigurationName, so no plugins are started and no matches are created.
        if (runtimeModuleDatabase == null || !runtimeModuleDatabase.TryGetValue(databaseConfigurationName, out runtimeModule))
        {
            Diagnostics.LogError("Failed to retrieve runtime module '" + databaseConfigurationName + "' from the database.");
            return;
        }

        // Initializes the database plugins if needed
        for (int i = 0; i < runtimeModule.Plugins.Length; i++)
        {
            // Only plugins of type DatabasePlugin are loaded; other plugin types are skipped.
            var databasePlugin = runtimeModule.Plugins[i] as DatabasePlugin;
            if (databasePlugin != null)
                databasePlugin.LoadPlugin(runtimeModule);
        }

        // Load the EncounterFlotillaMatches database
        IDatabase<EncounterFlotillaMatchDefinition> flotillaMatchesDatabase = Databases.GetDatabase<EncounterFlotillaMatchDefinition>(false);
        if (flotillaMatchesDatabase != null)
        {
            // Takes all the elements from the database
            EncounterFlotillaMatchDefinition[] databaseValues = flotillaMatchesDatabase.GetValues();
            matchControllers = new EncounterFlotillaMatchController[databaseValues.Length];
            // Running sum of the widths of the matches placed so far.
            var position = Vector3.zero;
            for (int i = 0; i < databaseValues.Length; i++)
            {
                var flotillaMatch = new EncounterFlotillaMatch(databaseValues[i], false, null, null);

                var overridenPosition = Vector3.zero;
                if (overrideMatchesPositionForEditing)
                {
                    // Overrides the position of the match in order to be able to display them all on the screen.
                    overridenPosition += position;
                    // Example with offset 20: a first match 100 wide is centred at 50 and the sum
                    // becomes 100; a second match 60 wide is centred at 100 + 30 + 20 = 150, so
                    // its left edge at 120 sits 20 past the first match's right edge at 100.
                    overridenPosition += Vector3.right * (flotillaMatch.Bounds.extents.x + offsetBetweenMatches * i);
                    position += Vector3.right * flotillaMatch.Bounds.size.x;
                }

                // Without overriding, every match is placed at the origin.
                flotillaMatch.SetPosition(overridenPosition, true);
                matchControllers[i] = CreateFlotillaMatchController(flotillaMatch);
            }
        }
    }

    private void SaveInternal()
    {
    }

    private EncounterFlotillaMatchDefinition[] GenerateFlotillaMatchDefinitionsToSave()
    {
        var flotillaMatchDefinitions = new EncounterFlotillaMatchDefinition[matchControllers.Length];
        for (int i = 0; i < matchControllers.Length; i++)
        {
            // L'encounter se prépare pour la sauvegarde. S'il y a besoin de copier les positions de ses éléments (BezierHandles)
            // dans un attribut Xml, il va le faire.
            matchControllers[i].PrepareForSaving();

            // Récupère la définition de la rencontre à sauvegarder
            flotillaMatchDefinitions[i] = matchControllers[i].FlotillaMatch.Definition;
        }

        return flotillaMatchDefinitions;
    }

    private EncounterFlotillaMatchController CreateFlotillaMatchController(EncounterFlotillaMatch flotillaMatch)
    {
        // The GameObject is named after the definition and parented under this controller, so the
        // hierarchy lists one child per match.
        var go = new GameObject(flotillaMatch.Definition.Name);
        if (go == null)
            return null;

        go.transform.parent = this.transform;
        EncounterFlotillaMatchController matchController = go.AddComponent<EncounterFlotillaMatchController>();
        if (matchController != null)
        {
            matchController.BindFlotillaMatch(flotillaMatch);
        }

        return matchController;
    }

    void Update()
    {
        
    }

}
