/*
 * Defines two event payloads about planets. One names the empire that colonized a planet, the
 * other the terraformation definition applied to a planet. Each constructor fixes the values,
 * since the setters are private.
 */
using System;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;


public class PlanetColonizationEventArgs : EventArgs
{
    public Empire Empire { get; private set; }

    public Planet Planet { get; private set; }

    public PlanetColonizationEventArgs(Empire empire, Planet planet)
    {
        this.Empire = empire;
        this.Planet = planet;
    }
}

public class PlanetTerraformationEventArgs : EventArgs
{
    public PlanetTerraformationDefinition PlanetTerraformationDefinition { get; private set; }
    public Planet Planet { get; private set; }

    public PlanetTerraformationEventArgs(PlanetTerraformationDefinition terraformationDefinition, Planet planet)
    {
        this.PlanetTerraformationDefinition = terraformationDefinition;
        this.Planet = planet;
    }
}
