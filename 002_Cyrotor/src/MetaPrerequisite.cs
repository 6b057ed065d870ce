/*
 * Groups XML-deserialized prerequisites under an Or or And operator and evaluates arrays of such
 * groups. CheckMetaPrerequisites requires every group to pass and stops at the first failing one.
 * Each group's Check first skips members whose flags don't match the caller's flags, then applies
 * its operator. Failing members are passed to FailureInfo.Add with the optional list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class MetaPrerequisite
{
    public enum PrerequisiteOperator
    {
        Or,
        And
    }

    public MetaPrerequisite()
    {
    }

    [XmlAttribute("Operator")]
    public PrerequisiteOperator Operator { get; set; }

    /// <summary>
    /// Only these four element names are read into the array from XML.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite"),
     XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite"),
     XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite"),
     XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    public static bool CheckMetaPrerequisites(PrerequisiteContext context, MetaPrerequisite[] prerequisites, params string[] flags)
    {
        return CheckMetaPrerequisites(context, prerequisites, null, flags);
    }

    public static bool CheckMetaPrerequisites(PrerequisiteContext context, MetaPrerequisite[] prerequisites, List<FailureInfo> failureInfos, params string[] flags)
    {
        // A null array means no constraints.
        if (prerequisites == null)
        {
            return true;
        }

        for (int i = 0; i < prerequisites.Length; i++)
        {
            MetaPrerequisite metaPrerequisite = prerequisites[i];
            if (!metaPrerequisite.Check(context, failureInfos, flags))
            {
                return false;
            }
        }
        
        return true;
    }

    public bool Check(PrerequisiteContext context, List<FailureInfo> failureInfos, params string[] flags)
    {
        // A group must hold at least one prerequisite.
        Game.Assert(this.Prerequisites != null && this.Prerequisites.Length > 0);

        // Counts members skipped for non-matching flags; if every member was skipped, the group
        // passes whatever its operator.
        int checkedButInvalidCount = 0;
        for (int prerequisiteIndex = 0; prerequisiteIndex < this.Prerequisites.Length; prerequisiteIndex++)
        {
            Prerequisite prerequisite = this.Prerequisites[prerequisiteIndex];
            if (!this.CompareFlags(prerequisite, flags))
            {
                checkedButInvalidCount++;
                continue;
            }

            if (prerequisite.Check(context))
            {
                if (this.Operator != PrerequisiteOperator.Or)
                {
                    continue;
                }

                // Or succeeds on the first passing member, and FailureInfo.Clear is called on the
                // list gathered from earlier members.
                FailureInfo.Clear(failureInfos);
                return true;
            }

            // If we are doing 'Or' prerequisites.
            if (this.Operator == PrerequisiteOperator.Or)
            {
                FailureInfo.Add(prerequisite, failureInfos);
                continue;
            }

            // We are in the following situation : we are doing 'And' prerequisites and one is invalid.
            // This is a failure we don't need to continue.
            FailureInfo.Add(prerequisite, failureInfos);
            return false;
        }

        // Trace: Or with three members, one skipped and two failing, gives 1 != 3, so false. And
        // only reaches here when no checked member failed, so it returns true.
        return checkedButInvalidCount == this.Prerequisites.Length || (this.Operator != PrerequisiteOperator.Or);
    }

    private bool CompareFlags(Prerequisite prerequisite, string[] flags)
    {
        // With no caller flags, every member is checked.
        if (flags == null || flags.Length <= 0)
        {
            return true;
        }

        // When flags are given, a member without flags is skipped.
        if (prerequisite.Flags == null)
        {
            return false;
        }

        // One flag shared by both lists is enough to check the member.
        for (int i = 0; i < prerequisite.Flags.Length; i++)
        {
            StaticString prerequisiteFlag = prerequisite.Flags[i];
            for (int j = 0; j < flags.Length; j++)
            {
                if (flags[j] == prerequisiteFlag)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
