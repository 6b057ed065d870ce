/*
 * Holds a hero's model path from XML and loads the model from Resources. It returns null when no
 * path is set, and when the path loads nothing it logs a warning and falls back to the shared
 * portrait placeholder.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;
using UnityEngine;

public class HeroGuiElement : GuiElement
{
    private static StaticString placeholderPath = "Prefabs/Gui/AnimatedPortrait/StandardPortraitPresetCollection";

    [XmlElement("ModelPath")]
    public string ModelPath { get; set; }

    public GameObject LoadModel()
    {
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
        // If the placeholder is missing too, a second warning is logged and null is returned.
        GameObject gameObject = Resources.Load<GameObject>(placeholderPath);
        if (gameObject == null)
        {
            Diagnostics.LogWarning("Placeholder Model failed to load with path: " + placeholderPath);
        }

        return gameObject;
    }
}
