using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Xunit;
using static Cyrotor.Tests.Definitions;

namespace Cyrotor.Tests
{
	// A contract between two empires: its terms are edited in negotiation, it is proposed, and
	// signing it applies the terms of its option to both empires.
	public class DiplomacyTests
	{
		[Fact]
		public void ASignedContractAppliesItsTermsToBothEmpires()
		{
			int revision = Databases.CurrentRevision;
			Services.AddService<IEndTurnService>(new UnityEngine.GameObject("EndTurn").AddComponent<EndTurnManager>());
			try
			{
				ResourceLocationDefinition location = new ResourceLocationDefinition { LocationPath = new SimulationPath("ClassEmpire"), XmlSerializableName = "EmpireMoney" };
				Databases.GetDatabase<ResourceDefinition>(true).Add(Assign(new ResourceDefinition { ResourceLocationDefinitions = new[] { location } }, "Name", "EmpireMoney"));
				DiplomaticTermResourceExchangeDefinition exchange = Assign(new DiplomaticTermResourceExchangeDefinition { PropositionMethod = DiplomaticTerm.PropositionMethod.Negotiation, ApplicationMethod = DiplomaticTerm.ApplicationMethod.ProviderToReceiver }, "Name", "MoneyExchange");
				Databases.Commit();
				Empire first = Treasury(0);
				Empire second = Treasury(1);

				// The first empire offers 5 money for 3 of the second's.
				DiplomaticContract contract = new DiplomaticContract((GameEntityGUID)10UL, first, second, 1);
				contract.ApplyDiplomaticTermChange(DiplomaticTermChange.Add(new DiplomaticTermResourceExchange(exchange, first, first, second, "EmpireMoney", 5f)));
				contract.ApplyDiplomaticTermChange(DiplomaticTermChange.Add(new DiplomaticTermResourceExchange(exchange, first, second, first, "EmpireMoney", 3f)));
				Assert.Equal(2, contract.Options[0].Terms.Count);
				Assert.Equal(DiplomaticContract.PropositionMethod.Negotiation, contract.GetPropositionMethod());

				// A negotiated contract is signed only once it was proposed.
				Assert.False(contract.IsTransitionPossible(DiplomaticContractState.Signed));
				Assert.True(contract.IsTransitionPossible(DiplomaticContractState.Proposed));
				((IDiplomaticContractManagement)contract).SetDiplomaticState(DiplomaticContractState.Proposed);
				Assert.True(contract.IsTransitionPossible(DiplomaticContractState.Signed));
				((IDiplomaticContractManagement)contract).SetDiplomaticState(DiplomaticContractState.Signed);

				Assert.Equal(DiplomaticContractState.Signed, contract.State);
				Assert.Equal(8f, first.GetPropertyValue("EmpireMoneyStock"));
				Assert.Equal(12f, second.GetPropertyValue("EmpireMoneyStock"));
			}
			finally
			{
				Services.RemoveService<IEndTurnService>();
				Databases.RollbackTo(revision);
			}
		}

		// An empire with its treasury and a stock of 10 money.
		private static Empire Treasury(int index)
		{
			TreasuryEmpire empire = new TreasuryEmpire(index);
			Coroutine.StartCoroutine(empire.Initialize(index)).RunUntilIsFinished();
			SimulationPropertyDescriptor stock = Assign(Assign(Assign(new SimulationPropertyDescriptor(), "Name", "EmpireMoneyStock"), "BaseValue", 10f), "IsSealed", true);
			empire.AddDescriptor(Assign(new SimulationDescriptor { SimulationPropertyDescriptors = new[] { stock } }, "Name", "ClassEmpire"));
			empire.Refresh(false);
			return empire;
		}
	}
}
