/*
 * Describes an order that opens a contextual diplomatic exchange between two empires for a named
 * term and context entity. It carries effect contexts keyed by name, an optional mood message and
 * a GUID. One constructor takes ready-made contexts. The other resolves raw choices against the
 * live game: it looks up the major diplomatic relation between the two empires, keeps only effect
 * contexts that match each choice, and for resource demands stores the requested amount. Pack and
 * Unpack write the scalar fields and then a counted list of key and context pairs, and each
 * context packs itself.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderStartContextualDiplomaticExchange : Cyrotor.Unity.Game.Orders.Order
{
	public override StaticString Path
	{
		get
		{
			return OrderStartContextualDiplomaticExchange.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public int FirstEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public int SecondEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public StaticString DefinitionName { get; private set; }

	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public GameEntityGUID ContextGUID { get; private set; }

	/// <summary>
	/// Keys are the effect contexts' names. A later context with the same name replaces an earlier
	/// one.
	/// </summary>
	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> DynamicContexts { get; private set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID GUID { get; set; }

	/// <summary>
	/// BinaryWriter.Write(string) throws on null, so this must be non-null when packed. The first
	/// constructor sets it to empty.
	/// </summary>
	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public string MoodMessageOverride { get; set; }

	/// <summary>
	/// The dictionary is copied, so later changes to the caller's dictionary do not reach the
	/// order. A null argument gives an empty dictionary.
	/// </summary>
	public OrderStartContextualDiplomaticExchange(int firstEmpireIndex, int secondEmpireIndex, StaticString definitionName, GameEntityGUID contextGUID, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicContexts)
	{
		this.FirstEmpireIndex = firstEmpireIndex;
		this.SecondEmpireIndex = secondEmpireIndex;
		this.DefinitionName = definitionName;
		this.ContextGUID = contextGUID;
		this.MoodMessageOverride = string.Empty;
		if (dynamicContexts != null)
		{
			this.DynamicContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>(dynamicContexts);
		}
		else
		{
			this.DynamicContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();
		}
	}

	/// <summary>
	/// Fills DynamicContexts only when a game is running and the first empire's relation with the
	/// second is a MajorDiplomaticRelation. Otherwise it returns with an empty dictionary. Empires
	/// is indexed by firstEmpireIndex, so that index must be in range.
	/// </summary>
	public OrderStartContextualDiplomaticExchange(int firstEmpireIndex, int secondEmpireIndex, string definitionName, ulong contextGUID, string moodMessageOverride, ContextualTermDynamicContext[] contexts)
	{
		this.FirstEmpireIndex = firstEmpireIndex;
		this.SecondEmpireIndex = secondEmpireIndex;
		this.DefinitionName = definitionName;
		this.ContextGUID = contextGUID;
		this.MoodMessageOverride = moodMessageOverride;
		this.DynamicContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return;
		}
		Empire empire = (gameService.Game as global::Game).Empires[firstEmpireIndex];
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		MajorDiplomaticRelation majorDiplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(secondEmpireIndex) as MajorDiplomaticRelation;
		if (majorDiplomaticRelation == null)
		{
			return;
		}
		List<MajorDiplomaticRelation.ContextualTermWithContext> availableContextTerm = majorDiplomaticRelation.GetAvailableContextTerm();
		// For each requested choice, the loop scans available terms named definitionName. Within
		// those terms it looks for effect contexts whose EffectIndex equals the choice's Index and
		// whose Name equals its ChoiceName.
		for (int i = 0; i < contexts.Length; i++)
		{
			ContextualTermDynamicContext contextualTermDynamicContext = contexts[i];
			for (int j = 0; j < availableContextTerm.Count; j++)
			{
				MajorDiplomaticRelation.ContextualTermWithContext contextualTermWithContext = availableContextTerm[j];
				if (contextualTermWithContext.Term.Name == definitionName)
				{
					for (int k = 0; k < contextualTermWithContext.DynamicTermContext.Count; k++)
					{
						ContextualDiplomaticTermDynamicEffectContext contextualDiplomaticTermDynamicEffectContext = contextualTermWithContext.DynamicTermContext[k];
						if (contextualDiplomaticTermDynamicEffectContext.EffectIndex == contextualTermDynamicContext.Index && contextualDiplomaticTermDynamicEffectContext.Name == contextualTermDynamicContext.ChoiceName)
						{
							// A value name with an amount of exactly zero is checked as a
							// technology demand. If the first term is not a tech demand for that
							// technology, break leaves the k loop. That context is not recorded,
							// and the term's remaining effect contexts are skipped for this
							// choice.
							if (!string.IsNullOrEmpty(contextualTermDynamicContext.TermValueName) && contextualTermDynamicContext.ResourceAmount == 0f)
							{
								DiplomaticTermTechnologyExchangeDemand diplomaticTermTechnologyExchangeDemand = null;
								// The loop breaks at once, so only the first term is inspected. An
								// empty collection leaves the variable null, which then triggers
								// the break below.
								foreach (DiplomaticTerm diplomaticTerm in contextualDiplomaticTermDynamicEffectContext.DiplomaticTerms)
								{
									diplomaticTermTechnologyExchangeDemand = (diplomaticTerm as DiplomaticTermTechnologyExchangeDemand);
									break;
								}
								if (diplomaticTermTechnologyExchangeDemand == null || diplomaticTermTechnologyExchangeDemand.TechnologyDefinition.Name != contextualTermDynamicContext.TermValueName)
								{
									break;
								}
							}
							// A named choice with a positive amount must match a resource demand
							// for that resource on the first term. Otherwise break ends the k loop
							// as above.
							if (!string.IsNullOrEmpty(contextualTermDynamicContext.TermValueName) && contextualTermDynamicContext.ResourceAmount > 0f)
							{
								DiplomaticTermResourceExchangeDemand diplomaticTermResourceExchangeDemand = null;
								foreach (DiplomaticTerm firstTerm in contextualDiplomaticTermDynamicEffectContext.DiplomaticTerms)
								{
									diplomaticTermResourceExchangeDemand = (firstTerm as DiplomaticTermResourceExchangeDemand);
									break;
								}
								if (diplomaticTermResourceExchangeDemand == null || diplomaticTermResourceExchangeDemand.ResourceName != contextualTermDynamicContext.TermValueName)
								{
									break;
								}
								// Writes the requested amount onto the term object held by the
								// context that is then stored below.
								diplomaticTermResourceExchangeDemand.Amount = contextualTermDynamicContext.ResourceAmount;
							}
							// A choice with an empty value name, or with a negative amount, passes
							// neither check and is recorded as matched.
							this.DynamicContexts[contextualDiplomaticTermDynamicEffectContext.Name] = contextualDiplomaticTermDynamicEffectContext;
						}
					}
				}
			}
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.FirstEmpireIndex);
		writer.Write(this.SecondEmpireIndex);
		writer.Write(this.DefinitionName);
		writer.Write((ulong)this.ContextGUID);
		writer.Write((ulong)this.GUID);
		writer.Write(this.MoodMessageOverride);
		// A null dictionary is written as a count of 0, so Unpack restores it as an empty
		// dictionary, not null.
		if (this.DynamicContexts != null)
		{
			writer.Write(this.DynamicContexts.Count);
			foreach (KeyValuePair<StaticString, ContextualDiplomaticTermDynamicEffectContext> contextEntry in this.DynamicContexts)
			{
				writer.Write(contextEntry.Key);
				contextEntry.Value.Pack(writer);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FirstEmpireIndex = reader.ReadInt32();
		this.SecondEmpireIndex = reader.ReadInt32();
		this.DefinitionName = reader.ReadString();
		this.ContextGUID = reader.ReadUInt64();
		this.GUID = reader.ReadUInt64();
		this.MoodMessageOverride = reader.ReadString();
		this.DynamicContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();
		// This count is read without a bounds check. A negative value makes the loop read no
		// entries.
		int contextCount = reader.ReadInt32();
		for (int i = 0; i < contextCount; i++)
		{
			StaticString key = reader.ReadString();
			// A fresh context is created and then reads its own fields. A repeated key replaces
			// the earlier entry.
			this.DynamicContexts[key] = new ContextualDiplomaticTermDynamicEffectContext();
			this.DynamicContexts[key].Unpack(reader);
		}
	}

	public override string ToString()
	{
		// DynamicContexts must be non-null here, since its Count is read. Only the count is shown,
		// not the entries.
		return string.Format("{0}; Empire {1} & {2}; Term:{3}; GUID:{4}; MoodMessageOverride: {5}; DynamicContexts: {6}", new object[]
		{
			base.ToString(),
			this.FirstEmpireIndex,
			this.SecondEmpireIndex,
			this.DefinitionName,
			this.GUID,
			this.MoodMessageOverride,
			this.DynamicContexts.Count
		});
	}

	public static StaticString AuthenticationPath = "GameClient/OrderStartContextualDiplomaticExchange";
}
