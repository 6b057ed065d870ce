/*
 * Tracks the numeric progress of a quest objective between a start value and an end value, as one
 * shared CurrentProgress and as a per-empire entry keyed by empire index. Changing an empire's
 * progress also moves the shared total by the same delta, so the total follows the individual
 * changes. Ratios, ranks and completion all come from start, end and ProgressionType, where
 * Descending counts down toward a lower end value. When end equals start, the setters refuse
 * changes and the ratio helpers return 0 or false. Serialization version 1 stores a start value
 * for each empire, while older data held plain integers.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Extensions;
using Cyrotor.Serialization;

[SerializationVersion(1u)]
public class QuestProgressionRange : ISerializable
{
	public int CurrentProgress
	{
		get;
		set;
	}

	public Dictionary<int, EmpireProgression> CurrentProgressByEmpire
	{
		get;
		set;
	}

	public int ProgressStartValue
	{
		get;
		set;
	}

	public int ProgressEndValue
	{
		get;
		set;
	}

	public QuestProgressionType ProgressionType
	{
		get;
		set;
	}

	/// <summary>
	/// Example: start 0 and end 10 is valid; start 0 and end 0 is not, and neither is the default
	/// of -1 and -1.
	/// </summary>
	public bool IsValid
	{
		get
		{
			return this.ProgressEndValue >= 0 && this.ProgressEndValue != this.ProgressStartValue;
		}
	}

	/// <summary>
	/// All -1 values mean no range is set yet, so IsValid stays false until ProgressEndValue is
	/// non-negative and differs from the start.
	/// </summary>
	public QuestProgressionRange()
	{
		this.CurrentProgress = -1;
		this.CurrentProgressByEmpire = new Dictionary<int, EmpireProgression>();
		this.ProgressStartValue = -1;
		this.ProgressEndValue = -1;
		this.ProgressionType = QuestProgressionType.Ascending;
	}

	/// <summary>
	/// Deep copy through CopyFrom, so this range never shares its per-empire dictionary with other.
	/// </summary>
	public QuestProgressionRange(QuestProgressionRange other)
	{
		this.CopyFrom(other);
	}

	/// <summary>
	/// Example: start 2, end 12, current 7 gives (7 − 2) / 10 = 0.5. For Descending the divisor is
	/// negative, so start 10, end 0, current 4 gives (4 − 10) / (−10) = 0.6.
	/// </summary>
	public float GetCurrentProgressRatio()
	{
		return (this.ProgressEndValue != this.ProgressStartValue) ? ((this.CurrentProgress - this.ProgressStartValue) / (float)(this.ProgressEndValue - this.ProgressStartValue)) : 0f;
	}

	/// <summary>
	/// Divides this empire's own gain by the whole range. Returns false with ratio 0 when the range
	/// is empty or the empire has no entry.
	/// </summary>
	public bool TryGetProgressRatio(int empireIndex, out float ratio)
	{
		ratio = 0f;
		EmpireProgression empireProgression;
		if (this.ProgressEndValue != this.ProgressStartValue && this.CurrentProgressByEmpire.TryGetValue(empireIndex, out empireProgression))
		{
			ratio = (empireProgression.Progress - empireProgression.ProgressStart) / (float)(this.ProgressEndValue - this.ProgressStartValue);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Compares all scalar fields and the per-empire entries. The two dictionaries are walked in
	/// step, so entries are paired by their position in enumeration order, not looked up by key.
	/// </summary>
	public bool CompareTo(QuestProgressionRange questProgressionRange)
	{
		if (this.CurrentProgress != questProgressionRange.CurrentProgress || this.ProgressStartValue != questProgressionRange.ProgressStartValue || this.ProgressEndValue != questProgressionRange.ProgressEndValue || this.ProgressionType != questProgressionRange.ProgressionType)
		{
			return false;
		}
		if (this.CurrentProgressByEmpire.Count != questProgressionRange.CurrentProgressByEmpire.Count)
		{
			return false;
		}
		Dictionary<int, EmpireProgression>.Enumerator ownEnumerator = this.CurrentProgressByEmpire.GetEnumerator();
		Dictionary<int, EmpireProgression>.Enumerator otherEnumerator = questProgressionRange.CurrentProgressByEmpire.GetEnumerator();
		while (ownEnumerator.MoveNext())
		{
			otherEnumerator.MoveNext();
			if (ownEnumerator.Current.Key != otherEnumerator.Current.Key)
			{
				return false;
			}
			if (ownEnumerator.Current.Value.Progress != otherEnumerator.Current.Value.Progress)
			{
				return false;
			}
			if (ownEnumerator.Current.Value.ProgressStart != otherEnumerator.Current.Value.ProgressStart)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// rank counts the empires whose gain is larger than this one's, so 0 means first and tied
	/// empires share a rank. Example, Ascending with gains A=5, B=8, C=5: B gets rank 0, A and C
	/// get rank 1. For Descending, gains are negated so the biggest drop ranks first. participation
	/// is computed before the negation.
	/// </summary>
	public bool TryGetRank(int empireIndex, out int rank, out float participation)
	{
		rank = -1;
		participation = -1f;
		if (!this.CurrentProgressByEmpire.ContainsKey(empireIndex) || this.ProgressEndValue == this.ProgressStartValue)
		{
			return false;
		}
		int ownGain = this.CurrentProgressByEmpire[empireIndex].Progress - this.CurrentProgressByEmpire[empireIndex].ProgressStart;
		participation = ownGain / (float)(this.ProgressEndValue - this.ProgressStartValue);
		rank = 0;
		if (this.ProgressionType == QuestProgressionType.Descending)
		{
			ownGain = -ownGain;
		}
		foreach (KeyValuePair<int, EmpireProgression> empireProgress in this.CurrentProgressByEmpire)
		{
			int gain = empireProgress.Value.Progress - empireProgress.Value.ProgressStart;
			if (this.ProgressionType == QuestProgressionType.Descending)
			{
				gain = -gain;
			}
			if (gain > ownGain)
			{
				rank++;
			}
		}
		return true;
	}

	/// <summary>
	/// True once the current value meets or passes the end in the direction of ProgressionType. Any
	/// other progression type throws.
	/// </summary>
	public bool IsProgressionComplete()
	{
		switch (this.ProgressionType)
		{
		case QuestProgressionType.Ascending:
			return this.CurrentProgress >= this.ProgressEndValue;
		case QuestProgressionType.Descending:
			return this.CurrentProgress <= this.ProgressEndValue;
		default:
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Returns whether CurrentProgress changed. A zero increment, setting the same value, or an
	/// empty range all return false, and an empty range leaves the value as it is.
	/// </summary>
	public bool SetCurrentProgress(int value, bool isIncrement)
	{
		if (this.ProgressStartValue != this.ProgressEndValue)
		{
			int currentProgress = this.CurrentProgress;
			this.CurrentProgress = ((!isIncrement) ? value : (this.CurrentProgress + value));
			return currentProgress != this.CurrentProgress;
		}
		return false;
	}

	/// <summary>
	/// The ratio becomes an absolute value that includes ProgressStartValue, and with isIncrement
	/// that whole value is added.
	/// </summary>
	public bool SetCurrentProgress(float ratio, bool isIncrement)
	{
		return this.SetCurrentProgress(this.ConvertToProgress(ratio), isIncrement);
	}

	public bool SetProgressForEmpire(int value, int empireIndex, bool isIncrement)
	{
		EmpireProgression empireProgression;
		if (this.ProgressStartValue != this.ProgressEndValue && this.CurrentProgressByEmpire.TryGetValue(empireIndex, out empireProgression))
		{
			// The delta is computed in both modes so the shared CurrentProgress can move by the
			// same amount. Example: an empire at 3 set to 7 without increment gives a delta of 4,
			// so the empire's value and the shared total both rise by 4.
			int progressDelta = (!isIncrement) ? (value - empireProgression.Progress) : value;
			empireProgression.Progress += progressDelta;
			this.CurrentProgressByEmpire[empireIndex] = empireProgression;
			bool result = this.SetCurrentProgress(progressDelta, true);
			// Also returns true when the empire's value moved, even if the shared call reported no
			// change.
			return result || progressDelta != 0;
		}
		return false;
	}

	public bool SetProgressForEmpire(float ratio, int empireIndex, bool isIncrement)
	{
		return this.SetProgressForEmpire(this.ConvertToProgress(ratio), empireIndex, isIncrement);
	}

	public void CopyFrom(QuestProgressionRange other)
	{
		this.CurrentProgress = other.CurrentProgress;
		// Builds a new dictionary with new entries, because EmpireProgression is a class that
		// SetProgressForEmpire changes in place.
		this.CurrentProgressByEmpire = new Dictionary<int, EmpireProgression>();
		foreach (KeyValuePair<int, EmpireProgression> empireProgress in other.CurrentProgressByEmpire)
		{
			this.CurrentProgressByEmpire.Add(empireProgress.Key, new EmpireProgression
			{
				Progress = empireProgress.Value.Progress,
				ProgressStart = empireProgress.Value.ProgressStart
			});
		}
		this.ProgressStartValue = other.ProgressStartValue;
		this.ProgressEndValue = other.ProgressEndValue;
		this.ProgressionType = other.ProgressionType;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.CurrentProgress = serializer.SerializeAttribute<int>("CurrentProgress", this.CurrentProgress);
		this.ProgressStartValue = serializer.SerializeAttribute<int>("ProgressStartValue", this.ProgressStartValue);
		this.ProgressEndValue = serializer.SerializeAttribute<int>("ProgressEndValue", this.ProgressEndValue);
		this.ProgressionType = serializer.SerializeAttribute<QuestProgressionType>("ProgressionType", this.ProgressionType);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Version 0 stored each empire's progress as a bare integer. Those values become entries
		// that use ProgressStartValue as their start.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.CurrentProgressByEmpire = serializer.SerializeElement<int, EmpireProgression>("CurrentPersonalProgress", this.CurrentProgressByEmpire);
		}
		else
		{
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			dictionary = serializer.SerializeElement<int, int>("CurrentPersonalProgress", dictionary);
			this.CurrentProgressByEmpire = new Dictionary<int, EmpireProgression>();
			foreach (KeyValuePair<int, int> savedProgress in dictionary)
			{
				this.CurrentProgressByEmpire[savedProgress.Key] = new EmpireProgression
				{
					ProgressStart = this.ProgressStartValue,
					Progress = savedProgress.Value
				};
			}
		}
	}

	/// <summary>
	/// Returns start + FloorTowardZero(ratio × (end − start)). Example: start 10, end 20 and ratio
	/// 0.35 give an offset of 3.5, which becomes 3, so 13. Returns 0 when IsValid is false.
	/// </summary>
	private int ConvertToProgress(float ratio)
	{
		if (!this.IsValid)
		{
			return 0;
		}
		float progressOffset = ratio * (this.ProgressEndValue - this.ProgressStartValue);
		return (int)progressOffset.FloorTowardZero() + this.ProgressStartValue;
	}

	/// <summary>
	/// One empire's progress: ProgressStart is the baseline subtracted from Progress to get that
	/// empire's gain.
	/// </summary>
	public class EmpireProgression : ISerializable
	{
		public int ProgressStart;

		public int Progress;

		public EmpireProgression()
		{
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			this.ProgressStart = serializer.SerializeAttribute<int>("ProgressStart", this.ProgressStart);
			this.Progress = serializer.SerializeAttribute<int>("Progress", this.Progress);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}
}
