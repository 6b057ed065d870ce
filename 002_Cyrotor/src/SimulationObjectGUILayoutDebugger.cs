using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// IMGUI view of a simulation object for the debug windows, to call inside an OnGUI pass: its name,
/// tags and properties, then its children's when asked. The filter keeps the objects whose tags
/// (Tags) or name (Name) hold every token, or the properties whose name holds one (Property);
/// tokens are lower case and an empty token matches anything. An invalid filter shows nothing.
/// </summary>
public class SimulationObjectGUILayoutDebugger
{
    private readonly bool recursive;

    public SimulationObjectGUILayoutDebugger(bool recursive)
    {
        this.recursive = recursive;
    }

    public enum FilterMode
    {
        None,
        Invalid,
        Tags,
        Property,
        Name
    }

    public void OnGUI(SimulationObject simulationObject, Color color, FilterMode filterMode, string[] filterTokens)
    {
        if (simulationObject == null || filterMode == FilterMode.Invalid)
        {
            return;
        }
        bool objectShown = filterMode == FilterMode.Property || filterMode == FilterMode.None
            || (filterMode == FilterMode.Tags && SimulationObjectGUILayoutDebugger.MatchesAll(simulationObject.Tags.ToString(" "), filterTokens))
            || (filterMode == FilterMode.Name && SimulationObjectGUILayoutDebugger.MatchesAll(simulationObject.Name.ToString(), filterTokens));
        if (objectShown)
        {
            GUI.color = color;
            GUILayout.Label(string.Format("{0} [{1}]", simulationObject.Name, simulationObject.Tags.ToString(", ")));
            GUI.color = Color.white;
            for (int i = 0; i < simulationObject.Properties.Count; i++)
            {
                SimulationProperty property = simulationObject.Properties[i];
                if (filterMode != FilterMode.Property || SimulationObjectGUILayoutDebugger.MatchesAny(property.Name.ToString(), filterTokens))
                {
                    GUILayout.Label(string.Format("    {0} = {1} (base {2})", property.Name, property.Value, property.BaseValue));
                }
            }
        }
        if (this.recursive)
        {
            for (int i = 0; i < simulationObject.Children.Count; i++)
            {
                this.OnGUI(simulationObject.Children[i], color, filterMode, filterTokens);
            }
        }
    }

    private static bool MatchesAll(string text, string[] filterTokens)
    {
        text = text.ToLower();
        for (int i = 0; filterTokens != null && i < filterTokens.Length; i++)
        {
            if (!text.Contains(filterTokens[i]))
            {
                return false;
            }
        }
        return true;
    }

    private static bool MatchesAny(string text, string[] filterTokens)
    {
        text = text.ToLower();
        for (int i = 0; filterTokens != null && i < filterTokens.Length; i++)
        {
            if (filterTokens[i].Length > 0 && text.Contains(filterTokens[i]))
            {
                return true;
            }
        }
        return filterTokens == null || filterTokens.Length == 0;
    }
}
