/*
 * Entity filter that first requires an exact BattleActionEntityRole match, with CompareTo
 * returning zero. Only then does it run the inherited type, tag and prerequisite checks. The role
 * is read from the EntityRole XML attribute.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EncounterEntityFilterDefinition_BattleActionRole : EncounterEntityFilterDefinition {

	public EncounterEntityFilterDefinition_BattleActionRole() {
	}

	[XmlAttribute("EntityRole")]
	public BattleActionEntityRole EntityRole { get; set; }

	public bool IsEntityValid(BattleActionEntityRole entityRole, EncounterEntityType entityType, EncounterEntityTags entityTags, PrerequisiteContext context) {
		if (this.EntityRole.CompareTo(entityRole) != 0) {
			return false;
		}

		return this.IsEntityValid(entityType, entityTags, context);
	}
}
