/*
 * Exercises a Senate whose simulation classes and politics definitions are added straight into the
 * databases. Classes adds the senate and senator classes once, Politics adds one politics
 * definition, and Result fills an ElectionResult candidate by candidate. Each test commits what it
 * added, builds the senate over a bare empire, and rolls back to its starting revision in finally.
 * The first test parses three election results in turn, the last of them invalid. The second
 * checks a law's interpreter prerequisite against the senate's Stability before and after it is
 * raised.
 */
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Xunit;
using static Cyrotor.Tests.Definitions;

namespace Cyrotor.Tests
{
	// The senate of an empire: the results its elections vote and the laws it may pass, with the
	// class descriptors and the definitions that the datatables would give.
	public class PoliticsTests
	{
		[Fact]
		public void AnElectionGivesTheSenateTheCompositionItsVotesSay()
		{
			int revision = Databases.CurrentRevision;
			try
			{
				PoliticsDefinition left = Politics("PoliticsLeft");
				PoliticsDefinition right = Politics("PoliticsRight");
				Databases.Commit();
				Senate senate = new Senate(new Empire((GameEntityGUID)1UL, "Empire", new MajorFaction(), 0));

				// As the department's senate election orders run it: checked, then applied over the senate.
				ElectionResult first = Result(new[] { left, right }, new[] { 0.3f, 0.7f }, new[] { 2, 5 }, 10UL);
				Assert.Equal(Senate.ElectionResultCode.Ok, senate.IsElectionResultValid(first));
				senate.ParseElectionResult(first, true);

				Assert.Equal(2, senate.Senators.Count);
				Assert.Equal(new[] { "PoliticsLeft", "PoliticsRight" }, new[] { senate.Senators[0].Politics.Name.ToString(), senate.Senators[1].Politics.Name.ToString() });
				// The second candidate's GUID is firstGuid + 1 = 11, and its senator keeps it.
				Assert.Equal((GameEntityGUID)11UL, senate.Senators[1].GUID);
				Assert.Equal(0.7f, senate.Senators[1].GetPropertyValue(SimulationProperties.Senator.Support));
				// The 0.7 candidate is expected to become the prime senator.
				Assert.Same(senate.Senators[1], senate.PrimeSenator);
				// After one election, the experience for right equals its single gain of 5.
				Assert.Equal(5f, senate.GetPoliticsExperience(right));
				float score;
				Assert.True(senate.LastElectionSnapshot.TryGetScoreByPolitics("PoliticsLeft", out score));
				Assert.Equal(0.3f, score);

				// The next election replaces the senators; experience adds up.
				ElectionResult second = Result(new[] { right }, new[] { 1f }, new[] { 5 }, 20UL);
				senate.ParseElectionResult(second, true);
				Assert.Single(senate.Senators);
				// The only senator takes the result's first GUID, 20.
				Assert.Equal((GameEntityGUID)20UL, senate.PrimeSenator.GUID);
				// 5 from the first election plus 5 from this one gives 10.
				Assert.Equal(10f, senate.GetPoliticsExperience(right));

				// A candidate without politics makes the result invalid, and it changes nothing.
				ElectionResult broken = Result(new[] { left }, new[] { 1f }, new[] { 0 }, 30UL);
				broken.SetCandidatePolitics(0, null);
				Assert.Equal(Senate.ElectionResultCode.NullPolitics, senate.IsElectionResultValid(broken));
				Assert.NotEqual(Senate.ElectionResultCode.Ok, senate.IsElectionResultValid(broken));
				senate.ParseElectionResult(broken, true);
				// The invalid result is parsed anyway, and the senator from the second election,
				// GUID 20, stays in place.
				Assert.Equal((GameEntityGUID)20UL, senate.Senators[0].GUID);
			}
			finally
			{
				Databases.RollbackTo(revision);
			}
		}

		[Fact]
		public void ALawWhosePrerequisitesFailCannotBePassed()
		{
			int revision = Databases.CurrentRevision;
			try
			{
				Classes();
				// Requires a Stability of at least 5 on the context. The Classes descriptor starts
				// Stability at 0, so the first check fails.
				InterpreterPrerequisite stable = Assign(new InterpreterPrerequisite(), "PrerequisiteContent", "$(Context):Stability >= 5");
				// FailureSupport is the flag the failure list is expected to carry when this
				// prerequisite fails.
				stable.Flags = new Cyrotor.StaticString[] { LawDefinition.Tags.Prerequisite, LawDefinition.Tags.FailureSupport };
				LawDefinition law = Assign(new LawDefinition(), "Name", "LawOrder");
				Assign(law, "Prerequisites", new Prerequisite[] { stable });
				Databases.Commit();
				Senate senate = new Senate(new Empire((GameEntityGUID)1UL, "Empire", new MajorFaction(), 0));
				senate.Refresh(false);

				List<Cyrotor.StaticString> failureFlags = new List<Cyrotor.StaticString>();
				Assert.False(Senate.CanActivateLaw(senate, law, ref failureFlags));
				Assert.Contains(LawDefinition.Tags.FailureSupport, failureFlags);
				// Classes gives one active law slot and none is used yet, so no slot failure is
				// reported.
				Assert.DoesNotContain(LawDefinition.Tags.FailureNoAvailableSlot, failureFlags);

				// 6 >= 5 now holds. Refresh follows the change before the law is checked again.
				senate.SetPropertyBaseValue("Stability", 6f);
				senate.Refresh(false);
				// The same list is passed by ref again, so it is cleared to keep the first check's
				// flags out of the second.
				failureFlags.Clear();
				Assert.True(Senate.CanActivateLaw(senate, law, ref failureFlags));
				Assert.Empty(failureFlags);
			}
			finally
			{
				Databases.RollbackTo(revision);
			}
		}

		// The senate's and its senators' classes, as the simulation datatable gives them.
		private static void Classes()
		{
			IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(true);
			// Only the senate class's name is checked, so all three descriptors are added once per
			// database state. Later calls, such as the ones Politics makes, add nothing. After a
			// rollback the classes are gone, and the next call adds them again.
			if (!descriptors.ContainsKey(Senate.ReadOnlyDescriptorName))
			{
				// Four senator slots, one active law slot, no elections yet, and zero Stability
				// and PoliticsRightElectionScore.
				descriptors.Add(Descriptor(Senate.ReadOnlyDescriptorName, Property(SimulationProperties.Senate.NumberOfSenatorSlots, 4f), Property(SimulationProperties.Senate.NumberOfActiveLawSlots, 1f), Property(SimulationProperties.Senate.ElectionCount, 0f), Property("Stability", 0f), Property("PoliticsRightElectionScore", 0f)));
				descriptors.Add(Descriptor(Senator.ReadOnlyDescriptorName, Property(SimulationProperties.Senator.Support, 0f)));
				descriptors.Add(Descriptor(Senator.ReadOnlyPrimeSenatorDescriptorName));
			}
		}

		private static PoliticsDefinition Politics(string name)
		{
			Classes();
			PoliticsDefinition politics = Assign(new PoliticsDefinition(), "Name", name);
			Databases.GetDatabase<PoliticsDefinition>(true).Add(politics);
			return politics;
		}

		/// <summary>
		/// The four arrays are read at the same index, so they must have the same length. Candidate
		/// i gets GUID firstGuid + i.
		/// </summary>
		private static ElectionResult Result(PoliticsDefinition[] politics, float[] supports, int[] experienceGains, ulong firstGuid)
		{
			ElectionResult result = new ElectionResult();
			// Sizes the candidate list before the setters index into it.
			result.ResetCandidatesCount(politics.Length);
			for (int i = 0; i < politics.Length; i++)
			{
				result.SetCandidatePolitics(i, politics[i]);
				result.SetCandidateSupport(i, supports[i]);
				result.Candidates[i].ExperienceGain = experienceGains[i];
				result.Candidates[i].GUID = (GameEntityGUID)(firstGuid + (ulong)i);
			}

			return result;
		}

		private static SimulationDescriptor Descriptor(string name, params SimulationPropertyDescriptor[] properties)
		{
			return Assign(new SimulationDescriptor { SimulationPropertyDescriptors = properties }, "Name", name);
		}

		private static SimulationPropertyDescriptor Property(string name, float baseValue)
		{
			return Assign(Assign(new SimulationPropertyDescriptor(), "Name", name), "BaseValue", baseValue);
		}
	}
}
