/*
 * Tracks trading companies, raising an event on each add or remove, and hands out trading company
 * definition names to each empire from a shuffled pool that is saved with the game. Register and
 * Unregister are explicit interface members, reachable only through
 * IRepositoryService<TradingCompany>. Only the per-empire name pools are serialized; the company
 * list is not.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;

public class TradingCompanyRepository : GameAncillary, ITradingCompanyRepositoryService, IService, IRepositoryService<TradingCompany>, IEnumerable<TradingCompany>, IEnumerable
{
	private List<TradingCompany> tradingCompanies = new List<TradingCompany>();

	/// <summary>
	/// Keyed by empire index; each list is a pool of unused definition names, drawn from the front.
	/// </summary>
	private Dictionary<int, List<StaticString>> availableCompanyNamesByEmpireIndex = new Dictionary<int, List<StaticString>>();

	/// <summary>
	/// Starting with an empty delegate means the event is never null, so
	/// OnTradingCompanyRepositoryChange invokes it without a check.
	/// </summary>
	public event EventHandler<TradingCompanyRepositoryChangeEventArgs> TradingCompanyRepositoryChange = delegate(object a, TradingCompanyRepositoryChangeEventArgs b)
	{
	};

	public TradingCompanyRepository()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		serializer.SerializeElement<int, List<StaticString>>("AvailableCompanyNamesByEmpireIndex", this.availableCompanyNamesByEmpireIndex);
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ITradingCompanyRepositoryService>(this);
		yield break;
	}

	public int GetAvailableNumberOfTradingCompanySubsidiaries(Empire empire)
	{
		int subsidiaryCount = (int)empire.GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanySubsidiaries);
		int maximumSubsidiaries = (int)empire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanySubsidiaries);
		// Maximum minus current: a maximum of 3 with 1 subsidiary gives 2. There is no clamping,
		// so the result is negative when the count exceeds the maximum.
		return maximumSubsidiaries - subsidiaryCount;
	}

	public IEnumerator<TradingCompany> GetEnumerator()
	{
		return this.tradingCompanies.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.tradingCompanies.GetEnumerator();
	}

	public override IEnumerator Load(Archive archive)
	{
		yield return base.Load(archive);
		yield break;
	}

	void IRepositoryService<TradingCompany>.Register(TradingCompany tradingCompany)
	{
		if (tradingCompany == null)
		{
			throw new ArgumentNullException("instance");
		}
		// A company already listed is not added again and raises no event.
		if (!this.tradingCompanies.Contains(tradingCompany))
		{
			this.tradingCompanies.Add(tradingCompany);
			this.OnTradingCompanyRepositoryChange(new TradingCompanyRepositoryChangeEventArgs(TradingCompanyRepositoryChangeAction.Add, tradingCompany));
		}
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<ITradingCompanyRepositoryService>();
	}

	void IRepositoryService<TradingCompany>.Unregister(TradingCompany tradingCompany)
	{
		if (this.tradingCompanies.Remove(tradingCompany))
		{
			this.OnTradingCompanyRepositoryChange(new TradingCompanyRepositoryChangeEventArgs(TradingCompanyRepositoryChangeAction.Remove, tradingCompany));
		}
	}

	public bool TryGetNextTradingCompanyDefinitionName(int empireIndex, out StaticString tradingCompanyDefinitionName)
	{
		ISessionService sessionService = Services.GetService<ISessionService>();
		Game.AssertNotNull(sessionService);
		Game.AssertNotNull(sessionService.Session);
		// Asserts that this session is hosting, so names are drawn only on the host.
		Game.Assert(sessionService.Session.IsHosting, "Server-side function");
		if (!this.availableCompanyNamesByEmpireIndex.ContainsKey(empireIndex))
		{
			this.availableCompanyNamesByEmpireIndex[empireIndex] = new List<StaticString>();
		}
		List<StaticString> availableCompanyNames = this.availableCompanyNamesByEmpireIndex[empireIndex];
		// An empty pool is refilled with every definition name in shuffled order, so a name
		// repeats for an empire only after all of them have been drawn.
		if (availableCompanyNames.Count == 0)
		{
			IDatabase<TradingCompanyDefinition> database = Databases.GetDatabase<TradingCompanyDefinition>(true);
			IEnumerable<TradingCompanyDefinition> enumerable = database.Shuffle<TradingCompanyDefinition>();
			foreach (TradingCompanyDefinition tradingCompanyDefinition in enumerable)
			{
				availableCompanyNames.Add(tradingCompanyDefinition.Name);
			}
		}
		// Still empty after a refill only when the database holds no definitions, in which case
		// the output is null and the result false.
		if (availableCompanyNames.Count > 0)
		{
			tradingCompanyDefinitionName = availableCompanyNames[0];
			availableCompanyNames.RemoveAt(0);
			return true;
		}
		tradingCompanyDefinitionName = null;
		return false;
	}

	protected virtual void OnTradingCompanyRepositoryChange(TradingCompanyRepositoryChangeEventArgs e)
	{
		this.TradingCompanyRepositoryChange(this, e);
	}
}
