/*
 * Answers AI-side synchronization and REST requests by computing game data on demand and writing
 * the results back into the same message object. ProcessMessage tests the incoming message against
 * each supported message type, and for every match it calls Process, the matching handler and
 * Processed, then tells the sender the message is done. Most handlers resolve an empire or entity
 * through game services, walk a definition database, and build cost, prerequisite, gain or price
 * snapshots into lists or arrays the message already holds. REST requests are different: their
 * results are serialized as JSON into a stream holder, and the message receives a reader on that
 * stream. The Game weak reference, the stream holder controller and the JSON controller are
 * properties that must be set before a message is processed.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.AI.Common;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.AI.Common.IO.Messages.ContextDataSync;
using Cyrotor.AI.Common.Json;
using Cyrotor.AI.Common.Routing;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class SynchronizationJob : PoolableMessageJob<GameStateSyncMessage>
{
	/// <summary>
	/// Supplies the stream holder that each REST response is written into; only
	/// ProcessDefaultRestMessage uses it.
	/// </summary>
	public AIStreamHolderController SafeStreamHolderRepository { get; set; }
	/// <summary>
	/// Gives the JSON serializer that writes both normal and error REST responses.
	/// </summary>
	public JsonController JsonRepository { get; set; }

	/// <summary>
	/// Weak reference to the running game; handlers read its Target for empires by index, so it
	/// must point to a live game while messages are handled.
	/// </summary>
	public Cyrotor.WeakReference<Game> Game { get; set; }

	/// <summary>
	/// Single-tag filter for diplomatic-term checks: it restricts the prerequisite check to
	/// technology prerequisites and is also reported as the failure list when that check fails.
	/// </summary>
	private readonly string[] technologyPrerequisiteFlag = new string[] { ConstructionFlags.Technology };

	/// <summary>
	/// Maps a diplomatic action definition to the action type string sent to the AI, or null when
	/// no rule matches, which makes the caller skip the action. The checks run in order and the
	/// first match wins. For example, an assimilate definition named RazeMinorEmpireAction yields
	/// "VampirilisRaze" before the generic "Assimilate", and a dynamic-cost definition is "Bribe"
	/// even if it would also lead to war.
	/// </summary>
	public static string GetActionTypeFromDefinition(EmpireDiplomaticActionDefinition def)
	{
		if (def is AskForMinorQuestEmpireActionDefinition)
			return "Quest";
		if (def is AssimilateEmpireActionDefinition)
		{
			if (def.Name == "RazeMinorEmpireAction")
				return "VampirilisRaze";
			return "Assimilate";
		}
		if (def is CreateAllianceEmpireActionDefinition)
			return "Brainwash";
		if (def is EmpireDiplomaticActionDynamicCostDefinition)
			return "Bribe";
		if (def.ResultingDiplomaticRelationState == DiplomaticRelationState.Names.Minor.War)
			return "War";
		if (def.Name == "FirstContactEmpireAction")
			return "FirstContact";
		if (def.TemporaryEffect == "MinorRelationWithMajorDevelopmentGrants")
			return "DevelopmentGrants";
		if (def is EmpireDiplomaticMigrationActionDefinition)
			return "SelectiveMigration";
		if (def is EmpireDiplomaticGivePopulationAsShipActionDefinition)
			return "GivePopulationAsShip";
		if (def.Name == "EmpireDiplomaticEssenceAction")
			return "CollectEssence";
		return null;
	}

	/// <summary>
	/// Builds the costs of one diplomatic term, as seen by the reference empire, for a given
	/// provider and receiver. Buyout values are set to zero. A cost entry that is neither a
	/// DiplomaticCost nor a DiplomaticCustomCost keeps the value -1. If a cost throws, the error is
	/// logged and the snapshot is still returned; entries filled before the failure are kept and
	/// later entries stay null.
	/// </summary>
	private static CostsSnapshot GenerateCostSnapshot(Empire empireReference, Empire empireWhichProvides, Empire empireWhichReceives, DiplomaticTermDefinition diplomaticTerm)
	{
		var costsSnapshot = new CostsSnapshot();
		try
		{
			costsSnapshot.BuyoutCost = 0f;
			costsSnapshot.BuyoutByEmpirePointCost = 0f;
			// Array length follows the term's cost list, so a term with no costs produces an empty
			// array rather than null.
			costsSnapshot.Costs = new CostSnapshot[(diplomaticTerm.DiplomaticCosts != null) ? diplomaticTerm.DiplomaticCosts.Length : 0];
			if (diplomaticTerm.DiplomaticCosts != null)
			{
				for (int i = 0; i < diplomaticTerm.DiplomaticCosts.Length; i++)
				{
					IDiplomaticCost idiplomaticCost = diplomaticTerm.DiplomaticCosts[i];
					// Sentinel value that stays in place when the cost object is of neither known
					// kind.
					float cost = -1f;
					DiplomaticCost diplomaticCost = idiplomaticCost as DiplomaticCost;
					if (diplomaticCost != null)
						cost = diplomaticCost.GetValueFor(empireReference, empireReference, empireWhichProvides, empireWhichReceives);
					DiplomaticCustomCost diplomaticCustomCost = idiplomaticCost as DiplomaticCustomCost;
					if (diplomaticCustomCost != null)
						cost = diplomaticCustomCost.GetValueFor(empireReference, empireReference, empireWhichProvides, empireWhichReceives);
					costsSnapshot.Costs[i] = new CostSnapshot(idiplomaticCost.ResourceName, cost, true, true);
				}
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError("Invalid cost for {0}.", new object[]
			{
				diplomaticTerm.Name
			});
			Diagnostics.LogException(ex);
		}
		return costsSnapshot;
	}

	/// <summary>
	/// Resolves the message's URI segments to objects and fills two parallel lists: the numeric id
	/// and the runtime type name of each object. Entities give their GUID and tradables their UID.
	/// An object that is neither, or whose id is zero, is logged and left out, so both lists always
	/// have the same length. Both lists are assigned even after a failure, holding whatever was
	/// gathered before the exception.
	/// </summary>
	private void ProcessSynchronizationMessage(SynchronizationTypeByGuidMessage synchronizationTypeByGuidMessage)
	{
		var guids = new List<ulong>();
		var typeNames = new System.Collections.Generic.List<string>();
		try
		{
			IUriService uriService = Services.GetService<IUriService>();
			IEnumerable<object> objects = uriService.GetObjects(synchronizationTypeByGuidMessage.Segments);
			foreach (object element in objects)
			{
				ulong id = 0uL;
				var gameEntity = element as IGameEntity;
				if (gameEntity != null)
				{
					id = (ulong)gameEntity.GUID;
				}
				else
				{
					var tradable = element as Tradable;
					if (tradable != null)
					{
						id = tradable.UID;
					}
				}
				// Zero serves as the "no id found" marker, so an entity whose GUID is zero is also
				// rejected here.
				if (id == 0uL)
				{
					Diagnostics.LogError(Diagnostics.Flags.All, "The element must be a game entity or a tradable. Type={0}", new object[]
					{
						element.GetType().Name
					});
				}
				else
				{
					guids.Add(id);
					typeNames.Add(element.GetType().Name);
				}
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogException(Diagnostics.Flags.All, ex);
			Diagnostics.LogError(Diagnostics.Flags.All, "Failed to retrieve game entities for uri '{0}'.", new object[]
			{
				synchronizationTypeByGuidMessage.Uri
			});
		}
		synchronizationTypeByGuidMessage.GameEntityGuid = guids;
		synchronizationTypeByGuidMessage.GameEntityType = typeNames;
	}

	/// <summary>
	/// Same pattern as the GUID variant, but for datatable elements: it fills parallel name and
	/// type-name arrays, logs and skips any object that is not a datatable element, and assigns
	/// partial arrays even if enumeration throws.
	/// </summary>
	private void ProcessSynchronizationMessage(SynchronizationDatatableElementsMessage synchronizationDatatableElementsMessage)
	{
		var names = new System.Collections.Generic.List<string>();
		var typeNames = new System.Collections.Generic.List<string>();
		try
		{
			IUriService uriService = Services.GetService<IUriService>();
			IEnumerable<object> objects = uriService.GetObjects(synchronizationDatatableElementsMessage.Segments);
			foreach (object element in objects)
			{
				IDatatableElement datatableElement = element as IDatatableElement;
				if (datatableElement == null)
				{
					Diagnostics.LogError(Diagnostics.Flags.All, "The element must be a datatable element.");
				}
				else
				{
					names.Add(datatableElement.Name);
					typeNames.Add(datatableElement.GetType().Name);
				}
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogException(Diagnostics.Flags.All, ex);
			Diagnostics.LogError(Diagnostics.Flags.All, "Failed to retrieve datatable element for uri '{0}'.", new object[]
			{
				synchronizationDatatableElementsMessage.Uri
			});
		}
		synchronizationDatatableElementsMessage.DatatableElementName = names.ToArray();
		synchronizationDatatableElementsMessage.DatatableElementType = typeNames.ToArray();
	}

	/// <summary>
	/// Serves a generic REST query by serializing every object the URI resolves to into a fresh
	/// stream holder. On failure it writes an error response into the same stream instead: 400 for
	/// BadRequestException, 404 for NotFoundException, and 500 for anything else, with the
	/// exception attached only in the 500 case. The reader is attached after the try/catch, so the
	/// caller always receives a stream, whether it holds data or an error.
	/// </summary>
	private void ProcessDefaultRestMessage(RestRequestMessage restRequestMessage)
	{
		AIStreamHolderController.StreamHolders unusedStreamHolder = this.SafeStreamHolderRepository.GetUnusedStreamHolder(restRequestMessage);
		try
		{
			// Materializes the lazy enumeration before serializing, so resolution errors surface
			// here and are turned into an error response instead of breaking partway through the
			// JSON output.
			var objects = new System.Collections.Generic.List<object>();
			var uriService = Services.GetService<IUriService>();
			IEnumerable<object> collection = uriService.GetObjects(restRequestMessage.Segments);
			objects.AddRange(collection);
			Helper.SerializeResponseToStream(this.JsonRepository.JsonSerializer, unusedStreamHolder.GetStreamWriter(), objects);
		}
		catch (Exception ex)
		{
			Diagnostics.LogException(Diagnostics.Flags.All, ex);
			Diagnostics.LogError(Diagnostics.Flags.All, "Failed to retrieve object for uri '{0}'. Serialize error response.", new object[]
			{
				restRequestMessage.Uri
			});
			if (ex is BadRequestException)
			{
				Helper.SerializeErrorResponseToStream(this.JsonRepository.JsonSerializer, unusedStreamHolder.GetStreamWriter(), "Bad Request", 400, null);
			}
			else if (ex is NotFoundException)
			{
				Helper.SerializeErrorResponseToStream(this.JsonRepository.JsonSerializer, unusedStreamHolder.GetStreamWriter(), "File not found", 404, null);
			}
			else
			{
				Helper.SerializeErrorResponseToStream(this.JsonRepository.JsonSerializer, unusedStreamHolder.GetStreamWriter(), "Internal server error", 500, this.ExceptionError(ex));
			}
		}
		restRequestMessage.ContentStream = unusedStreamHolder.GetStreamReader();
	}

	/// <summary>
	/// Describes, for one empire, the slots and compatible modules of a hull and role pair by
	/// building a throwaway ship design. Any missing empire, defense agency, database, hull or role
	/// makes it return silently, leaving the message's slot and module arrays unset. The temporary
	/// design is created and bound to the phantom garrison under a lock on that garrison, so its
	/// ship has a simulation object that prerequisite checks can evaluate. It is unbound and
	/// disposed once the snapshot is built.
	/// </summary>
	private void SynchronizeShipDesignLayout(SynchronizationShipLayoutMessage synchronizationShipLayoutMessage)
	{
		var empire = this.Game.Target.Empires[synchronizationShipLayoutMessage.EmpireIndex];
		if (empire == null)
		{
			return;
		}
		var departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			return;
		}
		string hullName = synchronizationShipLayoutMessage.ShipHull;
		string roleName = synchronizationShipLayoutMessage.ShipRole;
		var hullDatabase = Databases.GetDatabase<HullDefinition>(false);
		if (hullDatabase == null)
		{
			return;
		}
		var roleDatabase = Databases.GetDatabase<ShipRoleDefinition>(false);
		if (roleDatabase == null)
		{
			return;
		}
		var moduleDatabase = Databases.GetDatabase<ModuleDefinition>(false);
		if (moduleDatabase == null)
		{
			return;
		}
		HullDefinition hullDefinition;
		if (!hullDatabase.TryGetValue(hullName, out hullDefinition))
		{
			return;
		}
		ShipRoleDefinition roleDefinition;
		if (!roleDatabase.TryGetValue(roleName, out roleDefinition))
		{
			return;
		}
		// Holding the garrison lock keeps the child count used for the temporary GUID, and the
		// bind and unbind, consistent with any other code that locks the same garrison.
		lock (departmentOfDefense.PhantomGarrison)
		{
			ShipDesign shipDesign = null;
			try
			{
				// The temporary GUID places the empire bit high and adds the garrison's current
				// child count. For empire index 2 with 5 children: 1 << 2 = 4, then 4 << 30 =
				// 4294967296, plus 5 gives 4294967301.
				ulong temporaryGuid = (ulong)(1 << empire.Index) << 30;
				temporaryGuid += (ulong)departmentOfDefense.PhantomGarrison.SimulationObject.Children.Count;
				shipDesign = departmentOfDefense.CreateShipDesign((GameEntityGUID)temporaryGuid, ShipDesign.ModelInvalid, 0u);
				departmentOfDefense.BindShipToPhantomGarrison(shipDesign.Ship, true);
				shipDesign.SetHull(hullDefinition);
				shipDesign.SetRole(roleDefinition, false);
				// One slot snapshot per layout slot, in layout order, so slot indexes used
				// elsewhere in the message refer to positions in this array.
				synchronizationShipLayoutMessage.AvailableSlots = new ShipLayoutSlotSnapshot[shipDesign.Layout.Slots.Count];
				for (int i = 0; i < shipDesign.Layout.Slots.Count; i++)
				{
					Slot slot = shipDesign.Layout.Slots[i];
					// Slot availability is judged only on prerequisites tagged Discard, evaluated
					// against the design's slot prerequisite context.
					bool areValid = Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(shipDesign.SlotPrerequisitesContext, slot.Definition, new string[]
					{
						SlotDefinition.Tags.Discard
					});
					var costsSnapshot = new CostsSnapshot();
					if (slot.Definition.Costs != null)
					{
						costsSnapshot.Costs = new CostSnapshot[slot.Definition.Costs.Length];
						for (int j = 0; j < slot.Definition.Costs.Length; j++)
						{
							ICost cost = slot.Definition.Costs[j];
							// Each slot cost is priced for this empire with production bonuses
							// applied and is flagged as instant but not instant on completion.
							costsSnapshot.Costs[j] = new CostSnapshot(cost.ResourceName, DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, slot.Definition, cost, null), true, false);
						}
					}
					ShipLayoutSlotSnapshot.ModuleCategory[] categories;
					if (slot.Definition.RestrictedModuleCategories == null)
					{
						categories = new ShipLayoutSlotSnapshot.ModuleCategory[0];
					}
					else
					{
						categories = new ShipLayoutSlotSnapshot.ModuleCategory[slot.Definition.RestrictedModuleCategories.Length];
						for (int k = 0; k < slot.Definition.RestrictedModuleCategories.Length; k++)
						{
							// Translates the engine's module categories into the snapshot enum.
							// Bridge and COUNT both become None, and any value without a case
							// leaves the entry at the enum's default.
							switch (slot.Definition.RestrictedModuleCategories[k])
							{
							case ModuleCategory.Weapon:
								categories[k] = ShipLayoutSlotSnapshot.ModuleCategory.Weapon;
								break;
							case ModuleCategory.Defense:
								categories[k] = ShipLayoutSlotSnapshot.ModuleCategory.Defense;
								break;
							case ModuleCategory.Support:
								categories[k] = ShipLayoutSlotSnapshot.ModuleCategory.Support;
								break;
							case ModuleCategory.Bridge:
								categories[k] = ShipLayoutSlotSnapshot.ModuleCategory.None;
								break;
							case ModuleCategory.Destruction:
								categories[k] = ShipLayoutSlotSnapshot.ModuleCategory.Destruction;
								break;
							case ModuleCategory.Squadron:
								categories[k] = ShipLayoutSlotSnapshot.ModuleCategory.Squadron;
								break;
							case ModuleCategory.COUNT:
								categories[k] = ShipLayoutSlotSnapshot.ModuleCategory.None;
								break;
							}
						}
					}
					synchronizationShipLayoutMessage.AvailableSlots[i] = new ShipLayoutSlotSnapshot
					{
						ArePrerequisitesValid = areValid,
						IsHidden = slot.Definition.IsHidden,
						LinkedSlots = this.GetLinkedSlots(slot, shipDesign.Layout),
						SlotName = slot.Definition.Name,
						ModuleCostMultiplier = slot.Definition.ModuleCostMultiplier,
						Costs = costsSnapshot,
						Categories = categories
					};
				}
				// A module is listed only if it is visible, its prerequisites pass against the
				// temporary ship, and at least one slot can bind it. Its SlotIndexes list every
				// slot that can hold it.
				var availableModules = new System.Collections.Generic.List<ShipLayoutModuleSnapshot>();
				var prerequisiteContext = new PrerequisiteContext(shipDesign.Ship.SimulationObject);
				// Registers the ship's simulation object under the interpreter's context name, so
				// prerequisite expressions that refer to the context resolve to this ship.
				prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, shipDesign.Ship.SimulationObject);
				var slotIndexes = new System.Collections.Generic.List<int>();
				foreach (var moduleDefinition in moduleDatabase)
				{
					if (!moduleDefinition.IsHidden)
					{
						if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, moduleDefinition))
						{
							// The index list is reused across modules and cleared for each one;
							// ToArray below copies it, so earlier snapshots are unaffected.
							slotIndexes.Clear();
							for (int l = 0; l < shipDesign.Layout.Slots.Count; l++)
							{
								if (shipDesign.Layout.Slots[l].Definition.CanModuleBeBound(moduleDefinition, shipDesign.SlotPrerequisitesContext))
								{
									slotIndexes.Add(l);
								}
							}
							if (slotIndexes.Count > 0)
							{
								availableModules.Add(new ShipLayoutModuleSnapshot
								{
									ModuleName = moduleDefinition.Name,
									SlotIndexes = slotIndexes.ToArray()
								});
							}
						}
					}
				}
				synchronizationShipLayoutMessage.AvailableModules = availableModules.ToArray();
			}
			catch (Exception ex)
			{
				Diagnostics.LogError(Diagnostics.Flags.All, "Invalid error while sync ship layout. {0}", ex.ToString());
				Diagnostics.LogException(Diagnostics.Flags.All, ex);
			}
			// Runs after the catch, so a failure while filling slots or modules still unbinds and
			// disposes the temporary design and the garrison does not keep it.
			lock (departmentOfDefense.PhantomGarrison)
			{
				departmentOfDefense.UnbindShipFromPhantomGarrison(shipDesign.Ship, true);
			}
			shipDesign.Dispose();
		}
	}

	/// <summary>
	/// Fills one constructible snapshot per element of the requested element type, holding its
	/// name, a buildable flag and, optionally, costs. Prices are resolved for the entity found by
	/// ContextGuid; for "law" elements that entity must be an empire, and its senate then becomes
	/// the context. When the message is a SyncTechnologies, a technology state is also appended for
	/// each snapshot, so both lists stay parallel. If the context entity is missing, the method
	/// returns before adding anything, and any unexpected exception is logged with the element
	/// type.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncPrerequisite syncPrerequisite)
	{
		try
		{
			var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			ICostResolutionContext costResolutionContext;
			if (!gameEntityRepositoryService.TryGetValue((GameEntityGUID)syncPrerequisite.ContextGuid, out costResolutionContext))
			{
				return;
			}
			KeyValuePair<Cyrotor.StaticString, object>[] additionalParameters = null;
			// Laws are evaluated against the senate rather than the empire, and the senate's
			// simulation object is passed to cost formulas under the name "Senate".
			if (syncPrerequisite.ElementType == "law")
			{
				var empire = costResolutionContext as Empire;
				if (empire == null)
				{
					return;
				}
				var senat = empire.GetSenat();
				if (senat == null)
				{
					return;
				}
				additionalParameters = new KeyValuePair<Cyrotor.StaticString, object>[]
				{
					new KeyValuePair<Cyrotor.StaticString, object>("Senate", senat.SimulationObject)
				};
				costResolutionContext = senat;
			}
			var prerequisiteContext = new PrerequisiteContext
			{
				SimulationObject = 
			costResolutionContext.SimulationObject
			};
			// The prerequisite context registers its own simulation object under the interpreter
			// context name, so expressions resolve against the empire or senate chosen above.
			prerequisiteContext.Register(InterpreterContext.ContextName, prerequisiteContext.SimulationObject);
			var flags = syncPrerequisite.FlagArray;
			var syncTechnologies = syncPrerequisite as SyncTechnologies;
			DepartmentOfScience departmentOfScience = null;
			// Technology sync needs the empire's science agency for the per-element state, so a
			// non-empire context ends the whole request.
			if (syncTechnologies != null)
			{
				var scienceEmpire = costResolutionContext as Empire;
				if (scienceEmpire == null)
				{
					return;
				}
				departmentOfScience = scienceEmpire.GetAgency<DepartmentOfScience>();
			}
			// Elements are named by IConstructible first and IDatatableElement second; anything
			// else is logged and skipped without a snapshot.
			foreach (object element in RestSegmentMethods.GetElements(syncPrerequisite.ElementType))
			{
				var constructibleElement = element as IConstructible;
				string elementName = "unknown";
				if (constructibleElement != null)
				{
					elementName = constructibleElement.Name;
				}
				else
				{
					IDatatableElement datatableElement = element as IDatatableElement;
					if (datatableElement == null)
					{
						Diagnostics.LogError("Not a constructible nor a datatable element... what can I do? ElemenType={0}", new object[]
						{
							element.GetType().Name
						});
						continue;
					}
					elementName = datatableElement.Name;
				}
				// When filters are given, elements that cannot provide prerequisites are dropped,
				// as are elements failing any of the filter flags. Filtering happens before the
				// buildable check.
				if (syncPrerequisite.Filters != null)
				{
					var iprerequisiteProvider = element as IPrerequisiteProvider;
					if (iprerequisiteProvider == null)
					{
						continue;
					}
					if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites_AllFlagsOnly(prerequisiteContext, iprerequisiteProvider, syncPrerequisite.Filters))
					{
						continue;
					}
				}
				// Defaults to buildable, so elements are reported buildable whenever prerequisites
				// are not requested.
				bool isBuildable = true;
				if (syncPrerequisite.NeedPrerequisites)
				{
					var prerequisiteProvider = element as IPrerequisiteProvider;
					var iMetaPrerequisiteProvider = element as IMetaPrerequisiteProvider;
					// With prerequisites requested, an element offering neither normal nor meta
					// prerequisites is dropped rather than reported.
					if (prerequisiteProvider == null && iMetaPrerequisiteProvider == null)
					{
						continue;
					}
					try
					{
						// A throwing prerequisite is logged and treated as not buildable, so one
						// bad definition does not abort the loop.
						isBuildable = PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, prerequisiteProvider, iMetaPrerequisiteProvider, flags);
					}
					catch (Exception ex)
					{
						Diagnostics.LogError("Invalid prerequisite for {0}. Exception={1}.", new object[]
						{
							elementName,
							ex.ToString()
						});
						isBuildable = false;
					}
				}
				var costsSnapshot = new CostsSnapshot();
				// Costs are computed only when requested and, if prerequisites were also
				// requested, only for buildable elements; otherwise the snapshot gets an empty
				// cost array.
				if (syncPrerequisite.NeedCosts && (!syncPrerequisite.NeedPrerequisites || isBuildable))
				{
					try
					{
						var icostProvider = element as ICostProvider;
						// An element without costs is skipped entirely here: no snapshot is added,
						// and for technology sync no state is added either.
						if (icostProvider == null)
						{
							continue;
						}
						if (constructibleElement != null)
						{
							// Money buyout is priced only when the empire allows buyouts, and only
							// for industry constructibles or ship designs. A star-system
							// improvement must also allow fast-forwarding.
							if (costResolutionContext.Empire.CanBuyout && (element is IndustryConstructibleElement || element is ShipDesign))
							{
								var starSystemImprovementDefinition = element as StarSystemImprovementDefinition;
								if (starSystemImprovementDefinition == null || starSystemImprovementDefinition.CanBeFastForwarded)
								{
									costsSnapshot.BuyoutCost = DepartmentOfTheTreasury.GetBuyoutCostWithBonus(costResolutionContext, icostProvider, DepartmentOfTheTreasury.Resources.EmpireMoney);
								}
							}
							if (costResolutionContext.Empire.CanBuyoutWithEmpirePoint)
							{
								costsSnapshot.BuyoutByEmpirePointCost = DepartmentOfTheTreasury.GetBuyoutCostWithBonus(costResolutionContext, icostProvider, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint);
							}
						}
						else
						{
							// Non-constructible elements report -1 for both buyout prices.
							costsSnapshot.BuyoutCost = -1f;
							costsSnapshot.BuyoutByEmpirePointCost = -1f;
						}
						costsSnapshot.Costs = new CostSnapshot[(icostProvider.Costs != null) ? icostProvider.Costs.Length : 0];
						for (int i = 0; i < costsSnapshot.Costs.Length; i++)
						{
							ICost cost = icostProvider.Costs[i];
							Cyrotor.StaticString resourceName = cost.ResourceName;
							// Each resource cost includes production bonuses and, for laws, the
							// Senate parameter; its instant flags are copied from the definition.
							float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, icostProvider, cost, additionalParameters);
							costsSnapshot.Costs[i] = new CostSnapshot(resourceName, productionCostWithBonus, cost.Instant, cost.InstantOnCompletion);
						}
					}
					catch (Exception costException)
					{
						Diagnostics.LogError("Invalid cost for {0}. Exception={1}.", new object[]
						{
							elementName,
							costException.ToString()
						});
						// On a cost failure the element is still reported, with -1 buyouts and no
						// costs, so the client sees it as priced invalidly rather than missing.
						costsSnapshot.BuyoutCost = -1f;
						costsSnapshot.BuyoutByEmpirePointCost = -1f;
						costsSnapshot.Costs = new CostSnapshot[0];
					}
				}
				else
				{
					costsSnapshot.Costs = new CostSnapshot[0];
				}
				syncPrerequisite.ConstructibleDataSnapshots.Add(new ConstructibleDataSnapshot
				{
					Name = elementName,
					CostsSnapshot = costsSnapshot,
					IsBuildable = isBuildable
				});
				// Appended right after the snapshot, so TechnologyStates[k] belongs to
				// ConstructibleDataSnapshots[k].
				if (syncTechnologies != null)
				{
					ScienceConstructibleElement.State technologyState = departmentOfScience.GetTechnologyState(constructibleElement as ScienceConstructibleElement);
					syncTechnologies.TechnologyStates.Add((int)technologyState);
				}
			}
		}
		catch (Exception exception)
		{
			Diagnostics.LogException(Diagnostics.Flags.All, exception);
			Diagnostics.LogError(Diagnostics.Flags.All, "Failed to retrieve object for uri '{0}'. Serialize error response.", new object[]
			{
				syncPrerequisite.ElementType
			});
		}
	}

	/// <summary>
	/// Lists the diplomatic actions a major empire can currently take, each with its target empire
	/// index and costs. Pirate actions are checked once against the major empire and point at the
	/// first pirate empire found, or -1 if there is none. Other empire actions are checked against
	/// each eligible minor empire and yield one snapshot per executable pair. If the major empire
	/// GUID does not resolve, nothing is added.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncDiplomaticAction syncDiplomaticAction)
	{
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

		MajorEmpire majorEmpire;
		if (!gameEntityRepositoryService.TryGetValue<MajorEmpire>((GameEntityGUID)syncDiplomaticAction.MajorEmpireGuid, out majorEmpire))
		{
			return;
		}
		var gameService = Services.GetService<IGameService>();
		var game = gameService.Game as Game;
		var entityActionContext_EmpireWithRelation = new EntityActionContext_EmpireWithRelation();
		var database = Databases.GetDatabase<EntityActionDefinition>(false);
		int relatedEmpireIndex = -1;
		// One reusable parameter slot for the read-only trend given to dynamic cost formulas; it
		// is overwritten before every minor-empire pricing, so no value carries over between
		// pairs.
		KeyValuePair<Cyrotor.StaticString, object>[] additionalParameters = new KeyValuePair<Cyrotor.StaticString, object>[]
		{
			new KeyValuePair<Cyrotor.StaticString, object>(EmpireDiplomaticActionDynamicCostDefinition.ReadOnlyTrend, 0)
		};
		// Only the first pirate empire found is used as the target of every pirate action.
		for (int i = 0; i < game.Empires.Length; i++)
		{
			Empire empire = game.Empires[i];
			if (empire is PirateEmpire)
			{
				relatedEmpireIndex = empire.EmpireIndex;
				break;
			}
		}
		foreach (var definition in database)
		{
			var pirateDiplomaticActionDefinition = definition as PirateDiplomaticActionDefinition;
			if (pirateDiplomaticActionDefinition != null)
			{
				if (!pirateDiplomaticActionDefinition.CanBeExecuted(majorEmpire, null))
				{
					continue;
				}

				var diplomaticActionSnapshot = new DiplomaticActionSnapshot
				{
					ActionName = pirateDiplomaticActionDefinition.Name,
					ActionType = pirateDiplomaticActionDefinition.Name
				};
				try
				{
					var costs = pirateDiplomaticActionDefinition.Costs;
					var costsSnapshot = new CostsSnapshot();
					costsSnapshot.Costs = new CostSnapshot[costs.Length];
					for (int l = 0; l < costs.Length; l++)
					{
						ICost pirateCost = costs[l];
						float pirateCostValue = DepartmentOfTheTreasury.GetProductionCostWithBonus(majorEmpire, pirateDiplomaticActionDefinition, pirateCost, null);
						costsSnapshot.Costs[l] = new CostSnapshot(pirateCost.ResourceName, pirateCostValue, true, false);
					}
					diplomaticActionSnapshot.CostsSnapshot = costsSnapshot;
				}
				catch (Exception ex)
				{
					Diagnostics.LogError("Invalid diplomatic action. Exception: {0}", new object[]
					{
						ex.ToString()
					});
				}
				diplomaticActionSnapshot.EmpireIndex = relatedEmpireIndex;
				// Added even when costing failed; in that case the snapshot has no costs assigned.
				syncDiplomaticAction.DiplomaticActionSnapshots.Add(diplomaticActionSnapshot);
			}
			else
			{
				var empireDiplomaticActionDefinition = definition as EmpireDiplomaticActionDefinition;
				if (empireDiplomaticActionDefinition == null)
				{
					continue;
				}
				var isDynamicCost = empireDiplomaticActionDefinition is EmpireDiplomaticActionDynamicCostDefinition;
				for (int m = 0; m < game.Empires.Length; m++)
				{
					var minorEmpire = game.Empires[m] as MinorEmpire;
					if (minorEmpire == null)
					{
						continue;
					}
					// Integrated minors are never targets, and enslaved minors are targets only
					// for their own owner.
					if (minorEmpire.OwnershipType == MinorEmpireOwnershipType.Integration)
					{
						continue;
					}
					if (minorEmpire.OwnershipType == MinorEmpireOwnershipType.Slavery && minorEmpire.Owner != majorEmpire)
					{
						continue;
					}
					// The shared context object is refilled for each pair before CanBeExecuted
					// reads it.
					entityActionContext_EmpireWithRelation.SetValues(majorEmpire, minorEmpire);
					string actionTypeFromDefinition = null;
					if (!empireDiplomaticActionDefinition.CanBeExecuted(majorEmpire, entityActionContext_EmpireWithRelation, null))
					{
						continue;
					}

					// Definitions without a known action type are skipped even when they could be
					// executed.
					actionTypeFromDefinition = GetActionTypeFromDefinition(empireDiplomaticActionDefinition);
					if (actionTypeFromDefinition == null)
					{
						continue;
					}
					bool prerequisitesMet = true;
					// Every diplomacy prerequisite must pass for this major and minor pair; the
					// first failure stops the check.
					for (int j = 0; j < empireDiplomaticActionDefinition.DiplomacyPrerequisites.Length; j++)
					{
						EmpireDiplomaticRelationPrerequisite empireDiplomaticRelationPrerequisite = empireDiplomaticActionDefinition.DiplomacyPrerequisites[j];
						if (!empireDiplomaticRelationPrerequisite.Check(majorEmpire, minorEmpire))
						{
							prerequisitesMet = false;
							break;
						}
					}
					if (prerequisitesMet)
					{
						var minorActionSnapshot = new DiplomaticActionSnapshot();
						minorActionSnapshot.ActionName = empireDiplomaticActionDefinition.Name;
						minorActionSnapshot.ActionType = actionTypeFromDefinition;
						float objectValue = 0f;
						// Only dynamic-cost actions read the minor's trend toward the major; all
						// others price with a trend of 0.
						if (isDynamicCost)
						{
							var departmentOfForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
							objectValue = departmentOfForeignAffairs.GetMinorRelationTrend(majorEmpire);
						}
						additionalParameters[0] = new KeyValuePair<Cyrotor.StaticString, object>(EmpireDiplomaticActionDynamicCostDefinition.ReadOnlyTrend, objectValue);
						try
						{
							ICost[] allCosts = empireDiplomaticActionDefinition.GetAllCosts(minorEmpire);
							var minorCostsSnapshot = new CostsSnapshot();
							minorCostsSnapshot.Costs = new CostSnapshot[allCosts.Length];
							for (int n = 0; n < allCosts.Length; n++)
							{
								ICost actionCost = allCosts[n];
								float actionCostValue = DepartmentOfTheTreasury.GetProductionCostWithBonus(majorEmpire, empireDiplomaticActionDefinition, actionCost, additionalParameters);
								minorCostsSnapshot.Costs[n] = new CostSnapshot(actionCost.ResourceName, actionCostValue, true, false);
							}
							minorActionSnapshot.CostsSnapshot = minorCostsSnapshot;
						}
						catch (Exception costException)
						{
							Diagnostics.LogError("Invalid diplomatic action. Exception: {0}", new object[]
							{
								costException.ToString()
							});
						}
						minorActionSnapshot.EmpireIndex = minorEmpire.Index;
						syncDiplomaticAction.DiplomaticActionSnapshots.Add(minorActionSnapshot);
					}
				}
			}
		}
	}

	/// <summary>
	/// Collects named cost entries that depend on the faction into two parallel lists, names and
	/// values. Possible entries are the outpost buyout price, the costs of the first
	/// reclaim-mothership action, and the costs of the first super-colonize action, each added only
	/// when the empire has the matching ability. An unknown empire GUID adds nothing.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncFactionSpecific syncFactionSpecific)
	{
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Empire empire;
		if (!gameEntityRepositoryService.TryGetValue<Empire>((GameEntityGUID)syncFactionSpecific.MajorEmpireGuid, out empire))
		{
			return;
		}
		var departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null && departmentOfTheInterior.CanBuyOutposts)
		{
			syncFactionSpecific.FactionSpecificNames.Add("OutpostBuyoutCost");
			// Only the money buyout is given; the empire-point buyout is 0 and no resource costs
			// are attached.
			syncFactionSpecific.FactionSpecificValues.Add(new CostsSnapshot
			{
				BuyoutByEmpirePointCost = 0f,
				BuyoutCost = DepartmentOfTheTreasury.GetOutpostBuyoutCost(null, empire),
				Costs = null
			});
		}
		if (empire.HasMotherships)
		{
			var database = Databases.GetDatabase<EntityActionDefinition>(false);
			foreach (var actionDefinition in database)
			{
				var reclaimMothershipFleetActionDefinition = actionDefinition as ReclaimMothershipFleetActionDefinition;
				if (reclaimMothershipFleetActionDefinition == null)
				{
					continue;
				}
				try
				{
					var costsSnapshot = new CostsSnapshot();
					costsSnapshot.Costs = new CostSnapshot[reclaimMothershipFleetActionDefinition.Costs.Length];
					for (int i = 0; i < reclaimMothershipFleetActionDefinition.Costs.Length; i++)
					{
						ICost cost = reclaimMothershipFleetActionDefinition.Costs[i];
						costsSnapshot.Costs[i] = new CostSnapshot(cost.ResourceName, DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, reclaimMothershipFleetActionDefinition, cost, null), true, false);
					}
					syncFactionSpecific.FactionSpecificNames.Add("ReclaimMotherShipCosts");
					syncFactionSpecific.FactionSpecificValues.Add(costsSnapshot);
					// Stops after the first matching definition, whether costing succeeded or not,
					// so at most one entry of this kind is added.
					break;
				}
				catch (Exception ex)
				{
					Diagnostics.LogError("Invalid Reclaim mothership action. Exception: {0}", new object[]
					{
						ex.ToString()
					});
					break;
				}
			}
		}
		if (empire.HasSuperColonizer)
		{
			var database = Databases.GetDatabase<EntityActionDefinition>(false);
			foreach (var actionDefinition in database)
			{
				var superColonizeFleetActionDefinition = actionDefinition as SuperColonizeFleetActionDefinition;
				if (superColonizeFleetActionDefinition == null)
				{
					continue;
				}
				try
				{
					var costsSnapshot = new CostsSnapshot();
					costsSnapshot.Costs = new CostSnapshot[superColonizeFleetActionDefinition.Costs.Length];
					for (int i = 0; i < superColonizeFleetActionDefinition.Costs.Length; i++)
					{
						ICost cost = superColonizeFleetActionDefinition.Costs[i];
						costsSnapshot.Costs[i] = new CostSnapshot(cost.ResourceName, DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, superColonizeFleetActionDefinition, cost, null), true, false);
					}
					syncFactionSpecific.FactionSpecificNames.Add("SuperColonizeCosts");
					syncFactionSpecific.FactionSpecificValues.Add(costsSnapshot);
					break;
				}
				catch (Exception ex)
				{
					Diagnostics.LogError("Invalid Super Colonize action. Exception: {0}", new object[]
					{
						ex.ToString()
					});
					break;
				}
			}
		}
	}

	/// <summary>
	/// Produces one entry for every diplomatic term definition and every other major empire, seen
	/// from the reference empire. For example, with three other majors and ten term definitions, it
	/// adds 30 entries. Terms whose technology prerequisites fail for the reference empire carry
	/// the technology flag as their failure and empty cost snapshots.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncDiplomaticTerm message)
	{
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Empire empire;
		if (!gameEntityRepositoryService.TryGetValue<Empire>((GameEntityGUID)message.ReferenceGuid, out empire))
		{
			return;
		}
		var database = Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
		var gameService = Services.GetService<IGameService>();
		var game = gameService.Game as Game;
		for (int i = 0; i < game.Empires.Length; i++)
		{
			Empire otherEmpire = game.Empires[i];
			// Skips the reference empire by comparing empire indexes, then keeps only major
			// empires.
			if (empire.Index != otherEmpire.Index)
			{
				if (otherEmpire is MajorEmpire)
				{
					foreach (var element in database)
					{
						var diplomaticTermDefinition = element as DiplomaticTermDefinition;
						if (diplomaticTermDefinition == null)
						{
							continue;
						}
						var globalPrerequisitesValidationSnapshot = new PrerequisitesSnapshot();
						var referenceProposesAndProvidesCost = new CostsSnapshot();
						var referenceProposesAndReceivesCost = new CostsSnapshot();
						if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(empire, diplomaticTermDefinition, this.technologyPrerequisiteFlag))
						{
							// Two directions are priced: the reference empire provides the term to
							// the other empire, or it receives the term from it. The reference
							// empire is the evaluating empire in both.
							referenceProposesAndProvidesCost = GenerateCostSnapshot(empire, empire, otherEmpire, diplomaticTermDefinition);
							referenceProposesAndReceivesCost = GenerateCostSnapshot(empire, otherEmpire, empire, diplomaticTermDefinition);
						}
						else
						{
							globalPrerequisitesValidationSnapshot = new PrerequisitesSnapshot
							{
								Failures = this.technologyPrerequisiteFlag
							};
						}
						message.DiplomaticTerms.Add(new DiplomaticTermDataSnapshot
						{
							DiplomaticTermName = diplomaticTermDefinition.Name,
							OtherEmpireIndex = i,
							ReferenceEmpireIndex = empire.Index,
							ReferenceProposesAndProvides = referenceProposesAndProvidesCost,
							ReferenceProposesAndReceives = referenceProposesAndReceivesCost,
							GlobalPrerequisites = globalPrerequisitesValidationSnapshot
						});
					}
				}
			}
		}
	}

	/// <summary>
	/// Prices each requested recipe for the given empire, keeping production bonuses and the
	/// instant flags of each cost. Recipes that do not resolve are skipped, so RecipeCosts can be
	/// shorter than RecipeGuids. For example, three GUIDs with the second one missing produce two
	/// entries, for the first and third recipes.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncRecipeCost message)
	{
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Empire empire;
		if (!gameEntityRepositoryService.TryGetValue<Empire>((GameEntityGUID)message.MajorEmpireGuid, out empire))
		{
			return;
		}
		for (int i = 0; i < message.RecipeGuids.Count; i++)
		{
			Recipe recipe;
			if (gameEntityRepositoryService.TryGetValue<Recipe>((GameEntityGUID)message.RecipeGuids[i], out recipe))
			{
				var costsSnapshot = new CostsSnapshot();
				costsSnapshot.Costs = new CostSnapshot[recipe.Costs.Length];
				for (int j = 0; j < recipe.Costs.Length; j++)
				{
					ICost cost = recipe.Costs[j];
					costsSnapshot.Costs[j] = new CostSnapshot(cost.ResourceName, DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, recipe, cost, null), cost.Instant, cost.InstantOnCompletion);
				}
				message.RecipeCosts.Add(costsSnapshot);
			}
		}
	}

	/// <summary>
	/// For the current step of a quest, adds one array of gain previews per objective set, with one
	/// entry per start-action preview. A set without previews gets an empty array, so the outer
	/// list still lines up with the objective sets. A missing empire, quest, current step or
	/// objective set list ends the call with nothing added.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncQuestActionGain message)
	{
		var empire = this.Game.Target.Empires[message.EmpireIndex];
		if (empire == null)
		{
			return;
		}
		Quest quest;
		var questRepositoryService = Services.GetService<IQuestRepositoryService>();
		if (!questRepositoryService.TryGetValue((GameEntityGUID)message.QuestInstanceID, out quest))
		{
			return;
		}
		IAIService aiService = Services.GetService<IAIService>();
		QuestStep currentStep = quest.GetCurrentStep();
		if (currentStep == null || currentStep.ObjectiveSets == null)
		{
			return;
		}
		for (int i = 0; i < currentStep.ObjectiveSets.Length; i++)
		{
			QuestObjectiveSet questObjectiveSet = currentStep.ObjectiveSets[i];
			var gainsPerAction = new GainsSnapshot[(questObjectiveSet.StartActionsPreview != null) ? questObjectiveSet.StartActionsPreview.Count : 0];
			if (questObjectiveSet.StartActionsPreview != null)
			{
				for (int j = 0; j < questObjectiveSet.StartActionsPreview.Count; j++)
				{
					GainsSnapshot value = aiService.ComputeQuestGains(questObjectiveSet.StartActionsPreview[j]);
					gainsPerAction[j] = value;
				}
			}
			message.GainsPerObjectiveSet.Add(gainsPerAction);
		}
	}

	/// <summary>
	/// Prices one tradable for every major empire slot, using buyout prices unless the message asks
	/// for sell prices. Each empire gets the money price at position 0 and, when it can buy out
	/// with empire points, the empire-point price at position 1. The method returns without results
	/// if the trading service is gone or the tradable UID is unknown.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncTradable message)
	{
		var weakReference = Services.GetServiceWeakRef<ITradingManagementService>();
		if (!weakReference.IsAlive)
		{
			return;
		}
		Tradable tradable;
		if (!weakReference.Target.TryGetTradableByUID(message.TradableId, out tradable))
		{
			return;
		}
		TradableTransactionType transactionType = TradableTransactionType.Buyout;
		if (message.PriceType == SyncTradable.TradablePriceType.Sell)
		{
			transactionType = TradableTransactionType.Sellout;
		}
		var game = this.Game.Target;
		// Walks only the first MajorEmpiresCount entries of the empire array, and stores each
		// result under the same index.
		for (int i = 0; i < game.MajorEmpiresCount; i++)
		{
			var majorEmpire = game.Empires[i] as MajorEmpire;
			if (majorEmpire != null)
			{
				int priceCount = 1;
				if (majorEmpire.CanBuyoutWithEmpirePoint)
				{
					priceCount++;
				}
				var unitaryPrices = new TradableUnitaryPriceSnapshot.UnitaryPrice[priceCount];
				float moneyPrice = weakReference.Target.GetTradablePrice(transactionType, DepartmentOfTheTreasury.Resources.EmpireMoney, majorEmpire, tradable.Value);
				unitaryPrices[0] = new TradableUnitaryPriceSnapshot.UnitaryPrice
				{
					ResourceName = DepartmentOfTheTreasury.Resources.EmpireMoney,
					Amount = moneyPrice
				};
				if (majorEmpire.CanBuyoutWithEmpirePoint)
				{
					float empirePointPrice = weakReference.Target.GetTradablePrice(transactionType, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, majorEmpire, tradable.Value);
					unitaryPrices[1] = new TradableUnitaryPriceSnapshot.UnitaryPrice
					{
						ResourceName = DepartmentOfTheTreasury.Resources.EmpireEmpirePoint,
						Amount = empirePointPrice
					};
				}
				var tradableUnitaryPriceSnapshot = new TradableUnitaryPriceSnapshot
				{
					PricePerResource = unitaryPrices
				};
				message.PricePerEmpireIndex[i] = tradableUnitaryPriceSnapshot;
			}
		}
	}

	/// <summary>
	/// Finds a definition by name and asks the AI service to compute its gains, passing the
	/// message's current Gains and storing the returned value in their place. The "constructibles"
	/// type uses a direct database lookup. Other types are searched in full, matching on the
	/// datatable name before the constructible name, and the first match by name is used. If
	/// nothing matches, the error is logged and Gains is left untouched.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncElementGain message)
	{
		var name = message.ElementName;
		object definition = null;
		if (message.ElementType == "constructibles")
		{
			var database = Databases.GetDatabase<ConstructibleElement>(false);
			ConstructibleElement constructibleElement;
			if (!database.TryGetValue(name, out constructibleElement))
			{
				Diagnostics.LogError("Cannot found the constructible with name {0}.", new object[]
				{
					name
				});
				return;
			}
			definition = constructibleElement;
		}
		else
		{
			foreach (object element in RestSegmentMethods.GetElements(message.ElementType))
			{
				var datatableElement = element as IDatatableElement;
				string nameToTest;
				if (datatableElement != null)
				{
					nameToTest = datatableElement.Name;
				}
				else
				{
					var constructibleItem = element as IConstructible;
					if (constructibleItem != null)
					{
						nameToTest = constructibleItem.Name;
					}
					else
					{
						Diagnostics.LogError("Not a constructible nor a datatable element... what can I do? ElemenType={0}", new object[]
						{
							element.GetType().Name
						});
						continue;
					}
				}
				if (nameToTest == name)
				{
					definition = element;
					break;
				}
			}
		}
		if (definition == null)
		{
			Diagnostics.LogError("Datatable element {0} cannot be retrieved.", new object[]
			{
				name
			});
			return;
		}
		var aiService = Services.GetService<IAIService>();
		message.Gains = aiService.ComputeGains(definition, message.Gains);
	}

	/// <summary>
	/// Reports the repair and retrofit costs of one ship for its owning empire. Repair is a single
	/// EmpireMoney cost. Retrofit costs are measured against the newest design of the ship's model;
	/// if no such design exists, the retrofit snapshot is left at its defaults. An unknown empire,
	/// missing defense agency or unknown ship ends the call without setting either snapshot.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncShipCosts message)
	{
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Empire empire;
		if (!gameEntityRepositoryService.TryGetValue<Empire>((GameEntityGUID)message.EmpireGuid, out empire))
		{
			return;
		}
		var departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			return;
		}
		Ship ship;
		if (!gameEntityRepositoryService.TryGetValue<Ship>((GameEntityGUID)message.ShipGuid, out ship))
		{
			return;
		}
		var repairCostsSnapshot = new CostsSnapshot();
		float repairCost = DepartmentOfTheTreasury.GetRepairCost(empire, ship);
		try
		{
			repairCostsSnapshot.Costs = new CostSnapshot[1];
			repairCostsSnapshot.Costs[0] = new CostSnapshot("EmpireMoney", repairCost, true, true);
		}
		catch (Exception repairException)
		{
			Diagnostics.LogError("Invalid cost. Exception: {0}", new object[]
			{
				repairException.ToString()
			});
		}
		message.RepairCosts = repairCostsSnapshot;
		var retrofitCostsSnapshot = new CostsSnapshot();
		ShipDesign latestShipDesignOfModel = departmentOfDefense.GetLatestShipDesignOfModel(ship.ShipDesign.Model);
		if (latestShipDesignOfModel != null)
		{
			var retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(empire, ship, latestShipDesignOfModel);
			try
			{
				retrofitCostsSnapshot.Costs = new CostSnapshot[retrofitCosts.Count];
				for (int i = 0; i < retrofitCosts.Count; i++)
				{
					retrofitCostsSnapshot.Costs[i] = new CostSnapshot(retrofitCosts[i].ResourceName, retrofitCosts[i].Value, retrofitCosts[i].Instant, retrofitCosts[i].InstantOnCompletion);
				}
			}
			catch (Exception retrofitException)
			{
				Diagnostics.LogError("Cost. Exception: {0}", new object[]
				{
					retrofitException.ToString()
				});
			}
		}
		message.RetrofitCosts = retrofitCostsSnapshot;
	}

	/// <summary>
	/// For a wrecked mothership, computes what each major empire with motherships would pay to
	/// retrofit it to that empire's latest mothership design. Results are stored by empire index,
	/// and empires without motherships or without a design get no entry.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncWreckedMotherShipCosts message)
	{
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Mothership mothership;
		if (!gameEntityRepositoryService.TryGetValue<Mothership>((GameEntityGUID)message.ShipGuid, out mothership))
		{
			return;
		}
		var game = this.Game.Target;
		for (int i = 0; i < game.MajorEmpiresCount; i++)
		{
			Empire empire = game.Empires[i];
			if (empire.HasMotherships)
			{
				ShipDesign mothershipShipDesign = Mothership.GetLatestMothershipShipDesign(empire);
				if (mothershipShipDesign != null)
				{
					var retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(empire, mothership, mothershipShipDesign);
					var costsSnapshot = new CostsSnapshot();
					try
					{
						costsSnapshot.Costs = new CostSnapshot[retrofitCosts.Count];
						for (int j = 0; j < retrofitCosts.Count; j++)
						{
							costsSnapshot.Costs[j] = new CostSnapshot(retrofitCosts[j].ResourceName, retrofitCosts[j].Value, retrofitCosts[j].Instant, retrofitCosts[j].InstantOnCompletion);
						}
					}
					catch (Exception ex)
					{
						Diagnostics.LogError("Cost. Exception: {0}", new object[]
						{
							ex.ToString()
						});
					}
					message.CostByEmpireIndex[i] = costsSnapshot;
				}
			}
		}
	}

	/// <summary>
	/// Lists every outpost action that can run on the given colonized system, with its costs priced
	/// against that system. Actions whose definition has targets are typed "Steal", and all others
	/// "Boost". A snapshot is added even if costing throws, keeping any costs filled before the
	/// failure.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncOutpostAction message)
	{
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		ColonizedStarSystem colonizedStarSystem;
		if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>((GameEntityGUID)message.OutpostGuid, out colonizedStarSystem))
		{
			return;
		}
		var database = Databases.GetDatabase<EntityActionDefinition>(false);
		foreach (var actionDefinition in database)
		{
			var outpostActionDefinition = actionDefinition as OutpostActionDefinition;
			if (outpostActionDefinition == null)
			{
				continue;
			}
			if (!outpostActionDefinition.CanBeExecuted(colonizedStarSystem, null))
			{
				continue;
			}		
			string outpostActionType;
			if (actionDefinition is OutpostActionWithTargetsDefinition)
			{
				outpostActionType = "Steal";
			}
			else
			{
				outpostActionType = "Boost";
			}
			var costsSnapshot = new CostsSnapshot();
			try
			{
				costsSnapshot.Costs = new CostSnapshot[outpostActionDefinition.Costs.Length];
				for (int i = 0; i < outpostActionDefinition.Costs.Length; i++)
				{
					ICost cost = outpostActionDefinition.Costs[i];
					float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(colonizedStarSystem, outpostActionDefinition, cost, null);
					costsSnapshot.Costs[i] = new CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
				}
			}
			catch (Exception ex)
			{
				Diagnostics.LogError("Invalid outpost action. Exception: {0}", new object[]
				{
					ex.ToString()
				});
			}
			var outpostActionSnapshot = new OutpostActionSnapshot
			{
				ActionName = outpostActionDefinition.Name,
				ActionType = outpostActionType,
				CostsSnapshot = costsSnapshot
			};
			message.OutpostActionSnapshots.Add(outpostActionSnapshot);
		}
	}

	/// <summary>
	/// Lists election actions whose Prerequisite-tagged checks pass for the empire's senate, each
	/// priced against the senate. A definition without costs still produces a snapshot, with its
	/// costs left at the default.
	/// </summary>
	private void ProcessSynchronizationMessage(SyncElectionAction message)
	{
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		MajorEmpire majorEmpire;
		if (!gameEntityRepositoryService.TryGetValue<MajorEmpire>((GameEntityGUID)message.EmpireGuid, out majorEmpire))
		{
			return;
		}
		var senat = majorEmpire.GetSenat();
		var database = Databases.GetDatabase<ElectionActionDefinition>(false);
		foreach (var electionActionDefinition in database)
		{
			if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(senat, electionActionDefinition, new string[]
			{
				ElectionActionDefinition.Tags.Prerequisite
			}))
			{
				var costsSnapshot = new CostsSnapshot();
				if (electionActionDefinition.Costs != null)
				{
					try
					{
						costsSnapshot.Costs = new CostSnapshot[electionActionDefinition.Costs.Length];
						for (int i = 0; i < electionActionDefinition.Costs.Length; i++)
						{
							ICost cost = electionActionDefinition.Costs[i];
							float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(senat, electionActionDefinition, cost, null);
							costsSnapshot.Costs[i] = new CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
						}
					}
					catch (Exception ex)
					{
						Diagnostics.LogError("Invalid outpost action. Exception: {0}", new object[]
						{
							ex.ToString()
						});
					}
				}
				var electionActionDataSnapshot = new ElectionActionDataSnapshot
				{
					ElectionActionName = electionActionDefinition.Name,
					CostsSnapshot = costsSnapshot
				};
				message.ElectionActionData.Add(electionActionDataSnapshot);
			}
		}
	}

	/// <summary>
	/// Converts a slot's editing listeners into their positions in the layout's slot list; a slot
	/// without listeners returns an empty array.
	/// </summary>
	private int[] GetLinkedSlots(Slot slot, ShipDesignLayout layout)
	{
		if (slot.EditingListeners == null)
		{
			return new int[0];
		}
		var slotIndexes = new int[slot.EditingListeners.Length];
		for (int i = 0; i < slot.EditingListeners.Length; i++)
		{
			slotIndexes[i] = layout.Slots.IndexOf(slot.EditingListeners[i]);
		}
		return slotIndexes;
	}

	/// <summary>
	/// Wraps an exception as a one-item sequence, or an empty one for null, so it can be passed as
	/// the detail payload of a 500 error response.
	/// </summary>
	private System.Collections.Generic.IEnumerable<object> ExceptionError(Exception exception)
	{
		if (exception == null)
		{
			yield break;
		}
		yield return exception;
	}

	/// <summary>
	/// Dispatches on the runtime type of the held message. The checks are independent ifs, not
	/// else-ifs, so a message that is an instance of several handled types is run through each
	/// matching handler in this order. Every match follows the same sequence: Process, the handler,
	/// Processed, then notifying the sender. A SyncTechnologies message reaches the
	/// SyncPrerequisite handler, which detects it inside.
	/// </summary>
	protected override void ProcessMessage()
	{
		var restRequestMessage = MessageHolder.Message as RestRequestMessage;
		if (restRequestMessage != null)
		{
			// Process marks the message as in progress before the handler fills it; Processed and
			// the sender callback must come after, once all results are written.
			var message = restRequestMessage;
			message.Process();
			this.ProcessDefaultRestMessage(restRequestMessage);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncPrerequisite = MessageHolder.Message as SyncPrerequisite;
		if (syncPrerequisite != null)
		{
			var message = syncPrerequisite;
			message.Process();
			this.ProcessSynchronizationMessage(syncPrerequisite);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncDiplomaticAction = MessageHolder.Message as SyncDiplomaticAction;
		if (syncDiplomaticAction != null)
		{
			var message = syncDiplomaticAction;
			message.Process();
			this.ProcessSynchronizationMessage(syncDiplomaticAction);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncFactionSpecific = MessageHolder.Message as SyncFactionSpecific;
		if (syncFactionSpecific != null)
		{
			var message = syncFactionSpecific;
			message.Process();
			this.ProcessSynchronizationMessage(syncFactionSpecific);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncDiplomaticTerm = MessageHolder.Message as SyncDiplomaticTerm;
		if (syncDiplomaticTerm != null)
		{
			var message = syncDiplomaticTerm;
			message.Process();
			this.ProcessSynchronizationMessage(syncDiplomaticTerm);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncRecipeCost = MessageHolder.Message as SyncRecipeCost;
		if (syncRecipeCost != null)
		{
			var message = syncRecipeCost;
			message.Process();
			this.ProcessSynchronizationMessage(syncRecipeCost);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncQuestActionGain = MessageHolder.Message as SyncQuestActionGain;
		if (syncQuestActionGain != null)
		{
			var message = syncQuestActionGain;
			message.Process();
			this.ProcessSynchronizationMessage(syncQuestActionGain);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncTradable = MessageHolder.Message as SyncTradable;
		if (syncTradable != null)
		{
			var message = syncTradable;
			message.Process();
			this.ProcessSynchronizationMessage(syncTradable);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncElementGain = MessageHolder.Message as SyncElementGain;
		if (syncElementGain != null)
		{
			var message = syncElementGain;
			message.Process();
			this.ProcessSynchronizationMessage(syncElementGain);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncShipCosts = MessageHolder.Message as SyncShipCosts;
		if (syncShipCosts != null)
		{
			var message = syncShipCosts;
			message.Process();
			this.ProcessSynchronizationMessage(syncShipCosts);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncWreckedMotherShipCosts = MessageHolder.Message as SyncWreckedMotherShipCosts;
		if (syncWreckedMotherShipCosts != null)
		{
			var message = syncWreckedMotherShipCosts;
			message.Process();
			this.ProcessSynchronizationMessage(syncWreckedMotherShipCosts);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncOutpostAction = MessageHolder.Message as SyncOutpostAction;
		if (syncOutpostAction != null)
		{
			var message = syncOutpostAction;
			message.Process();
			this.ProcessSynchronizationMessage(syncOutpostAction);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var syncElectionAction = MessageHolder.Message as SyncElectionAction;
		if (syncElectionAction != null)
		{
			var message = syncElectionAction;
			message.Process();
			this.ProcessSynchronizationMessage(syncElectionAction);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var synchronizationTypeByGuidMessage = MessageHolder.Message as SynchronizationTypeByGuidMessage;
		if (synchronizationTypeByGuidMessage != null)
		{
			var message = synchronizationTypeByGuidMessage;
			message.Process();
			this.ProcessSynchronizationMessage(synchronizationTypeByGuidMessage);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var synchronizationDatatableElementsMessage = MessageHolder.Message as SynchronizationDatatableElementsMessage;
		if (synchronizationDatatableElementsMessage != null)
		{
			var message = synchronizationDatatableElementsMessage;
			message.Process();
			this.ProcessSynchronizationMessage(synchronizationDatatableElementsMessage);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
		var synchronizationShipLayoutMessage = MessageHolder.Message as SynchronizationShipLayoutMessage;
		if (synchronizationShipLayoutMessage != null)
		{
			var message = synchronizationShipLayoutMessage;
			message.Process();
			this.SynchronizeShipDesignLayout(synchronizationShipLayoutMessage);
			message.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(message);
		}
	}
}
