/*
 * Quest tree action that unlocks a technology for an empire and describes that unlock in the
 * quest. The empire and technology name are required quest variables. The constructible name is
 * optional and is read only when building the description. ApplyAction posts an
 * OrderUnlockTechnology through the empire's server controller when both required values resolve
 * and the empire has a DepartmentOfScience, logging each missing piece. GenerateActionDescription
 * returns the base class result when there is one and builds its own only when the base returns
 * null.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml.Serialization;
using Cyrotor;

[SerializationVersion(1u)]
    public class QuestExecutionTreeAction_UnlockTechnology : QuestExecutionTreeAction
    {
        public QuestExecutionTreeAction_UnlockTechnology() {
        }

        public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeAttributes(serializer, versionProvider);
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeElements(serializer, versionProvider);
            this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
            this.TechnologyName = serializer.SerializeElement<QuestInputArgument>("TechnologyName", this.TechnologyName);
            this.ConstructibleName = serializer.SerializeElement<QuestInputArgument>("ConstructibleName", this.ConstructibleName);
        }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
        public QuestInputArgument Empire { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TechnologyName")]
        public QuestInputArgument TechnologyName { get; set; }

        /// <summary>
        /// Null when the quest omits the element; Initialize and GenerateActionDescription both
        /// check for null before using it.
        /// </summary>
        [DefaultValue(null)]
        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ConstructibleName")]
        public QuestInputArgument ConstructibleName { get; set; }

        public override bool Initialize(IQuestInitializationContext context) {

            if (!base.Initialize(context)) {

                return false;
            }

            this.Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
            this.TechnologyName = new QuestInputArgument(this.TechnologyName.VarName,
                context.RetrieveQuestVariableByName(this.TechnologyName.VarName));

            // The optional constructible is bound only when present. If present, it must be valid;
            // otherwise initialization fails before the required arguments are checked.
            if (this.ConstructibleName != null) {
                this.ConstructibleName = new QuestInputArgument(this.ConstructibleName.VarName,
                    context.RetrieveQuestVariableByName(ConstructibleName.VarName));
                if (!this.ConstructibleName.IsValid) {

                    return false;
                }
            }

            return Empire.IsValid && this.TechnologyName.IsValid;
        }

        public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e) {
            string InputTechnologyName;
            // Both lookups run and log independently, so one call can report both problems; the
            // order is built only when both values are non-null.
            if (!this.TechnologyName.TryGetValue<string>(out InputTechnologyName)) {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid technology name!", context.QuestDefinition.Name, base.GetType().ToString());
            }
            Empire empire;
            if (!this.Empire.TryGetValue<Empire>(out empire)) {
                Quest.LogError("[Quests] in quest {0} a {1} node has an invalid empire!", context.QuestDefinition.Name, base.GetType().ToString());
            }
            if (empire != null && InputTechnologyName != null) {


                // The agency is fetched only to confirm that the empire has a science department;
                // the order itself carries the empire index, the technology name and false.
                DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
                if (departmentOfScience != null) {
                    OrderUnlockTechnology order = new OrderUnlockTechnology(empire.Index, InputTechnologyName, false);
                    // Posted through the empire's own server controller rather than a repository
                    // lookup.
                    empire.PlayerControllers.Server.PostOrder(order);
                } else {
                    Quest.LogError("[Quests] in quest {0} a {1} node has tried to unlock a technology on an empire with no science department !", context.QuestDefinition.Name, base.GetType().ToString());
                }
            }
            return QuestExecutionState.Success;
        }

        public override QuestActionDescription GenerateActionDescription(IQuestContext context, bool isPreview) {
            // A non-null description from the base class is returned unchanged; the arguments
            // below are read only when the base returns null.
            QuestActionDescription description = base.GenerateActionDescription(context, isPreview);
            if (description == null) {
                Empire empire = null;
                string technologyName = null;
                string constructibleName = null;
                if (!this.Empire.TryGetValue<Empire>(out empire)) {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", context.QuestDefinition.Name, base.GetType().ToString());
                    return null;
                }
                if (!this.TechnologyName.TryGetValue<string>(out technologyName)) {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid technology definition !", context.QuestDefinition.Name, base.GetType().ToString());
                    return null;
                }
                // The constructible is optional. When it is absent, constructibleName stays null
                // and is passed on as null; when it is present but unreadable, the method returns
                // null.
                if (this.ConstructibleName != null && !this.ConstructibleName.TryGetValue<string>(out constructibleName)) {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid constructible definition !", context.QuestDefinition.Name, base.GetType().ToString());
                    return null;
                }
                // The description holds the empire index and plain names rather than the empire
                // object, together with the node's localization keys.
                description = new QuestActionDescription_UnlockTechnology(isPreview, LocalizationKey, ContextLocalizationKey, empire.Index, technologyName, constructibleName);
            }
            return description;
        }
    }
