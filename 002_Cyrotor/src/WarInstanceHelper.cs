using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Builds order queues that rebuild war instances when empires join or leave a side. The caller
/// posts the queued orders.
/// </summary>
public static class WarInstanceHelper
{
	/// <summary>
	/// Merges every war that any listed empire fights against the same opposing group into one war
	/// instance. It clears orders first and always returns true. An empty index array yields no
	/// orders.
	/// </summary>
	public static bool GenerateMergeWarsOrders(int[] empireIndices, Queue<Cyrotor.Unity.Game.Orders.Order> orders)
	{
		if (orders == null)
		{
			throw new ArgumentNullException("orders");
		}
		orders.Clear();
		IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
		GameServer.AssertNotNull(service);
		// Keyed by the bar code of the opposing group, so wars against the same enemy group fall
		// together. The Contains check keeps a war shared by two listed empires from being counted
		// twice.
		Dictionary<ulong, List<WarInstance>> dictionary = new Dictionary<ulong, List<WarInstance>>();
		for (int i = 0; i < empireIndices.Length; i++)
		{
			foreach (WarInstance item in service)
			{
				if (!item.Contains(empireIndices[i]))
				{
					continue;
				}
				ulong barCode = item.GetWarGroup((WarGroup wg) => !wg.Contains(empireIndices[i])).BarCode;
				if (!dictionary.ContainsKey(barCode))
				{
					dictionary.Add(barCode, new List<WarInstance>());
				}
				if (!dictionary[barCode].Contains(item))
				{
					dictionary[barCode].Add(item);
				}
			}
		}
		foreach (KeyValuePair<ulong, List<WarInstance>> warInstancesListKvp in dictionary)
		{
			// The merged war keeps the duration of the longest-running war it replaces.
			WarInstance warInstance = warInstancesListKvp.Value.FindHighest((WarInstance wi) => wi.Duration);
			float num = 0f;
			float num2 = 0f;
			Dictionary<int, WarEmpireDescriptor> dictionary2 = new Dictionary<int, WarEmpireDescriptor>();
			Dictionary<int, WarEmpireDescriptor> dictionary3 = new Dictionary<int, WarEmpireDescriptor>();
			Dictionary<GameEntityGUID, float> dictionary4 = new Dictionary<GameEntityGUID, float>();
			Dictionary<GameEntityGUID, float> dictionary5 = new Dictionary<GameEntityGUID, float>();
			int num3 = 0;
			int num4 = 0;
			foreach (WarInstance item2 in warInstancesListKvp.Value)
			{
				// The group not matching the key is the listed empires' side. It becomes the
				// attacker side of the merged war, and the keyed enemy group becomes the defender
				// side.
				WarGroup warGroup = item2.GetWarGroup((WarGroup wg) => !(wg.BarCode == warInstancesListKvp.Key));
				WarGroup warGroup2 = item2.GetWarGroup((WarGroup wg) => wg.BarCode == warInstancesListKvp.Key);
				// Exhaust is averaged, weighted by war points. The +1 in the divisor keeps the
				// result finite when all points are zero. Example: exhaust 10 on 30 points and
				// exhaust 20 on 10 points gives (300 + 200) / 41, about 12.2.
				num += warGroup.WarExhaust * warGroup.WarPoints;
				num2 += warGroup.WarPoints;
				foreach (WarEmpire item3 in warGroup)
				{
					if (!dictionary2.ContainsKey(item3.Empire.Index))
					{
						dictionary2.Add(item3.Empire.Index, new WarEmpireDescriptor(item3));
					}
					else
					{
						dictionary2[item3.Empire.Index].Combine(item3);
					}
				}
				foreach (WarEmpire item4 in warGroup2)
				{
					if (!dictionary3.ContainsKey(item4.Empire.Index))
					{
						dictionary3.Add(item4.Empire.Index, new WarEmpireDescriptor(item4));
					}
					else
					{
						dictionary3[item4.Empire.Index].Combine(item4);
					}
				}
				foreach (KeyValuePair<GameEntityGUID, float> item5 in warGroup.EnumerateCompensationsPerEntity())
				{
					if (!dictionary4.ContainsKey(item5.Key))
					{
						dictionary4.Add(item5.Key, item5.Value);
					}
					else
					{
						dictionary4[item5.Key] += item5.Value;
					}
				}
				// The enemy group's compensation for an entity shows up in each merged war, so the
				// highest value is kept instead of the sum. The own side's compensations above are
				// summed.
				foreach (KeyValuePair<GameEntityGUID, float> item6 in warGroup2.EnumerateCompensationsPerEntity())
				{
					if (!dictionary5.ContainsKey(item6.Key))
					{
						dictionary5.Add(item6.Key, item6.Value);
					}
					else if (dictionary5[item6.Key] < item6.Value)
					{
						dictionary5[item6.Key] = item6.Value;
					}
				}
				// Each side keeps the longest forced truce cooldown among the merged wars.
				if (warGroup.ForceTruceCooldown > num3)
				{
					num3 = warGroup.ForceTruceCooldown;
				}
				if (warGroup2.ForceTruceCooldown > num4)
				{
					num4 = warGroup2.ForceTruceCooldown;
				}
			}
			// Listed empires not yet at war with this group are added as fresh attackers, so
			// joining a side pulls them into its wars.
			for (int j = 0; j < empireIndices.Length; j++)
			{
				if (!dictionary2.ContainsKey(empireIndices[j]))
				{
					dictionary2[empireIndices[j]] = new WarEmpireDescriptor(empireIndices[j]);
				}
			}
			OrderCreateWarInstance orderCreateWarInstance = new OrderCreateWarInstance
			{
				OverrideDuration = warInstance.Duration,
				OverrideAttackerForceTruceCooldown = num3,
				OverrideDefenderForceTruceCooldown = num4,
				InitialWarExhaustValue = num / (num2 + 1f),
				InitialWarExhaustGroup = WarGroup.Role.Attacker
			};
			orderCreateWarInstance.AttackerEmpireDescriptors.AddRange(dictionary2.Values);
			orderCreateWarInstance.DefenderEmpireDescriptors.AddRange(dictionary3.Values);
			orderCreateWarInstance.AttackerWarExhaustCompensation = dictionary4;
			foreach (KeyValuePair<GameEntityGUID, float> item7 in dictionary4)
			{
				if (GameManager.Preferences.DiplomacyCompleteLogs)
				{
					Game.Log("[WE] Merge | Give {0} WeC to attackers for #{1}.", item7.Value, item7.Key);
				}
			}
			orderCreateWarInstance.DefenderWarExhaustCompensation = dictionary5;
			foreach (KeyValuePair<GameEntityGUID, float> item8 in dictionary5)
			{
				if (GameManager.Preferences.DiplomacyCompleteLogs)
				{
					Game.Log("[WE] Merge | Give {0} WeC to defenders for #{1}.", item8.Value, item8.Key);
				}
			}
			// The create order is queued before the destroy orders of the wars it replaces.
			orders.Enqueue(orderCreateWarInstance);
			for (int k = 0; k < warInstancesListKvp.Value.Count; k++)
			{
				orders.Enqueue(new OrderDestroyWarInstance(warInstancesListKvp.Value[k].GUID));
			}
		}
		return true;
	}

	/// <summary>
	/// Takes the given empire out of its side in every war it is part of. The side's remaining
	/// empires get a new war against the same enemies. Unless leaveWars is set, the empire also
	/// gets its own war against them. It clears orders first and always returns true.
	/// </summary>
	public static bool GenerateSplitWarsOrders(int empireIndex, Queue<Cyrotor.Unity.Game.Orders.Order> orders, bool leaveWars)
	{
		if (orders == null)
		{
			throw new ArgumentNullException("orders");
		}
		orders.Clear();
		IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
		GameServer.AssertNotNull(service);
		List<WarInstance> list = new List<WarInstance>();
		foreach (WarInstance item in service)
		{
			if (item.Contains(empireIndex))
			{
				list.Add(item);
			}
		}
		for (int i = 0; i < list.Count; i++)
		{
			WarInstance warInstance = list[i];
			// The empire's own group and the opposing one. In both new wars, the empire's former
			// side is placed as attacker.
			WarGroup warGroup = warInstance.GetWarGroup((WarGroup wg) => wg.Contains(empireIndex));
			WarGroup warGroup2 = warInstance.GetWarGroup((WarGroup wg) => wg.GroupRole != warGroup.GroupRole);
			Game.Assert(warGroup != null && warGroup2 != null);
			if (!leaveWars)
			{
				WarEmpire warEmpire = warGroup.GetWarEmpire(empireIndex);
				float initialWarExhaustValue = 0f;
				// Positive exhaust is split by war-point share, and any other value is copied
				// unchanged. Example: exhaust 30, with the empire holding 20 of the group's 60
				// points, gives 10.
				if (warGroup.WarExhaust > 0f)
				{
					initialWarExhaustValue = warGroup.WarExhaust * (warEmpire.WarPoints / warGroup.WarPoints);
				}
				else
				{
					initialWarExhaustValue = warGroup.WarExhaust;
				}
				OrderCreateWarInstance orderCreateWarInstance = new OrderCreateWarInstance
				{
					OverrideDuration = warInstance.Duration,
					OverrideAttackerForceTruceCooldown = warInstance.AttackerGroup.ForceTruceCooldown,
					OverrideDefenderForceTruceCooldown = warInstance.DefenderGroup.ForceTruceCooldown,
					InitialWarExhaustValue = initialWarExhaustValue,
					InitialWarExhaustGroup = WarGroup.Role.Attacker
				};
				orderCreateWarInstance.AttackerEmpireDescriptors.Add(new WarEmpireDescriptor(warEmpire));
				foreach (WarEmpire item2 in warGroup2)
				{
					orderCreateWarInstance.DefenderEmpireDescriptors.Add(new WarEmpireDescriptor(item2));
				}
				orderCreateWarInstance.AttackerWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
				// The empire takes an even 1/n share of its group's compensations, where n is the
				// group's empire count. The enemy side's compensations are copied whole into each
				// new war.
				float num = 1f / (float)warGroup.EmpireCount;
				foreach (KeyValuePair<GameEntityGUID, float> item3 in warGroup.EnumerateCompensationsPerEntity())
				{
					if (GameManager.Preferences.DiplomacyCompleteLogs)
					{
						Game.Log("[WE] Split | Give {0} WeC to attacker/Empire#{1} for #{2}.", item3.Value * num, warEmpire.Empire.Index, item3.Key);
					}
					if (!orderCreateWarInstance.AttackerWarExhaustCompensation.ContainsKey(item3.Key))
					{
						orderCreateWarInstance.AttackerWarExhaustCompensation.Add(item3.Key, item3.Value * num);
					}
					else
					{
						orderCreateWarInstance.AttackerWarExhaustCompensation[item3.Key] += item3.Value * num;
					}
				}
				orderCreateWarInstance.DefenderWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
				foreach (KeyValuePair<GameEntityGUID, float> item4 in warGroup2.EnumerateCompensationsPerEntity())
				{
					if (GameManager.Preferences.DiplomacyCompleteLogs)
					{
						Game.Log("[WE] Split | Give {0} WeC to defenders for #{1}.", item4.Value, item4.Key);
					}
					if (!orderCreateWarInstance.DefenderWarExhaustCompensation.ContainsKey(item4.Key))
					{
						orderCreateWarInstance.DefenderWarExhaustCompensation.Add(item4.Key, item4.Value);
					}
					else
					{
						orderCreateWarInstance.DefenderWarExhaustCompensation[item4.Key] += item4.Value;
					}
				}
				orders.Enqueue(orderCreateWarInstance);
			}
			// The remaining empires take the exhaust share of their combined war points. With the
			// example above, that is 30 × 40 / 60 = 20.
			float initialWarExhaustValue2 = 0f;
			if (warGroup.WarExhaust > 0f)
			{
				float num3 = 0f;
				foreach (WarEmpire item5 in warGroup)
				{
					if (item5.Empire.Index != empireIndex)
					{
						num3 += item5.WarPoints;
					}
				}
				initialWarExhaustValue2 = warGroup.WarExhaust * (num3 / warGroup.WarPoints);
			}
			else
			{
				initialWarExhaustValue2 = warGroup.WarExhaust;
			}
			OrderCreateWarInstance orderCreateWarInstance2 = new OrderCreateWarInstance
			{
				OverrideDuration = warInstance.Duration,
				OverrideAttackerForceTruceCooldown = warInstance.AttackerGroup.ForceTruceCooldown,
				OverrideDefenderForceTruceCooldown = warInstance.DefenderGroup.ForceTruceCooldown,
				InitialWarExhaustValue = initialWarExhaustValue2,
				InitialWarExhaustGroup = WarGroup.Role.Attacker
			};
			foreach (WarEmpire item6 in warGroup)
			{
				if (item6.Empire.Index != empireIndex)
				{
					orderCreateWarInstance2.AttackerEmpireDescriptors.Add(new WarEmpireDescriptor(item6));
				}
			}
			foreach (WarEmpire item7 in warGroup2)
			{
				orderCreateWarInstance2.DefenderEmpireDescriptors.Add(new WarEmpireDescriptor(item7));
			}
			// The remaining empires get (n - 1)/n of the compensations. With 3 empires, 1/3 goes
			// to the leaving one and 2/3 stay.
			float num4 = (float)(warGroup.EmpireCount - 1) / (float)warGroup.EmpireCount;
			orderCreateWarInstance2.AttackerWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
			foreach (KeyValuePair<GameEntityGUID, float> item8 in warGroup.EnumerateCompensationsPerEntity())
			{
				if (GameManager.Preferences.DiplomacyCompleteLogs)
				{
					Game.Log("[WE] Split | Give {0} WeC to attackers for #{1}.", item8.Value * num4, item8.Key);
				}
				if (!orderCreateWarInstance2.AttackerWarExhaustCompensation.ContainsKey(item8.Key))
				{
					orderCreateWarInstance2.AttackerWarExhaustCompensation.Add(item8.Key, item8.Value * num4);
				}
				else
				{
					orderCreateWarInstance2.AttackerWarExhaustCompensation[item8.Key] += item8.Value * num4;
				}
			}
			orderCreateWarInstance2.DefenderWarExhaustCompensation = new Dictionary<GameEntityGUID, float>();
			foreach (KeyValuePair<GameEntityGUID, float> item9 in warGroup2.EnumerateCompensationsPerEntity())
			{
				if (GameManager.Preferences.DiplomacyCompleteLogs)
				{
					Game.Log("[WE] Split | Give {0} WeC to defenders for #{1}.", item9.Value, item9.Key);
				}
				if (!orderCreateWarInstance2.DefenderWarExhaustCompensation.ContainsKey(item9.Key))
				{
					orderCreateWarInstance2.DefenderWarExhaustCompensation.Add(item9.Key, item9.Value);
				}
				else
				{
					orderCreateWarInstance2.DefenderWarExhaustCompensation[item9.Key] += item9.Value;
				}
			}
			orders.Enqueue(orderCreateWarInstance2);
			// Replacement wars are queued before the original war is destroyed.
			orders.Enqueue(new OrderDestroyWarInstance(warInstance.GUID));
		}
		return true;
	}
}
