/*
 * Holds content GUI data read from XML: lore text, content text and a model path. It loads the
 * model from Resources, and when the path loads nothing it logs a warning and falls back to a
 * shared placeholder prefab.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;

public class ContentGuiElement : GuiElement
{
    private static StaticString placeholderPath = "Prefabs/Gui/AnimatedPortrait/StandardPortraitPresetCollection";

    [XmlElement("LoreDescription")]
    [DefaultValue(null)]
    public string LoreDescription { get; set; }

    [XmlElement("ContentDescription")]
    [DefaultValue(null)]
    public string ContentDescription { get; set; }

    [XmlElement("ModelPath")]
    public string ModelPath { get; set; }

    public GameObject LoadModel()
    {
        // A missing ModelPath returns null at once; only a path that fails to load falls back to
        // the placeholder.
        if (ModelPath == null)
        {
            return null;
        }

        GameObject gameObject = Resources.Load<GameObject>(ModelPath);
        if (gameObject != null)
        {
            return gameObject;
        }

        Diagnostics.LogWarning("Model failed to load with path: " + ModelPath);
        return LoadPlaceholderModel();
    }

    public GameObject LoadPlaceholderModel()
    {
        // Can still return null; the warning is logged but the caller receives null.
        GameObject gameObject = Resources.Load<GameObject>(placeholderPath);
        if (gameObject == null)
        {
            Diagnostics.LogWarning("Placeholder Model failed to load with path: " + placeholderPath);
        }

        return gameObject;
    }
}
