/*
 * Declares an empty global-namespace subclass of AgeDefaultOptions that adds nothing to it.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Serialization;
using UnityEngine;

public class GuiAgeOptions : AgeDefaultOptions
{
}
