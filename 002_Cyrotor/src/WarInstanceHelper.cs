/*
 * Turns the server's war repository into queues of orders that rebuild wars when empires join or
 * leave a side. Merging groups the wars of the given empires by enemy side and replaces each group
 * with one new war whose attacker side holds all the given empires. Splitting replaces each war of
 * one empire with a war for the rest of its side and, unless it leaves, a war for that empire
 * alone. Both methods clear the queue first, read the repository through the service locator,
 * enqueue creation orders before the destroy orders of the wars they replace, and return true; the
 * orders are only built here, not posted.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public static class WarInstanceHelper
{
	public static bool GenerateMergeWarsOrders(int[] empireIndices, Queue<Cyrotor.Unity.Game.Orders.Order> orders)
	{
		if (orders == null)
		{
			throw new ArgumentNullException("orders");
		}
		orders.Clear();
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		GameServer.AssertNotNull(diplomaticWarRepositoryService);
		// Wars are keyed by the bar code of the group opposite the listed empire; wars facing the
		// same enemy group share one key and are merged together. Empty indices leave the queue
		// empty.
		Dictionary<ulong, List<WarInstance>> warsByEnemyBarCode = new Dictionary<ulong, List<WarInstance>>();
		for (int i = 0; i < empireIndices.Length; i++)
		{
			foreach (WarInstance item in diplomaticWarRepositoryService)
			{
				if (!item.Contains(empireIndices[i]))
				{
					continue;
				}
				ulong barCode = item.GetWarGroup((WarGroup wg) => !wg.Contains(empireIndices[i])).BarCode;
				if (!warsByEnemyBarCode.ContainsKey(barCode))
				{
					warsByEnemyBarCode.Add(barCode, new List<WarInstance>());
				}
				// A war reached through two listed empires on the same side would otherwise be
				// filed twice.
				if (!warsByEnemyBarCode[barCode].Contains(item))
				{
					warsByEnemyBarCode[barCode].Add(item);
				}
			}
		}
		foreach (KeyValuePair<ulong, List<WarInstance>> warInstancesListKvp in warsByEnemyBarCode)
		{
			// Only the longest war's duration is carried into the merged war.
			WarInstance warInstance = warInstancesListKvp.Value.FindHighest((WarInstance wi) => wi.Duration);
			float weightedExhaustSum = 0f;
			float warPointsSum = 0f;
			Dictionary<int, WarEmpireDescriptor> attackerDescriptors = new Dictionary<int, WarEmpireDescriptor>();
			Dictionary<int, WarEmpireDescriptor> defenderDescriptors = new Dictionary<int, WarEmpireDescriptor>();
			Dictionary<GameEntityGUID, float> attackerCompensations = new Dictionary<GameEntityGUID, float>();
			Dictionary<GameEntityGUID, float> defenderCompensations = new Dictionary<GameEntityGUID, float>();
			int attackerForceTruceCooldown = 0;
			int defenderForceTruceCooldown = 0;
			foreach (WarInstance mergedWar in warInstancesListKvp.Value)
			{
				// The own group is the side that is not the keyed enemy; in the new war it becomes
				// the attacker side.
				WarGroup ownGroup = mergedWar.GetWarGroup((WarGroup wg) => !(wg.BarCode == warInstancesListKvp.Key));
				WarGroup enemyGroup = mergedWar.GetWarGroup((WarGroup wg) => wg.BarCode == warInstancesListKvp.Key);
				weightedExhaustSum += ownGroup.WarExhaust * ownGroup.WarPoints;
				warPointsSum += ownGroup.WarPoints;
				foreach (WarEmpire ownWarEmpire in ownGroup)
				{
					if (!attackerDescriptors.ContainsKey(ownWarEmpire.Empire.Index))
					{
						attackerDescriptors.Add(ownWarEmpire.Empire.Index, new WarEmpireDescriptor(ownWarEmpire));
					}
					else
					{
						// An empire present in several merged wars is folded into one descriptor.
						attackerDescriptors[ownWarEmpire.Empire.Index].Combine(ownWarEmpire);
					}
				}
				foreach (WarEmpire enemyWarEmpire in enemyGroup)
				{
					if (!defenderDescriptors.ContainsKey(enemyWarEmpire.Empire.Index))
					{
						defenderDescriptors.Add(enemyWarEmpire.Empire.Index, new WarEmpireDescriptor(enemyWarEmpire));
					}
					else
					{
						defenderDescriptors[enemyWarEmpire.Empire.Index].Combine(enemyWarEmpire);
					}
				}
				foreach (KeyValuePair<GameEntityGUID, float> ownCompensation in ownGroup.EnumerateCompensationsPerEntity())
				{
					if (!attackerCompensations.ContainsKey(ownCompensation.Key))
					{
						attackerCompensations.Add(ownCompensation.Key, ownCompensation.Value);
					}
					else
					{
						// Attacker compensations add up across wars, while defender compensations
						// below keep only the largest value per entity.
						attackerCompensations[ownCompensation.Key] += ownCompensation.Value;
					}
				}
				foreach (KeyValuePair<GameEntityGUID, float> enemyCompensation in enemyGroup.EnumerateCompensationsPerEntity())
				{
					if (!defenderCompensations.ContainsKey(enemyCompensation.Key))
					{
						defenderCompensations.Add(enemyCompensation.Key, enemyCompensation.Value);
					}
					else if (defenderCompensations[enemyCompensation.Key] < enemyCompensation.Value)
					{
						defenderCompensations[enemyCompensation.Key] = enemyCompensation.Value;
					}
				}
				// Cooldowns keep the maximum over the merged wars; because they start at 0,
				// negative values end up as 0.
				if (ownGroup.ForceTruceCooldown > attackerForceTruceCooldown)
				{
					attackerForceTruceCooldown = ownGroup.ForceTruceCooldown;
				}
				if (enemyGroup.ForceTruceCooldown > defenderForceTruceCooldown)
				{
					defenderForceTruceCooldown = enemyGroup.ForceTruceCooldown;
				}
			}
			// Every listed empire is put on the attacker side, using a descriptor built from its
			// index alone if it was in no war against this enemy.
			for (int j = 0; j < empireIndices.Length; j++)
			{
				if (!attackerDescriptors.ContainsKey(empireIndices[j]))
				{
					attackerDescriptors[empireIndices[j]] = new WarEmpireDescriptor(empireIndices[j]);
				}
			}
			// Initial exhaust is the sum of exhaust times points divided by the sum of points plus
			// one. Wars with exhaust 10 at 30 points and 20 at 10 points give (300 + 200) / 41 ≈
			// 12.2. The +1 keeps the divisor nonzero, giving 0 when no points were earned.
			OrderCreateWarInstance orderCreateWarInstance = new OrderCreateWarInstance
			{
				OverrideDuration = warInstance.Duration,
				OverrideAttackerForceTruceCooldown = attackerForceTruceCooldown,
				OverrideDefenderForceTruceCooldown = defenderForceTruceCooldown,
				InitialWarExhaustValue = weightedExhaustSum / (warPointsSum + 1f),
				InitialWarExhaustGroup = WarGroup.Role.Attacker
			};
			orderCreateWarInstance.AttackerEmpireDescriptors.AddRange(attackerDescriptors.Values);
			orderCreateWarInstance.DefenderEmpireDescriptors.AddRange(defenderDescriptors.Values);
			orderCreateWarInstance.AttackerWarExhaustCompensation = attackerCompensations;
			// The logging loops print only when complete diplomacy logs are enabled; the
			// dictionaries are handed to the order as built.
			foreach (KeyValuePair<GameEntityGUID, float> attackerCompensation in attackerCompensations)
			{
				if (GameManager.Preferences.DiplomacyCompleteLogs)
				{
					Game.Log("[WE] Merge | Give {0} WeC to attackers for #{1}.", attackerCompensation.Value, attackerCompensation.Key);
				}
			}
			orderCreateWarInstance.DefenderWarExhaustCompensation = defenderCompensations;
			foreach (KeyValuePair<GameEntityGUID, float> defenderCompensation in defenderCompensations)
			{
				if (GameManager.Preferences.DiplomacyCompleteLogs)
				{
					Game.Log("[WE] Merge | Give {0} WeC to defenders for #{1}.", defenderCompensation.Value, defenderCompensation.Key);
				}
			}
			// The merged war is queued before the destroy orders of every war it replaces.
			orders.Enqueue(orderCreateWarInstance);
			for (int k = 0; k < warInstancesListKvp.Value.Count; k++)
			{
				orders.Enqueue(new OrderDestroyWarInstance(warInstancesListKvp.Value[k].GUID));
			}
		}
		return true;
	}

	public static bool GenerateSplitWarsOrders(int empireIndex, Queue<Cyrotor.Unity.Game.Orders.Order> orders, bool leaveWars)
	{
		if (orders == null)
		{
			throw new ArgumentNullException("orders");
		}
		orders.Clear();
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		GameServer.AssertNotNull(diplomaticWarRepositoryService);
		// Every war containing the empire is collected first, then each one is rebuilt. With
		// leaveWars the empire simply drops out; otherwise it keeps fighting that enemy side in a
		// war of its own.
		List<WarInstance> empireWars = new List<WarInstance>();
		foreach (WarInstance item in diplomaticWarRepositoryService)
		{
			if (item.Contains(empireIndex))
			{
				empireWars.Add(item);
			}
		}
		for (int i = 0; i < empireWars.Count; i++)
		{
			WarInstance warInstance = empireWars[i];
			// The own group holds the empire; the enemy group is the one with the other role.
			WarGroup ownGroup = warInstance.GetWarGroup((WarGroup wg) => wg.Contains(empireIndex));
			WarGroup enemyGroup = warInstance.GetWarGroup((WarGroup wg) => wg.GroupRole != ownGroup.GroupRole);
			Game.Assert(ownGroup != null && enemyGroup != null);
			if (!leaveWars)
			{
				// Exhaust is shared by war points. Group exhaust 12 with 40 points, of which the
				// empire has 10, gives 12 × 10 / 40 = 3. With zero group points the empire gets an
				// equal 1/EmpireCount share, and non-positive exhaust is copied unchanged.
				WarEmpire warEmpire = ownGroup.GetWarEmpire(empireIndex);
				float initialWarExhaustValue = 0f;
				if (ownGroup.WarExhaust > 0f)
				{
					initialWarExhaustValue = ownGroup.WarExhaust * ((ownGroup.WarPoints != 0f) ? (warEmpire.WarPoints / ownGroup.WarPoints) : (1f / ownGroup.EmpireCount));
				}
				else
				{
					initialWarExhaustValue = ownGroup.WarExhaust;
				}
				OrderCreateWarInstance orderCreateWarInstance = new OrderCreateWarInstance
				{
					OverrideDuration = warInstance.Duration,
					OverrideAttackerForceTruceCooldown = ownGroup.ForceTruceCooldown,
					OverrideDefenderForceTruceCooldown = enemyGroup.ForceTruceCooldown,
					InitialWarExhaustValue = initialWarExhaustValue,
					InitialWarExhaustGroup = WarGroup.Role.Attacker
				};
				// The leaving empire alone forms the attacker side, against every empire of the
				// enemy group.
				orderCreateWarInstance.AttackerEmpireDescriptors.Add(new WarEmpireDescriptor(warEmpire));
				foreach (WarEmpire enemyWarEmpire in enemyGroup)
				{
					orderCreateWarInstance.DefenderEmpireDescriptors.Add(new WarEmpireDescriptor(enemyWarEmpire));
				}
				orderCreateWarInstance.AttackerWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
				// Own compensations are split by head count, not by war points: with three empires
				// the leaving one gets a third.
				float leavingShare = 1f / ownGroup.EmpireCount;
				foreach (KeyValuePair<GameEntityGUID, float> ownCompensation in ownGroup.EnumerateCompensationsPerEntity())
				{
					if (GameManager.Preferences.DiplomacyCompleteLogs)
					{
						Game.Log("[WE] Split | Give {0} WeC to attacker/Empire#{1} for #{2}.", ownCompensation.Value * leavingShare, warEmpire.Empire.Index, ownCompensation.Key);
					}
					if (!orderCreateWarInstance.AttackerWarExhaustCompensation.ContainsKey(ownCompensation.Key))
					{
						orderCreateWarInstance.AttackerWarExhaustCompensation.Add(ownCompensation.Key, ownCompensation.Value * leavingShare);
					}
					else
					{
						orderCreateWarInstance.AttackerWarExhaustCompensation[ownCompensation.Key] += ownCompensation.Value * leavingShare;
					}
				}
				orderCreateWarInstance.DefenderWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
				// Enemy compensations are copied in full into both new wars.
				foreach (KeyValuePair<GameEntityGUID, float> enemyCompensation in enemyGroup.EnumerateCompensationsPerEntity())
				{
					if (GameManager.Preferences.DiplomacyCompleteLogs)
					{
						Game.Log("[WE] Split | Give {0} WeC to defenders for #{1}.", enemyCompensation.Value, enemyCompensation.Key);
					}
					if (!orderCreateWarInstance.DefenderWarExhaustCompensation.ContainsKey(enemyCompensation.Key))
					{
						orderCreateWarInstance.DefenderWarExhaustCompensation.Add(enemyCompensation.Key, enemyCompensation.Value);
					}
					else
					{
						orderCreateWarInstance.DefenderWarExhaustCompensation[enemyCompensation.Key] += enemyCompensation.Value;
					}
				}
				orders.Enqueue(orderCreateWarInstance);
			}
			// The rest keep the complementary share: in the example above 12 × 30 / 40 = 9, so 3 +
			// 9 restores the original 12. With zero points the share is (n − 1)/n.
			float remainingWarExhaustValue = 0f;
			if (ownGroup.WarExhaust > 0f)
			{
				float remainingWarPoints = 0f;
				foreach (WarEmpire groupWarEmpire in ownGroup)
				{
					if (groupWarEmpire.Empire.Index != empireIndex)
					{
						remainingWarPoints += groupWarEmpire.WarPoints;
					}
				}
				remainingWarExhaustValue = ownGroup.WarExhaust * ((ownGroup.WarPoints != 0f) ? (remainingWarPoints / ownGroup.WarPoints) : ((ownGroup.EmpireCount - 1) / (float)ownGroup.EmpireCount));
			}
			else
			{
				remainingWarExhaustValue = ownGroup.WarExhaust;
			}
			OrderCreateWarInstance remainingOrder = new OrderCreateWarInstance
			{
				OverrideDuration = warInstance.Duration,
				OverrideAttackerForceTruceCooldown = ownGroup.ForceTruceCooldown,
				OverrideDefenderForceTruceCooldown = enemyGroup.ForceTruceCooldown,
				InitialWarExhaustValue = remainingWarExhaustValue,
				InitialWarExhaustGroup = WarGroup.Role.Attacker
			};
			// The attacker side gets everyone in the own group except the leaving empire; if that
			// empire was alone, this side stays empty and remainingShare is 0.
			foreach (WarEmpire remainingWarEmpire in ownGroup)
			{
				if (remainingWarEmpire.Empire.Index != empireIndex)
				{
					remainingOrder.AttackerEmpireDescriptors.Add(new WarEmpireDescriptor(remainingWarEmpire));
				}
			}
			foreach (WarEmpire remainingEnemyWarEmpire in enemyGroup)
			{
				remainingOrder.DefenderEmpireDescriptors.Add(new WarEmpireDescriptor(remainingEnemyWarEmpire));
			}
			// The float cast keeps (n − 1)/n from being truncated to 0 by integer division.
			float remainingShare = (ownGroup.EmpireCount - 1) / (float)ownGroup.EmpireCount;
			remainingOrder.AttackerWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
			foreach (KeyValuePair<GameEntityGUID, float> remainingOwnCompensation in ownGroup.EnumerateCompensationsPerEntity())
			{
				if (GameManager.Preferences.DiplomacyCompleteLogs)
				{
					Game.Log("[WE] Split | Give {0} WeC to attackers for #{1}.", remainingOwnCompensation.Value * remainingShare, remainingOwnCompensation.Key);
				}
				if (!remainingOrder.AttackerWarExhaustCompensation.ContainsKey(remainingOwnCompensation.Key))
				{
					remainingOrder.AttackerWarExhaustCompensation.Add(remainingOwnCompensation.Key, remainingOwnCompensation.Value * remainingShare);
				}
				else
				{
					remainingOrder.AttackerWarExhaustCompensation[remainingOwnCompensation.Key] += remainingOwnCompensation.Value * remainingShare;
				}
			}
			remainingOrder.DefenderWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
			foreach (KeyValuePair<GameEntityGUID, float> remainingEnemyCompensation in enemyGroup.EnumerateCompensationsPerEntity())
			{
				if (GameManager.Preferences.DiplomacyCompleteLogs)
				{
					Game.Log("[WE] Split | Give {0} WeC to defenders for #{1}.", remainingEnemyCompensation.Value, remainingEnemyCompensation.Key);
				}
				if (!remainingOrder.DefenderWarExhaustCompensation.ContainsKey(remainingEnemyCompensation.Key))
				{
					remainingOrder.DefenderWarExhaustCompensation.Add(remainingEnemyCompensation.Key, remainingEnemyCompensation.Value);
				}
				else
				{
					remainingOrder.DefenderWarExhaustCompensation[remainingEnemyCompensation.Key] += remainingEnemyCompensation.Value;
				}
			}
			// For each war the queue holds the optional leaving war, then the remaining war, then
			// the destroy order for the original.
			orders.Enqueue(remainingOrder);
			orders.Enqueue(new OrderDestroyWarInstance(warInstance.GUID));
		}
		return true;
	}
}
