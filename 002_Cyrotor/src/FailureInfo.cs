/*
 * Describes one reason an operation failed: a flag, an optional priority used for sorting, an
 * optional parameter and, for cost failures, a resolution context. The static helpers build
 * entries and append them to a caller-supplied list. Every helper that takes a result list treats
 * a null list as a no-op, so a caller that does not need the reasons can pass null. Lists can also
 * be merged, searched by flag, counted, cleared and sorted by priority. IsIgnorable marks entries
 * whose flag is in a fixed set.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
public class FailureInfo
{
    public static readonly StaticString DiscardFlag = "Discard";

    public static readonly StaticString DisableFlag = "Disable";

    /// <summary>
    /// The flags IsIgnorable accepts; membership is tested with the list's Contains, so it depends
    /// on StaticString equality.
    /// </summary>
    private static readonly List<StaticString> IgnorableFlags = new List<StaticString>
	{
		"Prerequisite",
		"Discard",
		"Disable",
	};

    public Cyrotor.StaticString Flag { get; private set; }

    /// <summary>
    /// Stays 0 when a constructor without a priority argument is used.
    /// </summary>
    public int Priority { get; private set; }

    public object Parameter { get; private set; }

    public ICostResolutionContext CostResolutionContext { get; private set; }

    public bool IsIgnorable
    {
        get
        {
            return IgnorableFlags.Contains(this.Flag);
        }
    }

    public FailureInfo(StaticString flag)
    {
        this.Flag = flag;
    }

    public FailureInfo(StaticString flag, object parameter)
        : this(flag)
    {
        this.Parameter = parameter;
    }

    /// <summary>
    /// Chains to the (flag, parameter) constructor, so the cost array itself becomes Parameter, and
    /// ToString prints it.
    /// </summary>
    public FailureInfo(StaticString flag, ICost[] costs, ICostResolutionContext costResolutionContext)
        : this(flag, costs)
    {
        this.CostResolutionContext = costResolutionContext;
    }

    /// <summary>
    /// Wraps the single cost in a one-element array, so Parameter holds an ICost[] for both cost
    /// constructors.
    /// </summary>
    public FailureInfo(StaticString flag, ICost cost, ICostResolutionContext costResolutionContext)
        : this(flag, new ICost[]
        {
            cost
        }, costResolutionContext)
    {
    }

    public FailureInfo(int priority, StaticString flag)
        : this(flag)
    {
        this.Priority = priority;
    }

    public FailureInfo(int priority, StaticString flag, object parameter)
        : this(flag, parameter)
    {
        this.Priority = priority;
    }

    public FailureInfo(int priority, StaticString flag, ICost[] costs, ICostResolutionContext costResolutionContext)
        : this(flag, costs, costResolutionContext)
    {
        this.Priority = priority;
    }

    public FailureInfo(int priority, StaticString flag, ICost cost, ICostResolutionContext costResolutionContext)
        : this(flag, cost, costResolutionContext)
    {
        this.Priority = priority;
    }

    /// <summary>
    /// Adds the given instance as is, without checking its flag; the AddFlags helpers go through
    /// this overload.
    /// </summary>
    public static void Add(FailureInfo failureInfo, List<FailureInfo> failureInfos)
    {
        if (failureInfos != null)
        {
            failureInfos.Add(failureInfo);
        }
    }

    /// <summary>
    /// Appends one entry per prerequisite flag, each carrying the prerequisite's content as its
    /// parameter; a null Flags array adds nothing. Example: two flags give two entries that share
    /// the same content object.
    /// </summary>
    public static void Add(Prerequisite prerequisite, List<FailureInfo> failureInfos)
    {
        if (failureInfos != null && prerequisite.Flags != null)
        {
            for (int i = 0; i < prerequisite.Flags.Length; i++)
            {
                failureInfos.Add(new FailureInfo(prerequisite.Flags[i], prerequisite.PrerequisiteContent));
            }
        }
    }

    public static void Add(StaticString flag, List<FailureInfo> failureInfos)
    {
        if (failureInfos != null)
        {
            // Asserts the flag is not null or empty before adding; the flag-taking Add overloads
            // below repeat this check, while the FailureInfo and Prerequisite overloads and
            // AddFlags do not.
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(flag));
        }
    }

    public static void Add(StaticString flag, object parameter, List<FailureInfo> failureInfos)
    {
        if (failureInfos != null)
        {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(flag, parameter));
        }
    }

    public static void Add(StaticString flag, ICost cost, ICostResolutionContext costResolutionContext, List<FailureInfo> failureInfos)
    {
        if (failureInfos != null)
        {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(flag, cost, costResolutionContext));
        }
    }

    public static void Add(StaticString flag, ICost[] costs, ICostResolutionContext costResolutionContext, List<FailureInfo> failureInfos)
    {
        if (failureInfos != null)
        {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(flag, costs, costResolutionContext));
        }
    }

    public static void Add(int priority, StaticString flag, object parameter, List<FailureInfo> failureInfos)
    {
        if (failureInfos != null)
        {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(priority, flag, parameter));
        }
    }

    public static void Add(int priority, StaticString flag, List<FailureInfo> failureInfos)
    {
        if (failureInfos != null)
        {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(priority, flag));
        }
    }

    public static void Add(int priority, StaticString flag, ICost[] costs, ICostResolutionContext costResolutionContext, List<FailureInfo> failureInfos)
    {
        if (failureInfos != null)
        {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(priority, flag, costs, costResolutionContext));
        }
    }

    /// <summary>
    /// A null array adds nothing; each string becomes the flag of a new entry, all entries share
    /// the same parameter, and no flag is asserted.
    /// </summary>
    public static void AddFlags(string[] flags, List<FailureInfo> failureInfos, object parameter = null)
    {
        if (flags == null)
        {
            return;
        }
        for (int i = 0; i < flags.Length; i++)
        {
            FailureInfo.Add(new FailureInfo(flags[i], parameter), failureInfos);
        }
    }

    public static void AddFlags(StaticString[] flags, List<FailureInfo> failureInfos)
    {
        foreach (StaticString flag in flags)
        {
            FailureInfo.Add(new FailureInfo(flag), failureInfos);
        }
    }

    public static void AddFlags(StaticString[] flags, List<FailureInfo> failureInfos, object parameter)
    {
        foreach (StaticString flag in flags)
        {
            FailureInfo.Add(new FailureInfo(flag, parameter), failureInfos);
        }
    }

    public static void AddFlags(List<StaticString> flags, List<FailureInfo> failureInfos, object parameter = null)
    {
        for (int i = 0; i < flags.Count; i++)
        {
            FailureInfo.Add(new FailureInfo(flags[i], parameter), failureInfos);
        }
    }

    /// <summary>
    /// Appends the provider's entries to the end of the receiver in their order; the same instances
    /// end up in both lists, and the provider is left unchanged.
    /// </summary>
    public static void Merge(List<FailureInfo> provider, List<FailureInfo> receiver)
    {
        if (provider == null || receiver == null)
        {
            return;
        }
        for (int i = 0; i < provider.Count; i++)
        {
            receiver.Add(provider[i]);
        }
    }

    /// <summary>
    /// Linear scan that compares flags with == and stops at the first match.
    /// </summary>
    public static bool ContainsFlag(StaticString flag, List<FailureInfo> failureInfos)
    {
        if (failureInfos == null)
        {
            return false;
        }
        for (int i = 0; i < failureInfos.Count; i++)
        {
            if (failureInfos[i].Flag == flag)
            {
                return true;
            }
        }
        return false;
    }

    public static int Count(List<FailureInfo> failureInfos)
    {
        if (failureInfos == null)
        {
            return 0;
        }
        return failureInfos.Count;
    }

    public static void Clear(List<FailureInfo> failureInfos)
    {
        if (failureInfos != null)
        {
            failureInfos.Clear();
        }
    }

    public static void SortAscending(List<FailureInfo> failureInfos)
    {
        if (failureInfos == null)
        {
            return;
        }
        // List.Sort is not stable, so entries with equal priority may change their relative order.
        // Example: priorities 5, 1, 3 become 1, 3, 5.
        failureInfos.Sort((FailureInfo a, FailureInfo b) => a.Priority.CompareTo(b.Priority));
    }

    public static void SortDescending(List<FailureInfo> failureInfos)
    {
        if (failureInfos == null)
        {
            return;
        }
        // Negating the comparison reverses the order: priorities 5, 1, 3 become 5, 3, 1.
        failureInfos.Sort((FailureInfo a, FailureInfo b) => -a.Priority.CompareTo(b.Priority));
    }

    public override string ToString()
    {
        // Relies on StaticString converting to string; a parameter is appended after one space, so
        // flag "X" with parameter 2 prints as "X 2".
        string text = this.Flag;
        if (this.Parameter != null)
        {
            text = text + " " + this.Parameter.ToString();
        }
        return text;
    }
}
