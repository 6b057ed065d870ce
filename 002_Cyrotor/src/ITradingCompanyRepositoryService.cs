/*
 * Declares a trading company repository with a change event, a lookup of the next trading company
 * definition name for an empire index, and a count of the subsidiaries still available to an
 * empire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface ITradingCompanyRepositoryService 
  : IService, IRepositoryService<TradingCompany>, IEnumerable<TradingCompany>, IEnumerable
{
  event System.EventHandler<TradingCompanyRepositoryChangeEventArgs> TradingCompanyRepositoryChange;

  bool TryGetNextTradingCompanyDefinitionName(int empireIndex, out StaticString tradingCompanyDefinition);

  int GetAvailableNumberOfTradingCompanySubsidiaries(Empire empire);
}
