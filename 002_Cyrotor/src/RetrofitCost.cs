/*
 * Holds a fixed instant cost of one resource, and Combine merges lists of such costs by resource
 * name. Combine changes the left list in place: it adds to entries with a matching name and
 * appends copies for new names.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class RetrofitCost : ICost
{
	public bool Instant
	{
		get
		{
			return true;
		}
	}

	public bool InstantOnCompletion
	{
		get
		{
			return false;
		}
	}

	public StaticString ResourceName { get; private set; }

	public float Value { get; private set; }

	public RetrofitCost(StaticString resourceName, float value)
	{
		this.ResourceName = resourceName;
		this.Value = value;
	}

	public RetrofitCost(RetrofitCost original)
	{
		this.ResourceName = original.ResourceName;
		this.Value = original.Value;
	}

	public ICost Clone()
	{
		return new RetrofitCost(this.ResourceName, this.Value);
	}

	/// <summary>
	/// For example, left Iron 10 and right Iron 5, Gold 3 give Iron 15, Gold 3. The inner loop
	/// rereads left.Count, so a name repeated in right adds onto the copy already appended. Left
	/// must not be null, and its existing entries are changed in place.
	/// </summary>
	public static void Combine(ref List<RetrofitCost> left, List<RetrofitCost> right)
	{
		if (right == null || right.Count == 0)
		{
			return;
		}
		for (int i = 0; i < right.Count; i++)
		{
			bool isMerged = false;
			for (int j = 0; j < left.Count; j++)
			{
				if (left[j].ResourceName == right[i].ResourceName)
				{
					left[j].Value += right[i].Value;
					isMerged = true;
					break;
				}
			}
			if (!isMerged)
			{
				left.Add(new RetrofitCost(right[i]));
			}
		}
	}

	public float GetValue(InterpreterContext context)
	{
		return this.Value;
	}

	public void Deserialize(BinaryReader reader)
	{
		this.ResourceName = reader.ReadString();
		this.Value = reader.ReadSingle();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.ResourceName.ToString());
		writer.Write(this.Value);
	}
}
