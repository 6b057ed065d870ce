/*
 * Checks whether enough ships pass optional offensive and defensive military power minimums, and
 * succeeds when their count reaches a required amount. The ships come either from an explicit ship
 * list or, when there is none, from every fleet and hangar in an empire's defense agency.
 * Initialize must run before Execute, because it rebinds each configured argument to the quest
 * variable of the same name and reports whether those bindings are valid. SerializeElements reads
 * the empire and hero-ship settings only for version 1 or later. PostDeserialization logs an error
 * when neither ship source is configured.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

using PropertyType = Cyrotor.StaticString;

    /// <summary>
    /// The version number checked in SerializeElements decides whether the Empire and
    /// IncludeHeroShips elements are handled.
    /// </summary>
    [SerializationVersion(1)]
    public class QuestExecutionTreeCondition_ShipStats : QuestExecutionTreeCondition
    {
        #region Constructor

        public QuestExecutionTreeCondition_ShipStats()
        {
            // With the default of false, ships gathered from an empire come from Ships rather than
            // ShipsIncludingHero.
            this.IncludeHeroShips = false;
        }

        #endregion

        #region Serialization
        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            // Base elements are handled first. Each call below assigns the serializer's result
            // back to its property.
            base.SerializeElements(serializer, versionProvider);
            this.ShipList = serializer.SerializeElement<QuestInputArgument>("ShipList", this.ShipList);
            this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
            this.MinimumOffensiveMilitaryPower = serializer.SerializeElement<QuestInputArgument>("MinimumOffensiveMilitaryPower", this.MinimumOffensiveMilitaryPower);
            this.MinimumDefensiveMilitaryPower = serializer.SerializeElement<QuestInputArgument>("MinimumDefensiveMilitaryPower", this.MinimumDefensiveMilitaryPower);
            
            var version = versionProvider.GetVersionNumber();
            // When the data is older than version 1, Empire and IncludeHeroShips keep their
            // current values, which are null and false on a newly constructed node.
            if (version >= 1)
            {
                this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
                this.IncludeHeroShips = serializer.SerializeElement<bool>("IncludeHeroShips", this.IncludeHeroShips);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only used when ships are gathered from Empire. An explicit ShipList is counted as given.
        /// </summary>
        [XmlAttribute(AttributeName = "IncludeHeroShips")]
        [DefaultValue(false)]
        public bool IncludeHeroShips { get; set; }


        /// <summary>
        /// When this is set, Execute uses it and ignores Empire.
        /// </summary>
        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ShipList")]
        [DefaultValue(null)]
        public QuestInputArgument ShipList { get; set; }


        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
        [DefaultValue(null)]
        public QuestInputArgument Empire { get; set; }

        /// <summary>
        /// Initialize reads MinimumAmount.VarName without a null check, so this input must be
        /// configured.
        /// </summary>
        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
        public QuestInputArgument MinimumAmount { get; set; }

        /// <summary>
        /// When this is null, offensive power is not checked at all.
        /// </summary>
        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumOffensiveMilitaryPower")]
        [DefaultValue(null)]
        public QuestInputArgument MinimumOffensiveMilitaryPower { get; set; }


        /// <summary>
        /// When this is null, defensive power is not checked at all.
        /// </summary>
        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumDefensiveMilitaryPower")]
        [DefaultValue(null)]
        public QuestInputArgument MinimumDefensiveMilitaryPower { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false as soon as an optional argument that is present fails to bind. Otherwise
        /// the result depends only on whether MinimumAmount is valid. MinimumAmount is rebound
        /// first but is checked last.
        /// </summary>
        public override bool Initialize(IQuestInitializationContext context)
        {
            if (!base.Initialize(context))
            {
                return false;
            }

            // Amount
            this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));


            //ShipList
            if (this.ShipList!= null)
            {
                // Replaces the argument with a new one built from the same VarName and the
                // variable the context returns for that name. Execute reads values through this
                // rebound argument.
                this.ShipList = new QuestInputArgument(this.ShipList.VarName, context.RetrieveQuestVariableByName(this.ShipList.VarName));
                if (!this.ShipList.IsValid)
                {
                    return false;
                }

            }


            //Empire
            if (this.Empire != null)
            {
                this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
                if (!this.Empire.IsValid)
                {
                    return false;
                }

            }

            // MinimumOffensiveMilitaryPower
            if (this.MinimumOffensiveMilitaryPower != null)
            {
                this.MinimumOffensiveMilitaryPower = new QuestInputArgument(this.MinimumOffensiveMilitaryPower.VarName, context.RetrieveQuestVariableByName(this.MinimumOffensiveMilitaryPower.VarName));
                if (!this.MinimumOffensiveMilitaryPower.IsValid)
                {
                    return false;
                }
            }

            // MinimumDefensiveMilitaryPower
            if (this.MinimumDefensiveMilitaryPower != null)
            {
                this.MinimumDefensiveMilitaryPower = new QuestInputArgument(this.MinimumDefensiveMilitaryPower.VarName, context.RetrieveQuestVariableByName(this.MinimumDefensiveMilitaryPower.VarName));
                if (!this.MinimumDefensiveMilitaryPower.IsValid)
                {
                    return false;
                }
            }
            // MinimumAmount is the only input whose validity decides the result when every
            // optional input is absent.
            return this.MinimumAmount.IsValid;

        }

        /// <summary>
        /// Resolves the ship source, reads the thresholds, and then counts the qualifying ships.
        /// Failure is returned both for bad input and for too few ships.
        /// </summary>
        public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
        {
            IEnumerable<Ship> ships;

            // These zeros are only used when the matching argument is null, and in that case the
            // threshold is not compared.
            Int32 minimumAmount = 0;
            Int32 minimumOffensiveMilitaryPower = 0;
            Int32 minimumDefensiveMilitaryPower = 0;

            // The ship source is chosen in this order: ShipList if set, then Empire. If neither is
            // set, the node fails.
            if (this.ShipList != null)
            {
                if (!this.ShipList.TryGetEnumerableValue<Ship>(out ships))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ShipList !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                    return QuestExecutionState.Failure;
                }
            }
            else if (this.Empire != null)
            {
                Empire empire = null;
                if (this.Empire.TryGetValue<Empire>(out empire))
                {
                    // Collects the ships from every fleet first and then from every hangar held by
                    // this agency.
                    DepartmentOfDefense dod = empire.GetAgency<DepartmentOfDefense>();

                    List<Ship> shipList = new List<Ship>();
                    for (int i = 0; i < dod.Fleets.Count; ++i)
                    {
                        Fleet fleet = dod.Fleets[i];

                        // The hero-ship setting is applied the same way to fleets and to hangars.
                        if (IncludeHeroShips)
                        {
                            shipList.AddRange(fleet.ShipsIncludingHero);
                        }
                        else
                        {
                            shipList.AddRange(fleet.Ships);
                        }

                    }

                    foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in dod.HangarsByGameEntityGUID)
                    {
                        Hangar hangar = hangarEntry.Value;
                        if (IncludeHeroShips)
                        {
                            shipList.AddRange(hangar.ShipsIncludingHero);
                        }
                        else
                        {
                            shipList.AddRange(hangar.Ships);
                        }
                            
                    }
                    // The collected list stands in for an explicit ship list, so both sources
                    // share the same counting loop.
                    ships = shipList;

                } else
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                    return QuestExecutionState.Failure;
                }


            }
            else
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node should provide at least Input_ShipList or Input_Empire!", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Failure;
            }

            // MinimumAmount is read only after a ship source has been resolved, so an invalid
            // amount is reported only when the ship source is valid.
            if (!this.MinimumAmount.TryGetValue<Int32>(out minimumAmount))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAmount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Failure;
            }

            if (this.MinimumOffensiveMilitaryPower != null)
            {
                if (!this.MinimumOffensiveMilitaryPower.TryGetValue<Int32>(out minimumOffensiveMilitaryPower))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAttack !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                    return QuestExecutionState.Failure;
                }
            }

            if (this.MinimumDefensiveMilitaryPower != null)
            {
                if (!this.MinimumDefensiveMilitaryPower.TryGetValue<Int32>(out minimumDefensiveMilitaryPower))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumDefense !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                    return QuestExecutionState.Failure;
                }
            }

            Int32 currentFoundAmount = 0;

            // For example, with an offensive minimum of 10 and ships whose offensive power is 12,
            // 8 and 10, two ships are counted. The ship with 10 passes because only values
            // strictly below the minimum are skipped.
            foreach (Ship ship in ships)
            {
                if (this.MinimumOffensiveMilitaryPower != null)
                {
                    float OffensiveMilitaryPower = ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower);
                    // The float property is compared against the integer threshold, which is
                    // converted to float.
                    if (OffensiveMilitaryPower < minimumOffensiveMilitaryPower)
                    {

                        continue;
                    }
                }
                if (this.MinimumDefensiveMilitaryPower != null)
                {
                    float DefensiveMilitaryPower = ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower);
                    if (DefensiveMilitaryPower < minimumDefensiveMilitaryPower)
                    {

                        continue;
                    }
                }

                // A ship is counted only if it passed every threshold that is configured.
                currentFoundAmount++;
            }

            // A MinimumAmount of zero or less succeeds even when the source yields no ships.
            if (currentFoundAmount < minimumAmount)
            {

                return QuestExecutionState.Failure;
            }

            return QuestExecutionState.Success;
        }

        /// <summary>
        /// Only logs the missing-source problem. Loading goes on, and Execute fails later with a
        /// similar message.
        /// </summary>
        public override void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition = null)
        {
            if (this.ShipList == null && this.Empire == null)
            {
                Quest.LogError("[Quests] in quest {0}, step {1}, a {2} node should provide at least Input_ShipList or Input_Empire!", new object[] { questDefinition.Name, stepDefinition.Name, this.GetType().ToString() });

            }
        }

        #endregion
    }
