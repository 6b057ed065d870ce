/*
 * Defines XML-loaded personality data, made of a weight and two prerequisite arrays, plus a
 * prerequisite that checks whether an empire has a named personality.
 * PersonalityPrerequisite.Check finds, through the game service, the empire whose simulation
 * object name equals the context's. It then looks for PersonalityName among that empire's
 * Personalities, and Inverted flips the outcome.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Linq;
using UnityEngine;
using System;

public class PersonalityDefinition : DatatableElement
{
    [XmlAttribute]
    public float Weight { get; set; }

    /// <summary>
    /// Each array accepts two XML element names, each mapped to its own Prerequisite subclass, so
    /// both kinds can be mixed in one list.
    /// </summary>
    [XmlElement(ElementName = "RestrictionPersonalityPrerequisites", Type = typeof(PersonalityPrerequisite))]
    [XmlElement(ElementName = "RestrictionPathPrerequisites", Type = typeof(PathPrerequisite))]
    public Prerequisite[] RestrictionPrerequisites { get; set; }

    [XmlElement(ElementName = "ConditionPersonalityPrerequisites", Type = typeof(PersonalityPrerequisite))]
    [XmlElement(ElementName = "ConditionPathPrerequisites", Type = typeof(PathPrerequisite))]
    public Prerequisite[] ConditionPrerequisites { get; set; }
}

public class PersonalityPrerequisite : Prerequisite
{
    [XmlAttribute]
    public string PersonalityName { get; set; }

    public override string PrerequisiteContent
    {
        get
        {
            return this.PersonalityName;
        }
        set
        {
            this.PersonalityName = value;
        }
    }

    public override bool Check(PrerequisiteContext context)
    {
        // The result starts false, so a missing game service, game, empire list or matching empire
        // counts as not applicable, and an inverted prerequisite then passes.
        bool personalityIsApplicable = false;

        var gameService = Services.GetService<IGameService>();
        if (gameService != null)
        {
            Game game = gameService.Game as Game;
            if (game != null && game.Empires != null)
            {
                // Empires are matched by simulation object name; the first empire with that name
                // is used.
                var empire = game.Empires.FirstOrDefault(emp => emp.SimulationObject.Name == context.SimulationObject.Name);
                if (empire != null)
                {
                    // An exact equality match is required, and a null personality entry never
                    // counts as found.
                    var personality = empire.Personalities.FirstOrDefault(x => x == this.PersonalityName);
                    if (personality != null)
                    {
                        personalityIsApplicable = true;
                    }
                }
            }
        }

        if (Inverted)
        {
            personalityIsApplicable = !personalityIsApplicable;
        }

        return personalityIsApplicable;
    }
}
