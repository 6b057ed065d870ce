/*
 * Exports a selected prefab or material for modding: texture PNGs, an XML remapping template and,
 * for prefabs, a COLLADA .dae mesh, all under a Resources Export folder in the game directory.
 * SelectResource collects textures (and, for materials, colour properties) into shared tables that
 * also drive the material list rows. An export button stores a mode, may ask before overwriting,
 * then runs StartExport as a coroutine, which encodes every texture and bakes the mesh data before
 * registering the panel as a scheduler job. Run then writes the files for that mode. Every stage
 * reports progress through lastMessage, which Refresh copies into the result label.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Cyrotor;
using Cyrotor.AI.Common.Threading;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

/// <summary>
/// Acts as both the GUI panel and the scheduler job that writes the files: StartExport registers it
/// once preparation ends, Run does the writing, and OnJobFinished removes the registration.
/// </summary>
public class ResourceExportPanel : GuiPanel, IJob
{
    /// <summary>
    /// Texture properties looked up on prefab materials, both when listing textures in
    /// FillAllObjectTextures and when MeshExportData builds TexturesByMaterial.
    /// </summary>
    public static readonly StaticString MeshMaterialPropertiesRegistryKey = (StaticString)"Miscellaneous/MeshMaterialProperties";

    /// <summary>
    /// Texture properties read from a selected material in FillAllMaterialTexturesAndColors; only
    /// textures bound under these are listed and exported.
    /// </summary>
    public static readonly StaticString PlanetMaterialPropertiesRegistryKey = (StaticString)"Miscellaneous/PlanetMaterialProperties";

    /// <summary>
    /// Colour properties copied from a selected material into the ColorReplacement entries of the
    /// planet remapping XML.
    /// </summary>
    public static readonly StaticString PlanetMaterialColorsRegistryKey = (StaticString)"Miscellaneous/PlanetMaterialColors";

    /// <summary>
    /// Size tokens that ExportPlanetRemappingXML looks for inside texture names to list the larger
    /// variants; the default lists them in ascending order, which that search relies on.
    /// </summary>
    public static readonly StaticString PlanetTextureSizesRegistryKey = (StaticString)"Miscellaneous/PlanetTextureSizes";

    /// <summary>
    /// Formats a position or normal as three space-separated numbers; always used with the
    /// invariant culture so COLLADA float arrays get a dot as decimal separator.
    /// </summary>
    public static readonly string ThreeParametersFormat = "{0} {1} {2}";

    /// <summary>
    /// UV counterpart of ThreeParametersFormat, two numbers per vertex.
    /// </summary>
    public static readonly string TwoParametersFormat = "{0} {1}";

    /// <summary>
    /// Written between entries of every COLLADA number list, never after the last entry.
    /// </summary>
    public static readonly char Separator = ' ';

    /// <summary>
    /// Owning screen; StartExport and Run set its Dirty flag whenever ExportInProgress changes.
    /// </summary>
    public ResourcesExportScreen ResourcesExportScreen;

    /// <summary>
    /// Row template passed to ReserveChildren, which is asked for one row per material name.
    /// </summary>
    public Transform ResourceMaterialPrefab;

    public AgeTransform ResourceMaterialsTable;

    /// <summary>
    /// Shown once SelectResource has a selection; OnBeginShow hides it again, and
    /// NoResourceSelectedGroup is always toggled the opposite way.
    /// </summary>
    public AgeTransform SelectedResourceGroup;

    public AgeTransform NoResourceSelectedGroup;

    public AgePrimitiveLabel SelectedResourceNameLabel;

    public AgePrimitiveLabel SelectedResourceDetailsLabel;

    /// <summary>
    /// Refresh copies lastMessage here, so all preparation, progress, success and failure text ends
    /// up in this one label.
    /// </summary>
    public AgePrimitiveLabel ExportResultLabel;

    /// <summary>
    /// Hidden when a selection or export starts; Refresh shows it according to displayOpenButton,
    /// which is set after a file is written.
    /// </summary>
    public AgeTransform OpenExportFolderButton;

    /// <summary>
    /// Enabled only for prefab selections, since only they have mesh data for the COLLADA export.
    /// </summary>
    public AgeTransform ExportAllButton;

    /// <summary>
    /// Done while idle; StartExport sets Running just before registering the job and Run sets Done
    /// at its end. SelectResource does nothing unless it is Done.
    /// </summary>
    public JobScheduler.JobState CurrentJobState { get; set; }

    /// <summary>
    /// True from the start of StartExport until Run finishes normally.
    /// </summary>
    public bool ExportInProgress { get; private set; }

    private UnityEngine.Object selectedResource;

    /// <summary>
    /// Cached at selection because it names the resource folder, the .dae file and the remapping
    /// definitions.
    /// </summary>
    private string selectedResourceName;

    /// <summary>
    /// Shared by every export stage: each distinct texture name maps to one ResourceTexture, so a
    /// texture is encoded once and written once per export however many materials use it.
    /// </summary>
    private Dictionary<string, ResourceTexture> texturesByTextureName = new Dictionary<string, ResourceTexture>();

    /// <summary>
    /// Material name to its textures, used to fill the material rows; the same ResourceTexture can
    /// appear under several materials.
    /// </summary>
    private Dictionary<string, List<ResourceTexture>> texturesByMaterialName = new Dictionary<string, List<ResourceTexture>>();

    /// <summary>
    /// Colour properties of a selected material, written only into the planet remapping XML;
    /// cleared when a prefab is selected.
    /// </summary>
    private List<ColorData> materialColorDatas = new List<ColorData>();

    private string[] prefabMaterialProperties;

    private string[] planetMaterialProperties;

    private string[] planetMaterialColors;

    private string[] planetTextureSizes;

    /// <summary>
    /// Export root created in Load; each resource exports into a subfolder named after it.
    /// </summary>
    private string destinationDirectory;

    /// <summary>
    /// Folder of the latest export, opened by OnOpenFolderCb; it is the export root until
    /// BuildExportPathsAndDirectories first sets it.
    /// </summary>
    private string lastExportDirectory;

    /// <summary>
    /// Where texture PNGs go: a Resources/Textures subfolder for prefabs, the resource folder
    /// itself for materials.
    /// </summary>
    private string lastTexturesExportDirectory;

    /// <summary>
    /// Stored by the button callbacks before any overwrite prompt and read later by Run, after
    /// preparation.
    /// </summary>
    private ExportMode mode;

    /// <summary>
    /// Progress or result text; stages overwrite it in turn and Refresh shows the latest value.
    /// </summary>
    private string lastMessage;

    /// <summary>
    /// Set true after a remapping XML, texture set or .dae is written; Refresh applies it to
    /// OpenExportFolderButton.
    /// </summary>
    private bool displayOpenButton;

    /// <summary>
    /// Built for prefab selections and null for materials; StartExport uses the null to skip mesh
    /// preparation.
    /// </summary>
    private MeshExportData meshExportData;

    /// <summary>
    /// Set by the Alternative answer of the overwrite prompt; once true, later exports skip the
    /// prompt, and nothing here sets it back.
    /// </summary>
    private bool alwaysOverwriteFiles;

    /// <summary>
    /// Undoes the registration made at the end of StartExport, so each export registers the panel
    /// anew.
    /// </summary>
    public void OnJobFinished()
    {
        IJobSchedulerService jobSchedulerService = Services.GetService<IJobSchedulerService>();
        Gui.AssertNotNull(jobSchedulerService);
        jobSchedulerService.UnregisterJob(this);
    }

    /// <summary>
    /// Performs the writing that StartExport prepared. Both texture modes call ExportTextures,
    /// which picks the prefab or planet remapping XML from the selection's type; the mesh mode
    /// writes the remapping XML, the textures and the .dae through ExportPrefabToCollada.
    /// </summary>
    public JobScheduler.JobState Run()
    {
        switch (mode)
        {
            case ExportMode.ExportMaterialTexture:
                ExportTextures();
                break;
            case ExportMode.ExportPrefabTextures:
                ExportTextures();
                break;
            case ExportMode.ExportPrefabTexturesAndMesh:
                {
                    // Only OnExportAllCb sets this mode, and its button is enabled only for
                    // prefabs, so the cast is expected to succeed.
                    GameObject gameObject = selectedResource as GameObject;
                    Gui.AssertNotNull(gameObject);
                    ExportPrefabToCollada(gameObject);
                    break;
                }
        }
        // Reached only when the export returns without throwing; the panel then goes back to idle
        // and the screen is flagged for a redraw.
        ExportInProgress = false;
        ResourcesExportScreen.Dirty = true;
        CurrentJobState = JobScheduler.JobState.Done;
        return CurrentJobState;
    }

    /// <summary>
    /// Resolves and creates the export root, then reads the four property lists from the registry,
    /// with the string after each key passed as the default.
    /// </summary>
    public override void Load()
    {
        base.Load();
        // The export root is a Resources Export folder under the game directory, created if
        // missing; every export writes below it.
        destinationDirectory = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.GameDirectory, "Resources Export");
        DirectoryInfo directoryInfo = new DirectoryInfo(destinationDirectory);
        if (!directoryInfo.Exists)
        {
            directoryInfo.Create();
        }
        lastExportDirectory = destinationDirectory;
        // Only texture properties in this list are collected for prefabs, so a texture bound under
        // any other property is neither listed nor exported.
        prefabMaterialProperties = Runtime.Registry.GetArrayValue<string>(MeshMaterialPropertiesRegistryKey, "_MainTex");
        planetMaterialProperties = Runtime.Registry.GetArrayValue<string>(PlanetMaterialPropertiesRegistryKey, "_Diffuse");
        planetMaterialColors = Runtime.Registry.GetArrayValue<string>(PlanetMaterialColorsRegistryKey, "_AtmosphereColor");
        planetTextureSizes = Runtime.Registry.GetArrayValue<string>(PlanetTextureSizesRegistryKey, "128;256;512;1024;2048;4096");
        // Marks the panel idle so SelectResource accepts the first selection.
        CurrentJobState = JobScheduler.JobState.Done;
    }

    /// <summary>
    /// Drops the prefab and planet texture property arrays; the fill methods read them, so Load
    /// must run again before the next selection.
    /// </summary>
    public override void Unload()
    {
        base.Unload();
        prefabMaterialProperties = null;
        planetMaterialProperties = null;
    }

    /// <summary>
    /// Records the selection and rebuilds the texture tables and material rows. A GameObject gets a
    /// new MeshExportData plus submesh, vertex and triangle counts; anything else is asserted to be
    /// a Material and gets its shader name and texture and colour counts.
    /// </summary>
    public void SelectResource(UnityEngine.Object resource)
    {
        // Ignored while an export job is registered, because Run reads the tables this method
        // rebuilds.
        if (CurrentJobState != JobScheduler.JobState.Done)
        {
            return;
        }
        selectedResource = resource;
        selectedResourceName = resource.name;
        SelectedResourceNameLabel.Text = resource.name;
        GameObject gameObject = resource as GameObject;
        if (gameObject != null)
        {
            // A fresh MeshExportData is unprepared, so mesh data is baked again on the next export
            // rather than reused from an earlier selection.
            meshExportData = new MeshExportData(gameObject);
            // Colours apply only to material selections, so any left over from a previous material
            // are dropped here.
            materialColorDatas.Clear();
            FillAllObjectTextures(gameObject, texturesByTextureName, texturesByMaterialName, out var submeshCount, out var vertexCount, out var triangleCount);
            ExportAllButton.Enable = true;
            SelectedResourceDetailsLabel.Text = Gui.Localize("%ResourcesExportScreenPrefabDetailsFormat", submeshCount, vertexCount, triangleCount);
        }
        else
        {
            meshExportData = null;
            Material material = resource as Material;
            Gui.AssertNotNull(material);
            FillAllMaterialTexturesAndColors(material, texturesByTextureName, texturesByMaterialName, materialColorDatas, out var shaderName, out var texturesCount, out var colorsCount);
            ExportAllButton.Enable = false;
            SelectedResourceDetailsLabel.Text = Gui.Localize("%ResourcesExportScreenMaterialDetailsFormat", shaderName, texturesCount, colorsCount);
        }
        // One row per material name; each row receives its material name and texture list through
        // RefreshSelectedResourceTexture.
        ResourceMaterialsTable.ReserveChildren(texturesByMaterialName.Count, ResourceMaterialPrefab, "ResourceExportMaterialItem");
        ResourceMaterialsTable.RefreshChildrenIDictionary(texturesByMaterialName, RefreshSelectedResourceTexture);
        ResourceMaterialsTable.ArrangeChildren();
        SelectedResourceGroup.Visible = true;
        NoResourceSelectedGroup.Visible = false;
        // A new selection hides the previous export's folder button and clears its result text.
        OpenExportFolderButton.Visible = false;
        ExportResultLabel.Text = string.Empty;
    }

    /// <summary>
    /// Pushes the latest lastMessage and folder-button state to the widgets; the export code only
    /// changes those fields and sets Dirty.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();
        ExportResultLabel.Text = lastMessage;
        OpenExportFolderButton.Visible = displayOpenButton;
    }

    /// <summary>
    /// Each time the panel opens it starts on the no-selection view until SelectResource is called.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        SelectedResourceGroup.Visible = false;
        NoResourceSelectedGroup.Visible = true;
    }

    /// <summary>
    /// Clears the selection and material rows and unregisters the job, so no export registered
    /// earlier stays registered after the panel hides.
    /// </summary>
    protected override void OnEndHide()
    {
        base.OnEndHide();
        selectedResource = null;
        ResourceMaterialsTable.DestroyAllChildren();
        IJobSchedulerService jobSchedulerService = Services.GetService<IJobSchedulerService>();
        Gui.AssertNotNull(jobSchedulerService);
        jobSchedulerService.UnregisterJob(this);
    }

    /// <summary>
    /// Per-row callback from RefreshChildrenIDictionary; a row without a ResourceExportMaterialItem
    /// component is left unchanged.
    /// </summary>
    private void RefreshSelectedResourceTexture(AgeTransform child, KeyValuePair<string, List<ResourceTexture>> kvp, int index)
    {
        ResourceExportMaterialItem component = child.GetComponent<ResourceExportMaterialItem>();
        if (component != null)
        {
            component.Refresh(kvp.Key, kvp.Value);
        }
    }

    /// <summary>
    /// Coroutine that prepares an export: encodes each collected texture to PNG bytes in turn,
    /// bakes the prefab mesh data when there is one, and only then hands the writing to the
    /// scheduler by registering this panel as a job. A texture that fails to encode stays
    /// unprepared and is skipped by the writers instead of stopping the export.
    /// </summary>
    private IEnumerator StartExport()
    {
        ExportInProgress = true;
        ResourcesExportScreen.Dirty = true;
        OpenExportFolderButton.Visible = false;
        // Zero-based, so the message for the first of 5 textures shows 0 of 5.
        int textureIndex = 0;
        using (Dictionary<string, ResourceTexture>.Enumerator textureEnumerator = texturesByTextureName.GetEnumerator())
        {
            while (textureEnumerator.MoveNext())
            {
                KeyValuePair<string, ResourceTexture> pair = textureEnumerator.Current;
                ResourceTexture resourceTexture = pair.Value;
                lastMessage = Gui.Localize("%TexturesExportPreparationDescription", new object[3]
                {
                    resourceTexture.TextureName,
                    textureIndex,
                    texturesByTextureName.Count
                });
                Dirty = true;
                // Each texture's preparation runs as a nested step; a texture prepared by an
                // earlier export ends at once and keeps its bytes.
                yield return resourceTexture.PrepareForExport();
                yield return null;
                textureIndex++;
            }
        }
        // Only prefab selections have mesh data; both prefab modes prepare it because
        // ExportRemappingXML needs it prepared, not just the mesh export.
        if (meshExportData != null)
        {
            lastMessage = "%ResourcesExportPreparationDescription";
            Dirty = true;
            yield return null;
            // Passes the prefab property list, so TexturesByMaterial uses the same properties as
            // the texture listing.
            yield return meshExportData.PrepareForExport(prefabMaterialProperties);
        }
        // Set before registering so SelectResource stays blocked from here until Run sets Done.
        CurrentJobState = JobScheduler.JobState.Running;
        IJobSchedulerService jobScheduler = Services.GetService<IJobSchedulerService>();
        Gui.AssertNotNull(jobScheduler);
        jobScheduler.RegisterJob(this);
    }

    /// <summary>
    /// Handler for exporting textures, remapping XML and the .dae mesh together. The mode is stored
    /// before any prompt because OnConfirmExportOverwrite starts the export without knowing which
    /// button was used.
    /// </summary>
    private void OnExportAllCb(GameObject obj = null)
    {
        mode = ExportMode.ExportPrefabTexturesAndMesh;
        string path = System.IO.Path.Combine(destinationDirectory, selectedResourceName);
        // Asks only when the resource's folder already exists and Always has not been chosen; the
        // answer is handled in OnConfirmExportOverwrite.
        if (!alwaysOverwriteFiles && Directory.Exists(path))
        {
            Gui.GuiService.ShowMessage("%ResourceExportOverwriteFilesConfirmation", MessageBoxType.IMPORTANT, OnConfirmExportOverwrite, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", "%ResourceExportOverwriteFilesAlways");
        }
        else
        {
            UnityCoroutine.StartCoroutine(this, StartExport(), CoroutineExceptionHandler);
        }
    }

    private void OnExportTexturesCb(GameObject obj = null)
    {
        // Material selections export textures with the planet remapping XML; prefab selections
        // export textures with the prefab remapping XML but no mesh.
        mode = ((!(selectedResource is GameObject)) ? ExportMode.ExportMaterialTexture : ExportMode.ExportPrefabTextures);
        string path = System.IO.Path.Combine(destinationDirectory, selectedResourceName);
        if (!alwaysOverwriteFiles && Directory.Exists(path))
        {
            Gui.GuiService.ShowMessage("%ResourceExportOverwriteFilesConfirmation", MessageBoxType.IMPORTANT, OnConfirmExportOverwrite, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", "%ResourceExportOverwriteFilesAlways");
        }
        else
        {
            UnityCoroutine.StartCoroutine(this, StartExport(), CoroutineExceptionHandler);
        }
    }

    /// <summary>
    /// Alternative means always overwrite: it sets the flag and exports. Ok exports this once; any
    /// other answer starts nothing and leaves the mode set.
    /// </summary>
    private void OnConfirmExportOverwrite(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Alternative)
        {
            alwaysOverwriteFiles = true;
        }
        if (e.Result == MessageBoxResult.Alternative || e.Result == MessageBoxResult.Ok)
        {
            UnityCoroutine.StartCoroutine(this, StartExport(), CoroutineExceptionHandler);
        }
    }

    /// <summary>
    /// Hands the folder of the latest export, or the export root if nothing has been exported yet,
    /// to Process.Start.
    /// </summary>
    private void OnOpenFolderCb(GameObject obj = null)
    {
        Process.Start(lastExportDirectory);
    }

    /// <summary>
    /// Writes the remapping XML that matches the selection, then the PNG of every prepared texture
    /// into lastTexturesExportDirectory, updating the progress text per texture.
    /// </summary>
    private void ExportTextures()
    {
        // Must run first: it creates the resource folder and sets lastExportDirectory and
        // lastTexturesExportDirectory, which both XML writers and ResourceTexture.Export use.
        BuildExportPathsAndDirectories();
        GameObject gameObject = selectedResource as GameObject;
        if (gameObject != null)
        {
            // Prefab selections always have meshExportData, prepared by StartExport, which this
            // writer asserts and requires.
            ExportRemappingXML(gameObject);
        }
        else
        {
            Material material = selectedResource as Material;
            if (material != null)
            {
                ExportPlanetRemappingXML(material);
            }
        }
        int exportedCount = 0;
        foreach (KeyValuePair<string, ResourceTexture> textures in texturesByTextureName)
        {
            ResourceTexture value = textures.Value;
            // Textures whose preparation failed are skipped, and exportedCount counts only the
            // exported ones.
            if (value.IsPrepared)
            {
                lastMessage = Gui.Localize("%TexturesExportInProgressDescription", value.TextureName, exportedCount, texturesByTextureName.Count);
                Dirty = true;
                value.Export(lastTexturesExportDirectory);
                exportedCount++;
            }
        }
        // The success message replaces whatever the XML writer left in lastMessage and names the
        // resource folder, not the textures subfolder.
        lastMessage = Gui.Localize("%TexturesExportSuccessfulDescription", lastExportDirectory);
        displayOpenButton = true;
        Dirty = true;
    }

    /// <summary>
    /// Writes the prefab as one COLLADA 1.4.1 document named after the resource, after the
    /// remapping XML, writing each prepared texture's PNG on the way. Element ids are built from
    /// renderer and material names plus fixed suffixes, and later sections refer back to them with
    /// # links, so a suffix changed in one place breaks those references.
    /// </summary>
    private void ExportPrefabToCollada(GameObject prefab)
    {
        Gui.AssertNotNull(meshExportData);
        // Without baked data there is nothing to write: the failure message is set and no folder
        // or file is created.
        if (!meshExportData.IsPrepared)
        {
            lastMessage = "%ResourcesExportFailedDescription";
            Dirty = true;
            return;
        }
        lastMessage = "%ResourcesExportProgressStartingDescription";
        Dirty = true;
        BuildExportPathsAndDirectories();
        // Writes Remapping.xml into the same folder as the .dae, from the same mesh data.
        ExportRemappingXML(prefab);
        string path = System.IO.Path.Combine(lastExportDirectory, selectedResourceName);
        // Ship becomes Ship.dae; a resource name holding a dot, such as Ship.v2, has its last dot
        // part replaced and also becomes Ship.dae.
        path = System.IO.Path.ChangeExtension(path, ".dae");
        using Stream stream = File.Create(path);
        // Unlike the remapping XML, the declaration is kept, so the .dae starts with an XML
        // declaration; UTF-8 with two-space indent.
        XmlWriterSettings settings = new XmlWriterSettings
        {
            Encoding = Encoding.UTF8,
            Indent = true,
            IndentChars = "  ",
            NewLineChars = "\r\n",
            NewLineHandling = NewLineHandling.Replace,
            OmitXmlDeclaration = false
        };
        // One builder reused for every number list below; each list resets its Length to 0 before
        // filling it.
        StringBuilder stringBuilder = new StringBuilder();
        using (XmlWriter xmlWriter = XmlWriter.Create(stream, settings))
        {
            xmlWriter.WriteStartDocument();
            // Root element in the COLLADA schema namespace; every later element is written inside
            // it until the final WriteEndElement.
            xmlWriter.WriteStartElement("COLLADA", "http://www.collada.org/2005/11/COLLADASchema");
            xmlWriter.WriteAttributeString("version", "1.4.1");
            xmlWriter.WriteStartElement("asset");
            xmlWriter.WriteStartElement("contributor");
            xmlWriter.WriteElementString("authoring_tool", "Exported by Endless Space 2 for modding purposes.");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteElementString("created", DateTime.Now.ToString());
            xmlWriter.WriteStartElement("unit");
            xmlWriter.WriteAttributeString("meter", "1.00");
            xmlWriter.WriteAttributeString("name", "meters");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteElementString("up_axis", "Z_UP");
            xmlWriter.WriteEndElement();
            lastMessage = "%ResourcesExportProgressTexturesDescription";
            Dirty = true;
            // One image per prepared texture; the PNG is written here as a side effect, and
            // init_from gives its path relative to the export folder.
            xmlWriter.WriteStartElement("library_images");
            foreach (KeyValuePair<string, ResourceTexture> textureEntry in texturesByTextureName)
            {
                ResourceTexture resourceTexture = textureEntry.Value;
                if (resourceTexture.IsPrepared)
                {
                    string exportedTexturePath = resourceTexture.Export(lastTexturesExportDirectory);
                    // Joins Resources, Textures and the returned file name with the platform
                    // separator, so Hull.png becomes Resources/Textures/Hull.png, matching where
                    // BuildExportPathsAndDirectories put the file.
                    string relativeTexturePath = System.IO.Path.Combine("Textures", exportedTexturePath);
                    relativeTexturePath = System.IO.Path.Combine("Resources", relativeTexturePath);
                    xmlWriter.WriteStartElement("image");
                    // The image id is the texture name, the same string the effects below use as
                    // the surface init_from when a material's main texture was collected here.
                    xmlWriter.WriteAttributeString("id", resourceTexture.TextureName);
                    xmlWriter.WriteAttributeString("name", resourceTexture.TextureName);
                    xmlWriter.WriteElementString("init_from", relativeTexturePath);
                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();
            lastMessage = "%ResourcesExportProgressMaterialsDescription";
            Dirty = true;
            // Only materials with a main texture are walked, since the loop reads
            // MainTexturesByMaterial; each id ends in -sharedmaterial and links to the effect with
            // the extra -effect suffix.
            xmlWriter.WriteStartElement("library_materials");
            foreach (string key in meshExportData.MainTexturesByMaterial.Keys)
            {
                xmlWriter.WriteStartElement("material");
                xmlWriter.WriteAttributeString("id", key + "-sharedmaterial");
                xmlWriter.WriteAttributeString("name", key + "-sharedmaterial");
                xmlWriter.WriteStartElement("instance_effect");
                xmlWriter.WriteAttributeString("url", "#" + key + "-sharedmaterial-effect");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
            lastMessage = "%ResourcesExportProgressEffectsDescription";
            Dirty = true;
            // Each effect is a Lambert shader whose diffuse samples the main texture: a surface
            // param wraps the image, a sampler param wraps the surface, and the diffuse texture
            // reads the sampler through the UVSET0 coordinate set that library_nodes binds.
            xmlWriter.WriteStartElement("library_effects");
            foreach (KeyValuePair<string, string> mainTexturesByMaterial in meshExportData.MainTexturesByMaterial)
            {
                string materialName = mainTexturesByMaterial.Key;
                string value = mainTexturesByMaterial.Value;
                xmlWriter.WriteStartElement("effect");
                xmlWriter.WriteAttributeString("id", materialName + "-sharedmaterial-effect");
                xmlWriter.WriteStartElement("profile_COMMON");
                xmlWriter.WriteStartElement("newparam");
                xmlWriter.WriteAttributeString("sid", value + "-surface");
                xmlWriter.WriteStartElement("surface");
                xmlWriter.WriteAttributeString("type", "2D");
                xmlWriter.WriteElementString("init_from", value);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("newparam");
                xmlWriter.WriteAttributeString("sid", value + "-sampler");
                xmlWriter.WriteStartElement("sampler2D");
                xmlWriter.WriteElementString("source", value + "-surface");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("technique");
                xmlWriter.WriteAttributeString("sid", "COMMON");
                xmlWriter.WriteStartElement("lambert");
                xmlWriter.WriteStartElement("diffuse");
                xmlWriter.WriteStartElement("texture");
                xmlWriter.WriteAttributeString("texture", value + "-sampler");
                xmlWriter.WriteAttributeString("texcoord", "UVSET0");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
            lastMessage = "%ResourcesExportProgressGeometryDescription";
            Dirty = true;
            // One geometry per renderer kept after baking, with positions, normals and UVs as
            // separate sources and one triangles block per material.
            xmlWriter.WriteStartElement("library_geometries");
            for (int i = 0; i < meshExportData.RendererNames.Count; i++)
            {
                string rendererName = meshExportData.RendererNames[i];
                Vector3[] vertices = meshExportData.VerticesByRendererName[rendererName];
                Vector3[] normals = meshExportData.NormalsByRendererName[rendererName];
                Vector2[] uVs = meshExportData.UVsByRendererName[rendererName];
                xmlWriter.WriteStartElement("geometry");
                xmlWriter.WriteAttributeString("id", rendererName + "-mesh");
                xmlWriter.WriteAttributeString("name", rendererName);
                xmlWriter.WriteStartElement("mesh");
                // Normals and UVs are read with this same count, so both arrays must have at least
                // one entry per vertex.
                int vertexCount = vertices.Length;
                int lastVertexIndex = vertexCount - 1;
                Gui.Assert(vertexCount > 0, "Invalid mesh vertexCount");
                lastMessage = Gui.Localize("%ResourcesExportProgressVerticesDescription", 0, vertexCount);
                Dirty = true;
                xmlWriter.WriteStartElement("source");
                xmlWriter.WriteAttributeString("id", rendererName + "-mesh-positions");
                xmlWriter.WriteStartElement("float_array");
                xmlWriter.WriteAttributeString("id", rendererName + "-mesh-positions-array");
                // Three floats per vertex: 1,000 vertices give a count of 3000, read back by the
                // accessor below with stride 3.
                xmlWriter.WriteAttributeString("count", (vertexCount * 3).ToString());
                // Progress is reported every 1024 items or every 1% for large meshes: 50,000
                // vertices give max(1024, 500) = 1024, while 500,000 give 5000. The counter counts
                // down and restarts when it reaches zero.
                int verticesUntilProgress = Math.Max(1024, vertexCount / 100);
                stringBuilder.Length = 0;
                for (int j = 0; j < vertexCount; j++)
                {
                    // The invariant culture keeps 0.5 written as 0.5 even on locales with a comma
                    // decimal separator, where it would otherwise come out as 0,5, which COLLADA
                    // cannot read as a float.
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ThreeParametersFormat, vertices[j].x, vertices[j].y, vertices[j].z);
                    if (j < lastVertexIndex)
                    {
                        stringBuilder.Append(Separator);
                    }
                    verticesUntilProgress--;
                    if (verticesUntilProgress <= 0)
                    {
                        verticesUntilProgress = Math.Max(1024, vertexCount / 100);
                        // Reports the zero-based index just written, so with the 1024 interval the
                        // first update shows 1023.
                        lastMessage = Gui.Localize("%ResourcesExportProgressVerticesDescription", j, vertexCount);
                        Dirty = true;
                    }
                }
                xmlWriter.WriteString(stringBuilder.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("technique_common");
                xmlWriter.WriteStartElement("accessor");
                xmlWriter.WriteAttributeString("source", rendererName + "-mesh-positions-array");
                xmlWriter.WriteAttributeString("count", vertexCount.ToString());
                xmlWriter.WriteAttributeString("stride", "3");
                xmlWriter.WriteStartElement("param");
                xmlWriter.WriteAttributeString("name", "X");
                xmlWriter.WriteAttributeString("type", "float");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("param");
                xmlWriter.WriteAttributeString("name", "Y");
                xmlWriter.WriteAttributeString("type", "float");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("param");
                xmlWriter.WriteAttributeString("name", "Z");
                xmlWriter.WriteAttributeString("type", "float");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                lastMessage = Gui.Localize("%ResourcesExportProgressNormalsDescription", 0, vertexCount);
                Dirty = true;
                xmlWriter.WriteStartElement("source");
                xmlWriter.WriteAttributeString("id", rendererName + "-mesh-normals");
                xmlWriter.WriteStartElement("float_array");
                xmlWriter.WriteAttributeString("id", rendererName + "-mesh-normals-array");
                xmlWriter.WriteAttributeString("count", (vertexCount * 3).ToString());
                int normalsUntilProgress = Math.Max(1024, vertexCount / 100);
                stringBuilder.Length = 0;
                for (int k = 0; k < vertexCount; k++)
                {
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ThreeParametersFormat, normals[k].x, normals[k].y, normals[k].z);
                    if (k < lastVertexIndex)
                    {
                        stringBuilder.Append(Separator);
                    }
                    normalsUntilProgress--;
                    if (normalsUntilProgress <= 0)
                    {
                        normalsUntilProgress = Math.Max(1024, vertexCount / 100);
                        lastMessage = Gui.Localize("%ResourcesExportProgressNormalsDescription", k, vertexCount);
                        Dirty = true;
                    }
                }
                xmlWriter.WriteString(stringBuilder.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("technique_common");
                xmlWriter.WriteStartElement("accessor");
                xmlWriter.WriteAttributeString("source", rendererName + "-mesh-normals-array");
                xmlWriter.WriteAttributeString("count", vertexCount.ToString());
                xmlWriter.WriteAttributeString("stride", "3");
                xmlWriter.WriteStartElement("param");
                xmlWriter.WriteAttributeString("name", "X");
                xmlWriter.WriteAttributeString("type", "float");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("param");
                xmlWriter.WriteAttributeString("name", "Y");
                xmlWriter.WriteAttributeString("type", "float");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("param");
                xmlWriter.WriteAttributeString("name", "Z");
                xmlWriter.WriteAttributeString("type", "float");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                lastMessage = Gui.Localize("%ResourcesExportProgressUVMapsDescription", 0, vertexCount);
                Dirty = true;
                xmlWriter.WriteStartElement("source");
                xmlWriter.WriteAttributeString("id", rendererName + "-mesh-uvs");
                xmlWriter.WriteStartElement("float_array");
                xmlWriter.WriteAttributeString("id", rendererName + "-mesh-uvs-array");
                // Two floats per vertex for UVs, so 1,000 vertices give a count of 2000, read back
                // with stride 2.
                xmlWriter.WriteAttributeString("count", (vertexCount * 2).ToString());
                stringBuilder.Length = 0;
                int uvsUntilProgress = Math.Max(1024, vertexCount / 100);
                for (int l = 0; l < vertexCount; l++)
                {
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, TwoParametersFormat, uVs[l].x, uVs[l].y);
                    if (l < lastVertexIndex)
                    {
                        stringBuilder.Append(Separator);
                    }
                    uvsUntilProgress--;
                    if (uvsUntilProgress <= 0)
                    {
                        uvsUntilProgress = Math.Max(1024, vertexCount / 100);
                        lastMessage = Gui.Localize("%ResourcesExportProgressUVMapsDescription", l, vertexCount);
                        Dirty = true;
                    }
                }
                xmlWriter.WriteString(stringBuilder.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("technique_common");
                xmlWriter.WriteStartElement("accessor");
                xmlWriter.WriteAttributeString("source", rendererName + "-mesh-uvs-array");
                xmlWriter.WriteAttributeString("count", vertexCount.ToString());
                xmlWriter.WriteAttributeString("stride", "2");
                xmlWriter.WriteStartElement("param");
                xmlWriter.WriteAttributeString("name", "S");
                xmlWriter.WriteAttributeString("type", "float");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("param");
                xmlWriter.WriteAttributeString("name", "T");
                xmlWriter.WriteAttributeString("type", "float");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                // Groups positions and normals under one vertices id, which the VERTEX input of
                // each triangles block refers to.
                xmlWriter.WriteStartElement("vertices");
                xmlWriter.WriteAttributeString("id", rendererName + "-mesh-vertices");
                xmlWriter.WriteStartElement("input");
                xmlWriter.WriteAttributeString("semantic", "POSITION");
                xmlWriter.WriteAttributeString("source", "#" + rendererName + "-mesh-positions");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("input");
                xmlWriter.WriteAttributeString("semantic", "NORMAL");
                xmlWriter.WriteAttributeString("source", "#" + rendererName + "-mesh-normals");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                // Resets the triangle progress text before the first submesh is written.
                lastMessage = Gui.Localize("%ResourcesExportProgressTrianglesDescription", 0, 0, 0, 0);
                Dirty = true;
                int submeshNumber = 0;
                // Keyed by material name, so each entry becomes one triangles block bound to that
                // material's -sharedmaterial symbol.
                Dictionary<string, int[]> dictionary = meshExportData.SubmeshesByRendererName[rendererName];
                foreach (KeyValuePair<string, int[]> item in dictionary)
                {
                    string submeshMaterialName = item.Key;
                    int[] triangleIndices = item.Value;
                    // One-based, so progress for the first block shows submesh 1 of the renderer's
                    // count.
                    submeshNumber++;
                    int indexCount = triangleIndices.Length;
                    int lastIndex = indexCount - 1;
                    Gui.Assert(indexCount > 0, "Invalid submesh vertexCount");
                    xmlWriter.WriteStartElement("triangles");
                    // The triangle count is the index count divided by three: 300 indices give
                    // 100.
                    xmlWriter.WriteAttributeString("count", (indexCount / 3).ToString());
                    xmlWriter.WriteAttributeString("material", submeshMaterialName + "-sharedmaterial");
                    // All three inputs use offset 0, so each index in the p list selects the
                    // position, normal and UV of the same vertex, one index per triangle corner.
                    xmlWriter.WriteStartElement("input");
                    xmlWriter.WriteAttributeString("semantic", "VERTEX");
                    xmlWriter.WriteAttributeString("source", "#" + rendererName + "-mesh-vertices");
                    xmlWriter.WriteAttributeString("offset", "0");
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("input");
                    xmlWriter.WriteAttributeString("semantic", "NORMAL");
                    xmlWriter.WriteAttributeString("source", "#" + rendererName + "-mesh-normals");
                    xmlWriter.WriteAttributeString("offset", "0");
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("input");
                    xmlWriter.WriteAttributeString("semantic", "TEXCOORD");
                    xmlWriter.WriteAttributeString("source", "#" + rendererName + "-mesh-uvs");
                    xmlWriter.WriteAttributeString("offset", "0");
                    xmlWriter.WriteAttributeString("set", "0");
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("p");
                    int indicesUntilProgress = Math.Max(1024, indexCount / 100);
                    stringBuilder.Length = 0;
                    for (int m = 0; m < indexCount; m++)
                    {
                        stringBuilder.Append(triangleIndices[m].ToString());
                        if (m < lastIndex)
                        {
                            stringBuilder.Append(Separator);
                        }
                        indicesUntilProgress--;
                        if (indicesUntilProgress <= 0)
                        {
                            indicesUntilProgress = Math.Max(1024, indexCount / 100);
                            lastMessage = Gui.Localize("%ResourcesExportProgressTrianglesDescription", m, indexCount, submeshNumber, dictionary.Count);
                            Dirty = true;
                        }
                    }
                    xmlWriter.WriteString(stringBuilder.ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
            lastMessage = "%ResourcesExportProgressSceneDescription";
            Dirty = true;
            // The scene instantiates the visual scene whose id is Root, written right after it.
            xmlWriter.WriteStartElement("scene");
            xmlWriter.WriteStartElement("instance_visual_scene");
            xmlWriter.WriteAttributeString("url", "#Root");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("library_visual_scenes");
            xmlWriter.WriteStartElement("visual_scene");
            xmlWriter.WriteAttributeString("id", "Root");
            // Each root node carries an identity matrix and instances its renderer's library node,
            // so the geometry keeps the baked positions with no extra transform.
            for (int n = 0; n < meshExportData.RendererNames.Count; n++)
            {
                string rootRendererName = meshExportData.RendererNames[n];
                xmlWriter.WriteStartElement("node");
                xmlWriter.WriteAttributeString("id", rootRendererName + "-rootnode");
                xmlWriter.WriteAttributeString("name", rootRendererName + "-rootnode");
                xmlWriter.WriteElementString("matrix", "1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1");
                xmlWriter.WriteStartElement("instance_node");
                xmlWriter.WriteAttributeString("url", "#" + rootRendererName + "-node");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            // Each library node instances its renderer's geometry and binds every material of that
            // renderer: symbol and target both use the -sharedmaterial id, and UVSET0 maps to
            // TEXCOORD set 0 so the effects sample the first UV set.
            xmlWriter.WriteStartElement("library_nodes");
            for (int rendererIndex = 0; rendererIndex < meshExportData.RendererNames.Count; rendererIndex++)
            {
                string nodeRendererName = meshExportData.RendererNames[rendererIndex];
                string meshName = meshExportData.MeshNamesByRendererName[nodeRendererName];
                List<string> nodeMaterialNames = meshExportData.MaterialNamesByRendererName[nodeRendererName];
                xmlWriter.WriteStartElement("node");
                xmlWriter.WriteAttributeString("id", nodeRendererName + "-node");
                xmlWriter.WriteAttributeString("name", nodeRendererName + "-node");
                xmlWriter.WriteStartElement("instance_geometry");
                xmlWriter.WriteAttributeString("url", "#" + nodeRendererName + "-mesh");
                xmlWriter.WriteStartElement("bind_material");
                xmlWriter.WriteStartElement("technique_common");
                for (int materialIndex = 0; materialIndex < nodeMaterialNames.Count; materialIndex++)
                {
                    string nodeMaterialName = nodeMaterialNames[materialIndex];
                    xmlWriter.WriteStartElement("instance_material");
                    xmlWriter.WriteAttributeString("symbol", nodeMaterialName + "-sharedmaterial");
                    xmlWriter.WriteAttributeString("target", "#" + nodeMaterialName + "-sharedmaterial");
                    xmlWriter.WriteStartElement("bind_vertex_input");
                    xmlWriter.WriteAttributeString("semantic", "UVSET0");
                    xmlWriter.WriteAttributeString("input_semantic", "TEXCOORD");
                    xmlWriter.WriteAttributeString("input_set", "0");
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
        }
        // The success message names only the .dae file and replaces the one left by the remapping
        // writer.
        string fileName = System.IO.Path.GetFileName(path);
        lastMessage = Gui.Localize("%ResourcesExportSuccessfulDescription", fileName);
        displayOpenButton = true;
        Dirty = true;
    }

    /// <summary>
    /// Rebuilds the texture tables for a prefab, releasing the previous selection's textures first.
    /// Inactive renderers count here, while MeshExportData bakes only active ones. Textures are
    /// keyed by name. A texture used by several materials is stored once but listed under each
    /// material, and textures that share a name collapse into the first one found. triangleCount
    /// counts triangles, three indices each: a mesh with 300 indices adds 100.
    /// </summary>
    private void FillAllObjectTextures(GameObject prefab, Dictionary<string, ResourceTexture> textures, Dictionary<string, List<ResourceTexture>> texturesByMaterialName, out int submeshCount, out int vertexCount, out int triangleCount)
    {
        foreach (KeyValuePair<string, ResourceTexture> texture in textures)
        {
            texture.Value.Release();
        }
        textures.Clear();
        texturesByMaterialName.Clear();
        submeshCount = 0;
        vertexCount = 0;
        triangleCount = 0;
        SkinnedMeshRenderer[] skinnedMeshRenderers = prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        if (skinnedMeshRenderers == null)
        {
            return;
        }
        for (int i = 0; i < skinnedMeshRenderers.Length; i++)
        {
            SkinnedMeshRenderer skinnedMeshRenderer = skinnedMeshRenderers[i];
            // Counts come from the shared mesh, not a baked copy, so they describe the stored
            // asset rather than a posed one.
            submeshCount += skinnedMeshRenderer.sharedMesh.subMeshCount;
            vertexCount += skinnedMeshRenderer.sharedMesh.vertexCount;
            triangleCount += skinnedMeshRenderer.sharedMesh.triangles.Length / 3;
            for (int j = 0; j < skinnedMeshRenderer.sharedMaterials.Length; j++)
            {
                Material material = skinnedMeshRenderer.sharedMaterials[j];
                // Materials used by several renderers share one list, and their textures are added
                // again for each renderer, so a list can hold the same texture more than once.
                if (!texturesByMaterialName.ContainsKey(material.name))
                {
                    texturesByMaterialName[material.name] = new List<ResourceTexture>();
                }
                List<ResourceTexture> materialTextures = texturesByMaterialName[material.name];
                for (int k = 0; k < prefabMaterialProperties.Length; k++)
                {
                    string texturePropertyName = prefabMaterialProperties[k];
                    // Properties the shader lacks and slots that are empty or not a Texture2D are
                    // skipped, so a material can end up with an empty list and still get a row.
                    if (!material.HasProperty(texturePropertyName))
                    {
                        continue;
                    }
                    Texture2D texture2D = material.GetTexture(texturePropertyName) as Texture2D;
                    if (texture2D == null)
                    {
                        continue;
                    }
                    if (!textures.TryGetValue(texture2D.name, out var value))
                    {
                        value = new ResourceTexture(texture2D, texturePropertyName);
                        textures.Add(texture2D.name, value);
                    }
                    materialTextures.Add(value);
                }
            }
        }
    }

    /// <summary>
    /// Material counterpart of FillAllObjectTextures: releases the previous textures, then collects
    /// this material's textures under the planet property list and its colours under the colour
    /// list. texturesCount counts distinct texture names, so two properties bound to the same
    /// texture count once; colorsCount counts each listed colour property the shader has.
    /// </summary>
    private void FillAllMaterialTexturesAndColors(Material material, Dictionary<string, ResourceTexture> textures, Dictionary<string, List<ResourceTexture>> texturesByMaterialName, List<ColorData> colors, out string shaderName, out int texturesCount, out int colorsCount)
    {
        foreach (KeyValuePair<string, ResourceTexture> texture in textures)
        {
            texture.Value.Release();
        }
        textures.Clear();
        texturesByMaterialName.Clear();
        colors.Clear();
        shaderName = material.shader.name;
        texturesCount = 0;
        colorsCount = 0;
        // The tables were just cleared, so this always creates the single list for this material.
        if (!texturesByMaterialName.ContainsKey(material.name))
        {
            texturesByMaterialName[material.name] = new List<ResourceTexture>();
        }
        List<ResourceTexture> materialTextures = texturesByMaterialName[material.name];
        for (int i = 0; i < planetMaterialProperties.Length; i++)
        {
            string texturePropertyName = planetMaterialProperties[i];
            if (!material.HasProperty(texturePropertyName))
            {
                continue;
            }
            Texture2D texture2D = material.GetTexture(texturePropertyName) as Texture2D;
            if (texture2D == null)
            {
                continue;
            }
            if (!textures.TryGetValue(texture2D.name, out var value))
            {
                value = new ResourceTexture(texture2D, texturePropertyName);
                textures.Add(texture2D.name, value);
                texturesCount++;
            }
            materialTextures.Add(value);
        }
        for (int j = 0; j < planetMaterialColors.Length; j++)
        {
            string propertyName = planetMaterialColors[j];
            if (material.HasProperty(propertyName))
            {
                Color color = material.GetColor(propertyName);
                // Each colour is stored as 0-255 integers right away by ColorData.
                colors.Add(new ColorData(propertyName, color));
                colorsCount++;
            }
        }
    }

    /// <summary>
    /// Writes Remapping.xml into the resource folder: one RemappingDefinition named after the
    /// prefab, listing the materials of each baked renderer with a MaterialProperty per collected
    /// texture, each pointing at a PNG under Textures. The guidance comments are each written once,
    /// before the first material and before the first texture.
    /// </summary>
    private void ExportRemappingXML(GameObject prefab)
    {
        Gui.AssertNotNull(meshExportData);
        // Both callers reach here after StartExport; if mesh preparation did not complete, only
        // the failure message is set and no file is created.
        if (!meshExportData.IsPrepared)
        {
            lastMessage = "%ResourcesExportFailedDescription";
            Dirty = true;
            return;
        }
        string path = System.IO.Path.Combine(lastExportDirectory, "Remapping");
        path = System.IO.Path.ChangeExtension(path, ".xml");
        lastMessage = Gui.Localize("%ResourcesExportGeneratingXmlFile", path);
        Dirty = true;
        using Stream stream = File.Create(path);
        // No XML declaration and four-space indent, unlike the .dae.
        XmlWriterSettings settings = new XmlWriterSettings
        {
            Encoding = Encoding.UTF8,
            Indent = true,
            IndentChars = "    ",
            NewLineChars = "\r\n",
            NewLineHandling = NewLineHandling.Replace,
            OmitXmlDeclaration = true
        };
        using XmlWriter xmlWriter = XmlWriter.Create(stream, settings);
        bool materialCommentWritten = false;
        bool textureCommentWritten = false;
        xmlWriter.WriteStartDocument();
        xmlWriter.WriteComment(" This is only an excerpt of what is needed to make a reskin mod. See the RESKIN EXAMPLE mod at http://steamcommunity.com/sharedfiles/filedetails/?id=928667062 for more info. ");
        xmlWriter.WriteComment(" The name of the RemappingDefinition is the name of the prefab (can be found with the resource export tool). Add one for each ship or module you want to reskin. ");
        xmlWriter.WriteStartElement("RemappingDefinition");
        xmlWriter.WriteAttributeString("Name", selectedResourceName);
        // A material used by several renderers gets one MaterialData per use, since the loop walks
        // renderers first and their materials second.
        for (int i = 0; i < meshExportData.RendererNames.Count; i++)
        {
            string rendererName = meshExportData.RendererNames[i];
            string meshName = meshExportData.MeshNamesByRendererName[rendererName];
            List<string> materialNames = meshExportData.MaterialNamesByRendererName[rendererName];
            for (int j = 0; j < materialNames.Count; j++)
            {
                string materialName = materialNames[j];
                if (!materialCommentWritten)
                {
                    xmlWriter.WriteComment(" Add one MaterialData for each material you want to modify. ");
                    materialCommentWritten = true;
                }
                xmlWriter.WriteStartElement("MaterialData");
                xmlWriter.WriteAttributeString("Name", materialName);
                // TexturesByMaterial has an entry for each material name seen while baking; a name
                // without one is logged as an error.
                if (!meshExportData.TexturesByMaterial.TryGetValue(materialName, out var value))
                {
                    Game.LogError("No textures list found for material '{0}'", materialName);
                    continue;
                }
                foreach (KeyValuePair<string, string> item in value)
                {
                    string key = item.Key;
                    string textureName = item.Value;
                    if (!textureCommentWritten)
                    {
                        xmlWriter.WriteComment(" Unlike planets, there are no LODs here. However, there are several materials, with several textures. ");
                        xmlWriter.WriteComment(" Note that the texture must be in the Resources folder but the path must not include it. ");
                        textureCommentWritten = true;
                    }
                    xmlWriter.WriteStartElement("MaterialProperty");
                    xmlWriter.WriteAttributeString("Name", key);
                    // Hull_D becomes Textures/Hull_D.png with the platform separator, the same
                    // file name ResourceTexture.Export writes for that texture.
                    string texturePath = System.IO.Path.Combine("Textures", textureName);
                    texturePath = System.IO.Path.ChangeExtension(texturePath, ".png");
                    xmlWriter.WriteString(texturePath);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndDocument();
        string fileName = System.IO.Path.GetFileName(path);
        lastMessage = Gui.Localize("%ResourcesExportSuccessfulDescription", fileName);
        displayOpenButton = true;
        Dirty = true;
    }

    /// <summary>
    /// Writes PlanetRemapping.xml for a material selection: one or two PlanetRemappingDefinition
    /// elements, each with the material's colours and, per collected texture, a
    /// MaterialTextureProperty listing a TextureReplacement for the texture itself and for each
    /// larger size in the size list.
    /// </summary>
    private void ExportPlanetRemappingXML(Material material)
    {
        string path = System.IO.Path.Combine(lastExportDirectory, "PlanetRemapping");
        path = System.IO.Path.ChangeExtension(path, ".xml");
        lastMessage = Gui.Localize("%ResourcesExportGeneratingXmlFile", path);
        Dirty = true;
        using Stream stream = File.Create(path);
        XmlWriterSettings settings = new XmlWriterSettings
        {
            Encoding = Encoding.UTF8,
            Indent = true,
            IndentChars = "    ",
            NewLineChars = "\r\n",
            NewLineHandling = NewLineHandling.Replace,
            OmitXmlDeclaration = true
        };
        using XmlWriter xmlWriter = XmlWriter.Create(stream, settings);
        bool colorCommentWritten = false;
        bool texturePropertyCommentWritten = false;
        bool lodCommentWritten = false;
        xmlWriter.WriteStartDocument();
        xmlWriter.WriteComment(" This is only an excerpt of what is needed to make a reskin mod. See the RESKIN EXAMPLE mod at http://steamcommunity.com/sharedfiles/filedetails/?id=928667062 for more info. ");
        xmlWriter.WriteComment(" The name of the PlanetRemappingDefinition is the name of the material (can be found with the resource export tool). ");
        xmlWriter.WriteComment(" Add TWO for each planet you want to reskin: one for the galaxy view, and one for the battle (same name but with or without Battle in it). ");
        // Names containing BattleMat also get a definition for the other view: Earth_BattleMat
        // yields Earth_BattleMat and Earth_Mat. Replace changes every occurrence in the name.
        string[] definitionNames = ((!selectedResourceName.Contains("BattleMat")) ? new string[1] { selectedResourceName } : new string[2]
        {
            selectedResourceName,
            selectedResourceName.Replace("BattleMat", "Mat")
        });
        for (int i = 0; i < definitionNames.Length; i++)
        {
            xmlWriter.WriteStartElement("PlanetRemappingDefinition");
            xmlWriter.WriteAttributeString("Name", definitionNames[i]);
            // The colour comment flag, like the other two, is checked across definitions, so each
            // comment appears once in the file, inside the first definition.
            for (int j = 0; j < materialColorDatas.Count; j++)
            {
                if (!colorCommentWritten)
                {
                    xmlWriter.WriteComment(" Colors can also be modified, for the atmosphere for example. ");
                    colorCommentWritten = true;
                }
                ColorData colorData = materialColorDatas[j];
                xmlWriter.WriteStartElement("ColorReplacement");
                xmlWriter.WriteAttributeString("Name", colorData.PropertyName);
                xmlWriter.WriteStartElement("Color");
                xmlWriter.WriteAttributeString("Red", colorData.Red.ToString());
                xmlWriter.WriteAttributeString("Green", colorData.Green.ToString());
                xmlWriter.WriteAttributeString("Blue", colorData.Blue.ToString());
                xmlWriter.WriteAttributeString("Alpha", colorData.Alpha.ToString());
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            if (!texturePropertyCommentWritten)
            {
                xmlWriter.WriteComment(" Add a MaterialTextureProperty for each texture set you want to change (albedo, smoothness, clouds, emission, population...) ");
                texturePropertyCommentWritten = true;
            }
            // Every collected texture is listed here, whether or not its PNG encoding succeeded.
            foreach (KeyValuePair<string, ResourceTexture> texturesByTextureName in this.texturesByTextureName)
            {
                ResourceTexture value = texturesByTextureName.Value;
                xmlWriter.WriteStartElement("MaterialTextureProperty");
                xmlWriter.WriteAttributeString("Name", value.PropertyName);
                string textureName = value.TextureName;
                string sizeInName = null;
                int sizeIndex = -1;
                if (!lodCommentWritten)
                {
                    xmlWriter.WriteComment(" And add one TextureReplacement for each LOD there is. ");
                    xmlWriter.WriteComment(" Note that the export tool generates only the largest sizes, you have to make the smaller ones with any image editing software. ");
                    xmlWriter.WriteComment(" Also note that the textures must be in the Resources subfolder in your mod foder. Look at the reskin example mod for more info. ");
                    lodCommentWritten = true;
                }
                xmlWriter.WriteStartElement("TextureReplacement");
                xmlWriter.WriteAttributeString("TextureName", textureName);
                // Each replacement path is Textures plus the texture name with a .png extension,
                // the same name its PNG file gets.
                xmlWriter.WriteAttributeString("ReplacementTextureFilePath", System.IO.Path.Combine("Textures", System.IO.Path.ChangeExtension(textureName, ".png")));
                xmlWriter.WriteEndElement();
                // Picks the first size in list order that appears anywhere in the name; with sizes
                // 128 to 4096, Rock_512 matches 512 at index 2.
                for (int k = 0; k < planetTextureSizes.Length; k++)
                {
                    if (textureName.Contains(planetTextureSizes[k]))
                    {
                        sizeInName = planetTextureSizes[k];
                        sizeIndex = k;
                        break;
                    }
                }
                if (sizeIndex != -1)
                {
                    // Adds an entry for each later size, so Rock_512 also yields Rock_1024,
                    // Rock_2048 and Rock_4096; smaller sizes and names without any size token get
                    // no extra entries.
                    for (int l = sizeIndex + 1; l < planetTextureSizes.Length; l++)
                    {
                        string largerSizeTextureName = textureName.Replace(sizeInName, planetTextureSizes[l]);
                        xmlWriter.WriteStartElement("TextureReplacement");
                        xmlWriter.WriteAttributeString("TextureName", largerSizeTextureName);
                        xmlWriter.WriteAttributeString("ReplacementTextureFilePath", System.IO.Path.Combine("Textures", System.IO.Path.ChangeExtension(largerSizeTextureName, ".png")));
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndDocument();
        string fileName = System.IO.Path.GetFileName(path);
        lastMessage = Gui.Localize("%ResourcesExportSuccessfulDescription", fileName);
        displayOpenButton = true;
        Dirty = true;
    }

    /// <summary>
    /// Sets lastExportDirectory to the root joined with the resource name, and
    /// lastTexturesExportDirectory to its Resources/Textures subfolder for prefabs or to that same
    /// folder for materials, creating each missing folder. Called at the start of every export so
    /// the paths follow the current selection.
    /// </summary>
    private void BuildExportPathsAndDirectories()
    {
        lastExportDirectory = System.IO.Path.Combine(destinationDirectory, selectedResourceName);
        if (!Directory.Exists(lastExportDirectory))
        {
            Directory.CreateDirectory(lastExportDirectory);
        }
        GameObject gameObject = selectedResource as GameObject;
        if (gameObject != null)
        {
            lastTexturesExportDirectory = System.IO.Path.Combine(lastExportDirectory, "Resources");
            if (!Directory.Exists(lastTexturesExportDirectory))
            {
                Directory.CreateDirectory(lastTexturesExportDirectory);
            }
            lastTexturesExportDirectory = System.IO.Path.Combine(lastTexturesExportDirectory, "Textures");
            if (!Directory.Exists(lastTexturesExportDirectory))
            {
                Directory.CreateDirectory(lastTexturesExportDirectory);
            }
        }
        else
        {
            lastTexturesExportDirectory = lastExportDirectory;
        }
    }

    /// <summary>
    /// Logs an exception that escaped the preparation coroutine and shows the failure message; the
    /// job registration at the end of StartExport is not reached.
    /// </summary>
    private void CoroutineExceptionHandler(object sender, CoroutineExceptionEventArgs e)
    {
        Gui.LogException(e.Exception);
        lastMessage = "%ResourcesExportFailedDescription";
        Dirty = true;
    }

    /// <summary>
    /// Colour with channels scaled from 0-1 to 0-255 and rounded: r 0.2 gives 51 and r 1 gives 255,
    /// while 0.5 gives 127.5, which rounds to the even 128. Values outside 0-1 give results outside
    /// 0-255.
    /// </summary>
    public struct ColorData
    {
        public string PropertyName;

        public int Red;

        public int Green;

        public int Blue;

        public int Alpha;

        public ColorData(string propertyName, Color color)
        {
            PropertyName = propertyName;
            Red = Mathf.RoundToInt(color.r * 255f);
            Green = Mathf.RoundToInt(color.g * 255f);
            Blue = Mathf.RoundToInt(color.b * 255f);
            Alpha = Mathf.RoundToInt(color.a * 255f);
        }
    }

    /// <summary>
    /// Snapshot of a prefab's skinned meshes for export, keyed by renderer name: baked vertices,
    /// normals and UVs, per-material triangle index lists, and material and texture names.
    /// PrepareForExport fills all tables together; before that they are null and IsPrepared is
    /// false.
    /// </summary>
    public class MeshExportData
    {
        public bool IsPrepared;

        public List<string> RendererNames;

        public Dictionary<string, string> MeshNamesByRendererName;

        public Dictionary<string, List<string>> MaterialNamesByRendererName;

        public Dictionary<string, string> MainTexturesByMaterial;

        public Dictionary<string, Dictionary<string, string>> TexturesByMaterial;

        public Dictionary<string, Vector3[]> VerticesByRendererName;

        public Dictionary<string, Vector3[]> NormalsByRendererName;

        public Dictionary<string, Vector2[]> UVsByRendererName;

        /// <summary>
        /// Renderer name, then material name, to that submesh's triangle indices.
        /// </summary>
        public Dictionary<string, Dictionary<string, int[]>> SubmeshesByRendererName;

        /// <summary>
        /// Sums index counts per renderer, so it holds three times the number of triangles.
        /// </summary>
        public Dictionary<string, int> TriangleCountByRendererName;

        private SkinnedMeshRenderer[] renderers;

        public MeshExportData(GameObject prefab)
        {
            renderers = prefab.GetComponentsInChildren<SkinnedMeshRenderer>();
        }

        /// <summary>
        /// Runs all its work in the first step, because its only yield is the early exit; a later
        /// call on a prepared instance does nothing.
        /// </summary>
        public IEnumerator PrepareForExport(string[] prefabMaterialProperties)
        {
            if (IsPrepared)
            {
                yield break;
            }
            RendererNames = new List<string>();
            MeshNamesByRendererName = new Dictionary<string, string>();
            MaterialNamesByRendererName = new Dictionary<string, List<string>>();
            MainTexturesByMaterial = new Dictionary<string, string>();
            TexturesByMaterial = new Dictionary<string, Dictionary<string, string>>();
            VerticesByRendererName = new Dictionary<string, Vector3[]>();
            NormalsByRendererName = new Dictionary<string, Vector3[]>();
            UVsByRendererName = new Dictionary<string, Vector2[]>();
            SubmeshesByRendererName = new Dictionary<string, Dictionary<string, int[]>>();
            TriangleCountByRendererName = new Dictionary<string, int>();
            // Renderers that share a name overwrite each other's table entries, while
            // RendererNames lists the name once per renderer.
            foreach (SkinnedMeshRenderer renderer in renderers)
            {
                Mesh bakedMesh = new Mesh();
                // BakeMesh copies the renderer's current skinned pose into a plain mesh, so
                // positions are exported in that pose; a renderer that bakes to zero vertices is
                // left out of every table.
                renderer.BakeMesh(bakedMesh);
                if (bakedMesh.vertices.Length == 0)
                {
                    continue;
                }
                string rendererName = renderer.name;
                RendererNames.Add(rendererName);
                MeshNamesByRendererName[rendererName] = renderer.sharedMesh.name;
                MaterialNamesByRendererName[rendererName] = new List<string>();
                for (int i = 0; i < renderer.sharedMaterials.Length; i++)
                {
                    Material material = renderer.sharedMaterials[i];
                    MaterialNamesByRendererName[rendererName].Add(material.name);
                    if (material.mainTexture != null)
                    {
                        // The last renderer using a material name decides its main texture name; a
                        // material without a main texture gets no entry here, and so no COLLADA
                        // material or effect.
                        MainTexturesByMaterial[material.name] = material.mainTexture.name;
                    }
                    // Texture properties are read once per material name, from the first renderer
                    // that uses it.
                    if (!TexturesByMaterial.ContainsKey(material.name))
                    {
                        Dictionary<string, string> textures = new Dictionary<string, string>();
                        TexturesByMaterial.Add(material.name, textures);
                        for (int j = 0; j < prefabMaterialProperties.Length; j++)
                        {
                            string propertyName = prefabMaterialProperties[j];
                            if (!material.HasProperty(propertyName))
                            {
                                continue;
                            }
                            Texture2D texture = material.GetTexture(propertyName) as Texture2D;
                            if (texture == null)
                            {
                                continue;
                            }
                            textures.Add(propertyName, texture.name);
                        }
                    }
                }
                VerticesByRendererName[rendererName] = bakedMesh.vertices;
                NormalsByRendererName[rendererName] = bakedMesh.normals;
                UVsByRendererName[rendererName] = bakedMesh.uv;
                SubmeshesByRendererName[rendererName] = new Dictionary<string, int[]>();
                TriangleCountByRendererName[rendererName] = 0;
                // Submesh k is paired with material slot k; this asserts there are no more
                // materials than submeshes.
                Gui.Assert(renderer.sharedMaterials.Length <= renderer.sharedMesh.subMeshCount, "Invalid sharedMaterials count");
                for (int k = 0; k < renderer.sharedMaterials.Length; k++)
                {
                    Material material = renderer.sharedMaterials[k];
                    int[] triangles = renderer.sharedMesh.GetTriangles(k);
                    // Two slots with the same material name keep only the later submesh's indices.
                    SubmeshesByRendererName[rendererName][material.name] = triangles;
                    TriangleCountByRendererName[rendererName] += triangles.Length;
                }
            }
            IsPrepared = true;
        }
    }

    /// <summary>
    /// Export state of one texture: PrepareForExport encodes it to PNG bytes once, and Export
    /// writes those bytes as the texture name with .png into any folder, so the same bytes serve
    /// several exports.
    /// </summary>
    public class ResourceTexture
    {
        /// <summary>
        /// One read-back texture shared by all instances and resized for each encode, so
        /// preparations must run one after another, as StartExport does.
        /// </summary>
        private static Texture2D outputTexture = new Texture2D(0, 0, TextureFormat.ARGB32, false);

        public Texture2D Texture;

        public string PropertyName;

        public string TextureName;

        public bool IsPrepared;

        private byte[] encodedBytes;

        private string outputTextureFileName;

        public ResourceTexture(Texture2D texture, string propertyName)
        {
            Texture = texture;
            PropertyName = propertyName;
            TextureName = Texture.name;
        }

        /// <summary>
        /// Copies the texture into a temporary render texture with Graphics.Blit, which leaves that
        /// render texture as the active target, then ReadPixels copies it into outputTexture and
        /// encodes PNG bytes. An exception is logged and leaves IsPrepared false, so the writers
        /// skip this texture; the temporary texture is released in every case.
        /// </summary>
        public IEnumerator PrepareForExport()
        {
            if (IsPrepared)
            {
                yield break;
            }
            outputTextureFileName = System.IO.Path.ChangeExtension(Texture.name, ".png");
            encodedBytes = null;
            int width = Texture.width;
            int height = Texture.height;
            RenderTexture renderTexture = null;
            try
            {
                renderTexture = RenderTexture.GetTemporary(width, height);
                Graphics.Blit(Texture, renderTexture);
                outputTexture.Resize(width, height);
                outputTexture.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
                encodedBytes = outputTexture.EncodeToPNG();
                IsPrepared = true;
            }
            catch (Exception exception)
            {
                Gui.LogException(exception);
            }
            finally
            {
                RenderTexture.ReleaseTemporary(renderTexture);
            }
        }

        /// <summary>
        /// Writes the prepared bytes and returns just the file name, which callers combine with
        /// their own relative folder.
        /// </summary>
        public string Export(string destinationDirectory)
        {
            string path = System.IO.Path.Combine(destinationDirectory, outputTextureFileName);
            File.WriteAllBytes(path, encodedBytes);
            return System.IO.Path.GetFileName(path);
        }

        /// <summary>
        /// Unloads the source texture asset; the fill methods call it for every collected texture
        /// before a new selection replaces the tables.
        /// </summary>
        public void Release()
        {
            Resources.UnloadAsset(Texture);
        }
    }

    /// <summary>
    /// Stored by the button callbacks and read by Run to choose what gets written.
    /// </summary>
    private enum ExportMode
    {
        ExportMaterialTexture,
        ExportPrefabTextures,
        ExportPrefabTexturesAndMesh
    }
}
