using System;

using UnityEngine;
using System.Reflection;


// This class  is needed by the AgeScreen component to easily setup at edittime which container
// the screen will register itself when initialized
public static class AgeScreenContainer
{
    private static Type   typeOfScreenContainer;
    private static string[] screenContainerNames;

    private static readonly string ScreenContainerTypename = "GuiScreenContainer";

    public class ScreenContainerAttribute : PropertyAttribute
    {
        public ScreenContainerAttribute() {}
    }

    // implicit definition for project using only age without any application extensions
    private enum _DefaultScreenContainerEnum
    {
        ScreenContainer0,
        ScreenContainer1,
        ScreenContainer2,
        ScreenContainer3,
        ScreenContainer4,
    }

    public static Type TypeOfScreenContainer()
    {
        if (typeOfScreenContainer == null)
        {
            typeOfScreenContainer = Type.GetType(ScreenContainerTypename);
            if (typeOfScreenContainer == null)
            {
                // Type.GetType doesn't search in all assemblies, so search manually
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < assemblies.Length; ++i)
                {
                    Type t = assemblies[i].GetType(ScreenContainerTypename, false);
                    if (t != null)
                    {
                        typeOfScreenContainer = t;
                        break;
                    }
                }
            }

            // default case : "GuiScreenContainer" Enum should be defined in any project using age, 
            // otherwise the ScreenContainer defined in AgeScreen will be unusable
            if (typeOfScreenContainer == null)
            {
                Age.LogError("Please define a Enum of typename [{0}] to specify your screen container name binding. The default type {1} will be used.", ScreenContainerTypename, typeof(_DefaultScreenContainerEnum));
                typeOfScreenContainer = typeof(_DefaultScreenContainerEnum);
            }
        }
        return typeOfScreenContainer;
    }

    public static string[] ScreenContainerNames()
    {
        // The names are cached together with the type; index n maps to the enum's nth declared
        // name.
        if (screenContainerNames == null)
        {
            screenContainerNames = Enum.GetNames(TypeOfScreenContainer());
        }
        return screenContainerNames;
    }

    public static string ToString(int value)
    {
        string[] names = ScreenContainerNames();
        if (value >= 0 && value < names.Length)
        {
            return names[value];
        }
        else
        {
            // Out-of-range indices, including negative ones, return a marker string and do not
            // throw.
            return "Invalid!";
        }
    }

}
