/*
 * Reads a list of atlas builder mappings from an XML datatable when the service loads, wraps each
 * one in a StaticAtlasMapping, and answers lookups by mapping name. BindServices registers this
 * instance with Services after the base binding has finished. Load runs the base load first, then
 * reads the XML, then sets the loaded flag, so IsLoaded turns true only after the atlas array has
 * been built. GetStaticAtlas reads the array that LoadStaticAtlasses fills, and that array stays
 * null until Load has run.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class AtlasManager : GalaxyViewTechniqueAncillary, IService
{
    [SerializeField]
    private string mappingXmlFile = "Public/Mapping/StandardAtlasBuilderMapping[All].xml";
    private StaticAtlasMapping[]    staticAtlasses;
    private bool                    loaded;

    public bool                     IsLoaded    { get { return loaded; } }

    public override IEnumerator     BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        Services.AddService<AtlasManager>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        Services.RemoveService<AtlasManager>();
    }

    public override IEnumerator Load()
    {
        yield return base.Load();
        LoadStaticAtlasses();
        loaded = true;
    }

    public override void     Unload()
    {
        loaded = false;
        base.Unload();
    }

	/// <summary>
	/// Linear search that compares Mapping.Name by string equality. When names repeat, the first
	/// match wins, and the method returns null when no name matches.
	/// </summary>
	public StaticAtlasMapping   GetStaticAtlas(string name)
    {
        int count = staticAtlasses.Length;
        for (int i = 0; i < count; i++)
            if (staticAtlasses[i].Mapping.Name == name)
                return staticAtlasses[i];
        return null;
    }

    private void                LoadStaticAtlasses()
    {
        AtlasBuilderMapping[] mappings = LoadMappings();
        // A failed read logs its error and returns null. The array then keeps its earlier value
        // (null on the first load), while Load still sets the loaded flag.
        if (mappings == null)
        { return; }
        staticAtlasses = new StaticAtlasMapping[mappings.Length];
        for (int i = 0; i < staticAtlasses.Length; i++)
        {
            staticAtlasses[i] = new StaticAtlasMapping(mappings[i]);
        }
    }

    private AtlasBuilderMapping[]          LoadMappings()
    {
        try
        {
            // The root attribute lets the file hold a bare list of mappings directly under a
            // Datatable element.
            XmlSerializer serializer = new XmlSerializer(typeof(System.Collections.Generic.List<AtlasBuilderMapping>), new XmlRootAttribute("Datatable"));
            System.Collections.Generic.List<AtlasBuilderMapping> mappings;
            string fullpath = Cyrotor.Unity.Framework.Path.GetFullPath(this.mappingXmlFile);
            using (StreamReader streamReader = new StreamReader(fullpath, false))
            {
                mappings = (serializer.Deserialize(streamReader) as System.Collections.Generic.List<AtlasBuilderMapping>);
            }
            return mappings.ToArray();
        }
        catch (XmlException xmlException)
        {
            Diagnostics.LogError("An XML exception was raised while loading the Xml database : {0}", xmlException.Message);
        }
        catch (Exception exception)
        {
            Diagnostics.LogError("An unknown exception was raised while loading the Xml database : {0}", exception.Message);
        }
        return null;
    }
}
