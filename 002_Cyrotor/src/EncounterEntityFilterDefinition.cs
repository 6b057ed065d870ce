using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>The encounter entity filter definition.</summary>
public class EncounterEntityFilterDefinition : IPrerequisiteProvider, ICloneable {

	/// <summary>Initializes a new instance of the <see cref="EncounterEntityFilterDefinition" /> class.</summary>
	public EncounterEntityFilterDefinition() {
		this.EntityType = EncounterEntityType.Undefined;
		this.EntityTags = EncounterEntityTags.None;
	}

	/// <summary>Initializes a new instance of the <see cref="EncounterEntityFilterDefinition" /> class.</summary>
	/// <param name="entityType">Type of the entity filtered.</param>
	/// <param name="entityTags">Tags of the entity filtered.</param>
	public EncounterEntityFilterDefinition(EncounterEntityType entityType, EncounterEntityTags entityTags) {
		this.EntityType = entityType;
		this.EntityTags = entityTags;
	}

	/// <summary>Gets or sets the type of the entity filtered.</summary>
	[XmlAttribute("EntityType")]
	[DefaultValue(EncounterEntityType.Undefined)]
	public EncounterEntityType EntityType { get; set; }

	/// <summary>Gets or sets the tags of the entity filtered.</summary>
	[XmlAttribute("EntityTags")]
	[DefaultValue(EncounterEntityTags.None)]
	public EncounterEntityTags EntityTags { get; set; }
	
	/// <summary>Gets the prerequisites checked when filtering participants, on the top of the base filtering.</summary>
	[XmlElement(typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public virtual Prerequisite[] Prerequisites { get; set; }

	/// <summary>
	/// Shallow copy: the clone shares the same Prerequisites array.
	/// </summary>
	public object Clone() {
		return this.MemberwiseClone();
	}

	/// <summary>Determines whether the specified entity respect this filter definition.</summary>
	/// <param name="entityType">Type of the entity checked.</param>
	/// <param name="entityTags">Tags of the entity checked.</param>
	/// <returns>True if the specified entity respect this filter definition, false otherwise.</returns>
	public virtual bool IsEntityValid(EncounterEntityType entityType, EncounterEntityTags entityTags, PrerequisiteContext context) {
		bool match = false;
		// Undefined matches any entity type.
		if (this.EntityType == EncounterEntityType.Undefined) {
			match = true;
		} else {
			match = this.EntityType == entityType;
		}

		if (!match) {
			return false;
		}

		// All required tags must be present and extra tags are allowed, so None accepts any tags.
		// Example: Alive|SameGroup accepts Alive|SameGroup|Other but rejects Alive|OtherGroup.
		if ((entityTags & this.EntityTags) == this.EntityTags) {
			return this.CheckPrerequisites(context);
		}

		return false;
	}

	/// <summary>
	/// Determines whether the specified context respect this filter definition.
	/// </summary>
	private bool CheckPrerequisites(PrerequisiteContext context) {
		if (this.Prerequisites == null) {
			return true;
		}

		// An entity without a prerequisite context, for example one with no simulation object yet,
		// passes every prerequisite.
		if (context == null) {
			return true;
		}

		// Stops at the first prerequisite that fails.
		for (int i = 0; i < this.Prerequisites.Length; i++) {
			bool result = this.Prerequisites[i].Check(context);
			if (!result) {
				return false;
			}
		}

		return true;
	}
}
