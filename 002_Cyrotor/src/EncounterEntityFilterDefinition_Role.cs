/*
 * Generic entity filter for any enum-like role type T. It first requires the stored EntityRole to
 * compare equal to the given role. Then it defers to the inherited type, tag and prerequisite
 * checks.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EncounterEntityFilterDefinition_Role<T> : EncounterEntityFilterDefinition where T : struct, IConvertible, IComparable, IFormattable{

	public EncounterEntityFilterDefinition_Role() {
	}

	[XmlAttribute("EntityRole")]
	public T EntityRole { get; set; }

	public bool IsEntityValid(T entityRole, EncounterEntityType entityType, EncounterEntityTags entityTags, PrerequisiteContext context) {
		if (this.EntityRole.CompareTo(entityRole) != 0) {
			return false;
		}

		return this.IsEntityValid(entityType, entityTags, context);
	}
}
