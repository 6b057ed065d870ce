/*
 * Declares the marketplace service. It holds an owner empire with an owner tax rate and its
 * minimum and maximum, tradable categories, transactions and advertisements, hero and ship spawn
 * cooldowns, pricing queries and tradable allocation. Turn hooks are split into client begin,
 * client end, server end-turn and server turn-ended calls, and events announce changes to tax,
 * owner, categories and advertisements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;
public interface ITradingManagementService : IService
{
    event EventHandler<EventArgs> TaxValueChanged;

    event EventHandler<EventArgs> OwnerChanged;

    event EventHandler<TradableCategoryUpdatedEventArgs> TradableCategoryUpdated;

    /// <summary>
    /// Unlike the other events, this one is a plain Action taking the advertisement and a bool.
    /// </summary>
    event Action<MarketplaceAdvertisement, bool> ActiveAdvertisementsChanged;

    SimulationObject SimulationObject { get; }

    Empire Owner { get; set; }

    NodePosition Location { get; }

    float OwnerTaxRate { get; set; }

    float AbstractTaxRate { get; }

    IEnumerable<TradableCategory> TradableCategories { get; }

    IEnumerable<TradableTransaction> TradableTransactions { get; }

    IEnumerable<MarketplaceAdvertisement> ActiveAdvertisements { get; }

    int ActiveAdvertisementsCount { get; }

    /// <summary>
    /// Hero and ship spawn cooldowns each expose a base value, a settable value and a net value.
    /// </summary>
    float BaseHeroSpawnCooldown { get; }

    float HeroSpawnCooldown { get; set; }

    float NetHeroSpawnCooldown { get; }

    float BaseShipSpawnCooldown { get; }

    float ShipSpawnCooldown { get; set; }

    float NetShipSpawnCooldown { get; }

    float MinimumOwnerTaxRate { get; }

    float MaximumOwnerTaxRate { get; }

    /// <summary>
    /// The failure info list is optional and defaults to null.
    /// </summary>
    bool CanSellShips(Empire empire, List<FailureInfo> failureInfos = null);

    /// <summary>
    /// Unique ids are generated singly or as an array of the requested count.
    /// </summary>
    ulong GenerateUID();

    ulong[] GenerateUID(int count);

    void ClientBeginTurn();

    /// <summary>
    /// Two server turn hooks exist, ServerEndTurn and ServerTurnEnded, and both take the server
    /// player controller.
    /// </summary>
    void ServerEndTurn(PlayerController serverPlayerController);

    void ServerTurnEnded(PlayerController serverPlayerController);

    void ClientEndTurn();

    MarketplaceAdvertisement GetAdvertisement(int index);

    void PostAdvertisement(MarketplaceAdvertisement advertisement);

    void GetEventsFeedback(List<KeyValuePair<StaticString, StaticString>> affectedElements);

    bool IsEventActive(StaticString eventDefinitionName);

    float GetTaxRateChangeCost(float newTaxRate, Empire empire);

    bool TryCollectTradable(Tradable tradable);

    /// <summary>
    /// The price depends on the transaction type, resource name, empire and value; a separate
    /// method gives the owner's share.
    /// </summary>
    float GetTradablePrice(TradableTransactionType transactionType, StaticString resourceName, Empire empire, float value);

    float GetTradablePriceShareForOwner(TradableTransactionType transactionType, Empire empire, float value);

    float GetTradableResourceValue(TradableTransactionType transactionType, StaticString resourceName, int quantity);

    float GetTradableShipValue(ShipDesign shipDesign);

    float GetTradableShipValue(Ship ship);

    float GetTradableHeroValue(Hero hero);

    float GetTradableHeroValue(HeroDefinition heroDefinition);

    /// <summary>
    /// Takes a tradable uid, a quantity, an empire, a GUID and a node position, and returns a bool.
    /// </summary>
    bool TryConsumeAndAllocateTradable(ulong uid, int quantity, Empire empire, GameEntityGUID generatedGUID, NodePosition nodePosition);

    bool TryGetTradableByUID(ulong tradableUID, out Tradable tradable);

    bool TryGetTradableByDefinitionName(StaticString tradableDefinitionName, out Tradable tradable);

    bool TryGetTradableCategory(StaticString name, out TradableCategory category);

    bool TryGetTradableSubCategory(StaticString name, out TradableSubCategory subCategory);

    IEnumerable<Tradable> GetTradablesByCategory(StaticString category);

    IEnumerable<Tradable> GetTradablesBySubCategory(StaticString category);

    void NotifyTradableTransactionComplete(TradableTransactionType transactionType, Empire empire, string tradableReferenceName, int quantity, float price, string currencyName);

    void NotifyColonizationChanged();

    /// <summary>
    /// Starts a marketplace event definition for the given number of turns.
    /// </summary>
    void StartMarketplaceEvent(MarketplaceEventDefinition eventDefinition, int turns);
}
