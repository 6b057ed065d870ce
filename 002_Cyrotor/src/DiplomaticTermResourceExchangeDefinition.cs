/*
 * Defines resource exchange terms, with the XML listing which resources can be traded. GetTerms
 * yields one term with an amount of 1 for each listed resource that the provider holds at least
 * one unit of. Resource names not found in the database are logged and skipped. Subclasses
 * override the five-argument InstantiateTerm to change the type of term created.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class DiplomaticTermResourceExchangeDefinition : DiplomaticTermDefinition
{
	public DiplomaticTermResourceExchangeDefinition()
	{
	}

	[XmlElement("TradableResourceList")]
	public DiplomaticTermResourceExchangeDefinition.TradableResourceList TradableResources { get; set; }

	public override IEnumerable<DiplomaticTerm> GetTerms(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = empireWhichProvides.GetAgency<DepartmentOfTheTreasury>();
		DepartmentOfTheTreasury otherEmpireDepartmentOfTheTreasury = empireWhichReceives.GetAgency<DepartmentOfTheTreasury>();
		IDatabase<ResourceDefinition> resourceDatabase = Databases.GetDatabase<ResourceDefinition>(false);
		Game.AssertNotNull(resourceDatabase);
		// A missing list or a null reference array yields no terms.
		if (this.TradableResources != null)
		{
			if (this.TradableResources.TradableResourceReferences != null)
			{
				foreach (XmlNamedReference availableResourceReference in this.TradableResources.TradableResourceReferences)
				{
					ResourceDefinition resource;
					if (!resourceDatabase.TryGetValue(availableResourceReference.Name, out resource))
					{
						Diagnostics.LogError("Resource '{0}' could not be found in database", new object[]
						{
							availableResourceReference.Name
						});
					}
					else
					{
						float resourceStockValue;
						// A resource whose stock value cannot be read is skipped without a log
						// entry.
						if (departmentOfTheTreasury.TryGetResourceStockValue(empireWhichProvides, resource.Name, out resourceStockValue, true))
						{
							// For example, a stock of 0.5 gives no term, and a stock of 3 gives
							// one term offering 1.
							if (resourceStockValue >= 1f)
							{
								yield return this.InstantiateTerm(diplomaticContract.EmpireWhichProposes, empireWhichProvides, empireWhichReceives, availableResourceReference.Name, 1f);
							}
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// GetTerms calls this once per qualifying resource, always with an amount of 1.
	/// </summary>
	public virtual DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, string resourceName, float resourceAmount)
	{
		return new DiplomaticTermResourceExchange(this, empireWhichProposes, empireWhichProvides, empireWhichReceives, resourceName, resourceAmount);
	}

	/// <summary>
	/// Wrapper for the TradableResourceList XML element, which holds the resource references.
	/// </summary>
	public class TradableResourceList
	{
		public TradableResourceList()
		{
		}

		[XmlElement("TradableResourceReference")]
		public XmlNamedReference[] TradableResourceReferences { get; set; }
	}
}
