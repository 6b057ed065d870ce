/*
 * Resolves named XML mappings, or a game entity's class name, into Unity objects by walking the
 * mapping nodes with one shared SimulationObjectTraversal. It can instead only gather asset paths,
 * or fetch a prefab or async load request, by switching the static GameObjectAddIn.GlobalPolicy
 * around the traversal. BindServices fetches the runtime service and both databases, registers
 * this object as IGalaxyEntityMappingService and subscribes to GameObjectAddIn's pre and post
 * hooks; UnbindServices undoes that. During a traversal the pre hook may redirect an asset path
 * and remembers which remapping definition matched, and the post hook records the produced asset's
 * path and name. The string overload of InstantiateOrGetObject then applies that definition's
 * textures, which exist only once Load has loaded them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View.Mapping;
using Cyrotor.Unity.View.Mapping.AddIns;
using Cyrotor.Unity.View.Mapping.Xml;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using UnityEngine;

using UnityObject = UnityEngine.Object;

public class GalaxyEntityMapping : GalaxyViewTechniqueAncillary, IGalaxyEntityMappingService
{
    /// <summary>
    /// Assigned by the BindService callback; GetTextureFromFileName reads its runtime modules.
    /// </summary>
    private IRuntimeService runtimeService;

    private IDatabase<Cyrotor.Unity.View.Mapping.Xml.XmlMapping> xmlMappingDatabase;

    private IDatabase<RemappingDefinition> remappingDatabase;

    /// <summary>
    /// One traversal is reused by every mapping call: each call assigns SimulationObject before
    /// Traverse and reads GameObject afterwards, so a later call replaces an earlier call's state.
    /// </summary>
    private SimulationObjectTraversal traversal;

    /// <summary>
    /// Both are reset to empty at the start of each InstantiateOrGetObject call and filled by
    /// GameObjectAddIn_PostHook when an asset is produced, so they describe only the most recent
    /// call.
    /// </summary>
    private string lastInstanciedAssetPath;

    private string lastInstanciedAssetName;

    /// <summary>
    /// Upper-cased last path segment that matched a remapping definition, or empty; written by
    /// GameObjectAddIn_PreHook and read after traversal by the string overload of
    /// InstantiateOrGetObject.
    /// </summary>
    private string lastPreHookRemappingDefinition;

    public string LastInstanciedObjectAssetPath
    {
        get
        {
            return this.lastInstanciedAssetPath;
        }
    }

    public string LastInstanciedObjectAssetName
    {
        get
        {
            return this.lastInstanciedAssetName;
        }
    }

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        // The base binding runs first, then the runtime service is bound; the assertions below
        // rely on the callback having assigned runtimeService.
        yield return base.BindServices(serviceContainer);
        yield return base.BindService<IRuntimeService>(delegate(IRuntimeService service)
        {
            this.runtimeService = service;
        });
        Game.AssertNotNull(this.runtimeService.Runtime);
        Game.AssertNotNull(this.runtimeService.Runtime.RuntimeModules);
        this.xmlMappingDatabase = Databases.GetDatabase<Cyrotor.Unity.View.Mapping.Xml.XmlMapping>(false);
        Game.AssertNotNull(this.xmlMappingDatabase);
        // Unlike the XML mapping database, this one is not asserted: a null remapping database
        // turns remapping off in Load, TryRemapObject and the pre hook.
        this.remappingDatabase = Databases.GetDatabase<RemappingDefinition>(false);
        this.traversal = new SimulationObjectTraversal();
        serviceContainer.AddService<IGalaxyEntityMappingService>(this);
        // The hooks are static events, so this instance keeps receiving them until UnbindServices
        // unsubscribes.
        GameObjectAddIn.PreHook += new GameObjectAddIn.PreHookDelegate(this.GameObjectAddIn_PreHook);
        GameObjectAddIn.PostHook += new GameObjectAddIn.PostHookDelegate(this.GameObjectAddIn_PostHook);
        yield break;
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        this.runtimeService = null;
        serviceContainer.RemoveService<IGalaxyEntityMappingService>();
        // Removing a newly created delegate works because delegate equality compares target and
        // method, not the delegate instance.
        GameObjectAddIn.PreHook -= new GameObjectAddIn.PreHookDelegate(this.GameObjectAddIn_PreHook);
        GameObjectAddIn.PostHook -= new GameObjectAddIn.PostHookDelegate(this.GameObjectAddIn_PostHook);
    }

    public override IEnumerator Load()
    {		
		yield return base.Load();
        if (this.remappingDatabase != null)
        {
            // Each definition's textures are loaded in turn, with an extra null yield between
            // definitions to spread the work.
            RemappingDefinition[] remappingDefinitions = this.remappingDatabase.GetValues();
            for (int i = 0; i < remappingDefinitions.Length; i++)
            {				
                yield return remappingDefinitions[i].LoadTexturesAsync();
				yield return null;
            }
        }
    }

    public override void Unload()
    {
		base.Unload();
        // Drops the traversal's reference to the last simulation object before resetting it.
        this.traversal.SimulationObject = null;
        this.traversal.Reset();
    }

    /// <summary>
    /// Uses whatever GlobalPolicy is current, unlike the entity overload, which forces Instantiate
    /// first; the result is null when the traversal produced something other than a GameObject.
    /// </summary>
    public GameObject Instantiate(string mappingName, SimulationObject simulationObject = null, InterpreterContext context = null)
    {
        GameObject gameObject = this.InstantiateOrGetObject(mappingName, simulationObject, context) as GameObject;
        return gameObject;
    }
	
	public void FillAssetPath(IGameEntity gameEntity, string mappingName, InterpreterContext context, List<string> pathList) 
	{
		// GlobalPolicy is static and shared with every other caller. Each return path below must
		// set it back to Instantiate, or later calls inherit this policy.
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.OnlyGatherPathWithFallback;
		// When no mapping name is given, a SimulationObjectWrapper supplies it from its "Class"
		// descriptor; without that descriptor the method restores the policy and returns with
		// pathList untouched.
		SimulationObject simulationObject = null;
		SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
		if (simulationObjectWrapper != null)
		{
			simulationObject = simulationObjectWrapper.SimulationObject;
			if (string.IsNullOrEmpty(mappingName))
			{
				SimulationDescriptor descriptorFromType = simulationObjectWrapper.GetDescriptorFromType("Class");
				if (descriptorFromType == null)
				{
					GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.Instantiate;
					return;
				}
				mappingName = descriptorFromType.Name;
			}
		}
		Cyrotor.Unity.View.Mapping.Xml.XmlMapping xmlMapping = null;
		if (this.xmlMappingDatabase.TryGetValue(mappingName, out xmlMapping))
		{
			// this passes all the gathered resourcepathes to the passed pathList.
			this.traversal.SimulationObject = simulationObject;
			this.traversal.Traverse(xmlMapping.Nodes, context, pathList, true);
		}
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.Instantiate;
	}

    /// <summary>
    /// Runs the mapping under the AsyncLoadNoFallback policy and returns the traversal result only if it is
    /// a ResourceRequest; otherwise it returns null. This goes through the string overload, so
    /// instance remapping also applies.
    /// </summary>
    public UnityEngine.ResourceRequest GetAsyncPrefab(IGameEntity gameEntity, string mappingName, InterpreterContext context)
    {
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.AsyncLoadNoFallback;
        SimulationObject simulationObject = null;
        SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
        if (simulationObjectWrapper != null)
        {
            simulationObject = simulationObjectWrapper.SimulationObject;
            if (string.IsNullOrEmpty(mappingName))
            {
                SimulationDescriptor descriptorFromType = simulationObjectWrapper.GetDescriptorFromType("Class");
                if (descriptorFromType == null)
                {
					GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.Instantiate;
                    return null;
                }
                mappingName = descriptorFromType.Name;
            }
        }
        object obj = this.InstantiateOrGetObject(mappingName, simulationObject, context);
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.Instantiate;
		UnityEngine.ResourceRequest async = obj as UnityEngine.ResourceRequest;
        return async;
    }

    public GameObject Instantiate(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null)
    {
		// Forces the Instantiate policy, so this overload instantiates even if an earlier caller
		// left another policy set.
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.Instantiate;
        return this.InstantiateOrGetObject(gameEntity, mappingName, context) as GameObject;
    }

    /// <summary>
    /// Runs the mapping under the Prefab policy and returns the result only when it is a
    /// GameObject.
    /// </summary>
    public GameObject GetPrefab(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null)
    {
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.Prefab;
        object obj = this.InstantiateOrGetObject(gameEntity, mappingName, context);
        GameObject prefab = obj as GameObject;
		GameObjectAddIn.GlobalPolicy = GameObjectAddIn.Policy.Instantiate;
        return prefab;
    }

    /// <summary>
    /// Resolves the mapping name and context, then runs the traversal under the current policy and
    /// returns whatever object it produced; unlike the string overload it applies no texture
    /// remapping.
    /// </summary>
    public object InstantiateOrGetObject(IGameEntity gameEntity, string mappingName, InterpreterContext context)
    {
        this.lastInstanciedAssetPath = string.Empty;
        this.lastInstanciedAssetName = string.Empty;
        if (this.xmlMappingDatabase != null)
        {
            if (gameEntity is IGalaxyEntityMappingOverride)
            {
                // An entity implementing IGalaxyEntityMappingOverride fills in a missing name or
                // context itself; if it can't, nothing is created.
                if (mappingName == null && !(gameEntity as IGalaxyEntityMappingOverride).TryResolve(out mappingName))
                {
                    return null;
                }
                if (context == null && !(gameEntity as IGalaxyEntityMappingOverride).TryResolve(out context))
                {
                    return null;
                }
            }
            SimulationObject simulationObject = null;
            SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
            // For a wrapper with a simulation object, the traversal evaluates against that object,
            // and an empty name falls back to the "Class" descriptor's name, so a descriptor named
            // ClassFrigate selects the mapping ClassFrigate.
            if (simulationObjectWrapper != null && simulationObjectWrapper.SimulationObject != null)
            {
                simulationObject = simulationObjectWrapper.SimulationObject;
                if (string.IsNullOrEmpty(mappingName))
                {
                    SimulationDescriptor descriptorFromType = simulationObjectWrapper.GetDescriptorFromType("Class");
                    if (descriptorFromType == null)
                    {
                        return null;
                    }
                    mappingName = descriptorFromType.Name;
                }
            }
            Cyrotor.Unity.View.Mapping.Xml.XmlMapping xmlMapping = null;
            if (this.xmlMappingDatabase.TryGetValue(mappingName, out xmlMapping))
            {
                this.traversal.SimulationObject = simulationObject;
                // No path list and false here, as opposed to FillAssetPath, which collects paths
                // instead of producing an object.
                this.traversal.Traverse(xmlMapping.Nodes, context, null, false);
                if (this.traversal.GameObject != null)
                {
                    return this.traversal.GameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Runs the named mapping under the current policy and, when the result is a GameObject,
    /// applies the remapping definition whose name the pre hook left behind.
    /// </summary>
    public object InstantiateOrGetObject(string mappingName, SimulationObject simulationObject = null, InterpreterContext context = null)
    {
        Cyrotor.Unity.View.Mapping.Xml.XmlMapping xmlMapping = null;
        this.lastInstanciedAssetPath = string.Empty;
        this.lastInstanciedAssetName = string.Empty;
        // An unknown mapping name yields null, with the last asset path and name left empty.
        if (this.xmlMappingDatabase.TryGetValue(mappingName, out xmlMapping))
        {
            this.traversal.SimulationObject = simulationObject;
            this.traversal.Traverse(xmlMapping.Nodes, context, null, false);           
			
            if (this.traversal.GameObject != null)
            {				
                GameObject instance = this.traversal.GameObject as GameObject;
                if (instance != null)
                {
                    // lastPreHookRemappingDefinition holds what GameObjectAddIn_PreHook last
                    // stored, which is why remapping runs only after Traverse.
                    this.TryRemapObject(instance, this.lastPreHookRemappingDefinition);
				}
                return this.traversal.GameObject;
            }		
        }
        return null;
    }

    /// <summary>
    /// Applies a remapping definition's loaded textures to the shared materials of every
    /// SkinnedMeshRenderer under gameObject, inactive children included. Returns false only when
    /// there is no remapping database or no definition of that name, and true otherwise, even if no
    /// material matched.
    /// </summary>
    public bool TryRemapObject(GameObject gameObject, string remappingName)
    {
        if (this.remappingDatabase == null)
        {
            return false;
        }
        // Strips folders and extension and upper-cases, so "Units/Hull_A.prefab" becomes "HULL_A".
        remappingName = System.IO.Path.GetFileNameWithoutExtension(remappingName).ToUpper();
        RemappingDefinition remappingDefinition;
        if (!this.remappingDatabase.TryGetValue(remappingName, out remappingDefinition))
        {
            return false;
        }
		
        SkinnedMeshRenderer[] renderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		

        if (renderers == null)
        {
            return false;
        }
        for (int rendererIndex = 0; rendererIndex < renderers.Length; rendererIndex++)
        {
            for (int materialIndex = 0; materialIndex < renderers[rendererIndex].sharedMaterials.Length; materialIndex++) 
            {
                for (int remappingMaterialIndex = 0; remappingMaterialIndex < remappingDefinition.MaterialData.Length; remappingMaterialIndex++)
                {
                    RemappingDefinition.MaterialDataDefinition materialData = remappingDefinition.MaterialData[remappingMaterialIndex];
                    // Renderer materials are matched to MaterialData entries by exact name; the
                    // break below means only the first matching entry is applied.
                    if (renderers[rendererIndex].sharedMaterials[materialIndex].name != materialData.MaterialName)
                    {
                        continue;
                    }
                    for (int propertyIndex = 0; propertyIndex < materialData.MaterialProperties.Length; propertyIndex++)
                    {
                        RemappingDefinition.MaterialPropertyDefinition materialProperty = materialData.MaterialProperties[propertyIndex];
                        // Properties whose texture Load has not loaded are skipped.
                        if (materialProperty.Texture == null)
                        {
                            continue;
                        }
                        if (!renderers[rendererIndex].sharedMaterials[materialIndex].HasProperty(materialProperty.PropertyName))
                        {
                            Diagnostics.LogWarning("Material (name: '{0}') has no property (name: '{1}').", renderers[rendererIndex].sharedMaterials[materialIndex].name, materialProperty.PropertyName);
                        }
                        else
                        {
                            // This writes to the shared material, so every renderer using that
                            // material sees the new texture.
                            renderers[rendererIndex].sharedMaterials[materialIndex].SetTexture(materialProperty.PropertyName, materialProperty.Texture);
                        }
                    }
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Records the path and name of each non-null object the add-in produced, and returns false in
    /// both cases.
    /// </summary>
    private bool GameObjectAddIn_PostHook(string path, object gameObject, string name, bool instanciated)
    {
        if (gameObject != null)
        {
            this.lastInstanciedAssetPath = path;
            this.lastInstanciedAssetName = name;
        }
        return false;
    }

    /// <summary>
    /// Runs before the add-in loads a path and may rewrite it. A restricted downloadable-content
    /// path whose downloader layer is not installed is replaced by the returned URL, and true is
    /// returned. Otherwise the upper-cased last path segment picks a remapping definition:
    /// "Fleet/Ships/Frigate" gives "FRIGATE". That name is stored for later remapping, the
    /// definition's RetargetPath replaces the path if set, and false is returned.
    /// </summary>
    private bool GameObjectAddIn_PreHook(ref string path)
    {
        bool downloaderLayerInstalled;
        string url;
        IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
        if (service.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Mapping, path, out downloaderLayerInstalled, out url) && !downloaderLayerInstalled && !string.IsNullOrEmpty(url))
        {
            path = url;
            return true;
        }
        // Cleared before the lookup so an unmatched path leaves no earlier definition name behind.
        this.lastPreHookRemappingDefinition = string.Empty;
        if (this.remappingDatabase != null)
        {
            int lastIndexOfSlash = path.LastIndexOf('/');
            string definitionName;
            if (lastIndexOfSlash == -1)
            {
                definitionName = path.ToUpper();
            }
            else
            {
                definitionName = path.Substring(lastIndexOfSlash + 1, path.Length - lastIndexOfSlash - 1).ToUpper();
            }
            RemappingDefinition remappingDefinition;
            if (this.remappingDatabase.TryGetValue(definitionName, out remappingDefinition))
            {
                this.lastPreHookRemappingDefinition = definitionName;
                if (!string.IsNullOrEmpty(remappingDefinition.RetargetPath))
                {
                    path = remappingDefinition.RetargetPath;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Looks for fileName in the runtime modules from last to first. Each module resolves it inside
    /// its ResourcesFolder, or through the framework's full-path lookup if it has none. The first
    /// file that loads as a texture is returned; load errors are logged and the search continues,
    /// and null comes back if none succeed.
    /// </summary>
    private Texture2D GetTextureFromFileName(string fileName)
    {
        for (int i = this.runtimeService.Runtime.RuntimeModules.Count - 1; i >= 0; i--)
        {
            string fullPath = fileName;
            if (this.runtimeService.Runtime.RuntimeModules[i].ResourcesFolder == null)
            {
                fullPath = Cyrotor.Unity.Framework.Path.GetFullPath(fileName);
            }
            else
            {
                fullPath = System.IO.Path.Combine(this.runtimeService.Runtime.RuntimeModules[i].ResourcesFolder.FullName, fileName);
            }
            if (File.Exists(fullPath))
            {
                Uri uri = new Uri(fullPath);
                WWW www = new WWW(uri.AbsoluteUri);
                // Busy-waits on the WWW request, so this call blocks the calling thread until the
                // file has loaded.
                while (!www.isDone)
                {
                    Thread.Sleep(0);
                }
                if (!string.IsNullOrEmpty(www.error))
                {
                    Diagnostics.LogWarning("Failed to load texture asset from file '{0}'.", uri);
                    Diagnostics.LogWarning(www.error);
                }
                else
                {
                    Texture2D texture2D = www.texture;
                    if (texture2D != null)
                    {
                        return texture2D;
                    }
                }
            }
        }
        return null;
    }
}
