/*
 * Checks an object's flat prerequisite list and, optionally, its meta-prerequisite groups, and all
 * of them must pass. The list is walked in order and stops at the first failing prerequisite,
 * which is handed to FailureInfo.Add. Meta groups are checked only after every flat prerequisite
 * has passed. The overloads differ in context type, flag handling and whether failures are
 * collected.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public static class PrerequisiteHelper
{
    public static bool CheckPrerequisites(SimulationObject context, IPrerequisiteProvider prerequisiteProvider, string[] flags = null, List<FailureInfo> failureInfos = null)
    {
        Game.AssertNotNull(context);

        if (prerequisiteProvider != null && prerequisiteProvider.Prerequisites != null)
        {
            for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisiteProvider.Prerequisites[i];

                // Each prerequisite is checked against the flags by the framework helper of the
                // same name.
                if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(context, prerequisite, flags))
                {
                    FailureInfo.Add(prerequisite, failureInfos);
                    return false;
                }
            }
        }

        return true;
    }

    public static bool CheckPrerequisitesAndMetaPrerequisites(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider, IMetaPrerequisiteProvider metaPrerequisiteProvider)
    {
        // The cast selects the string[] overload below, which collects no failures.
        return CheckPrerequisitesAndMetaPrerequisites(context, prerequisiteProvider, metaPrerequisiteProvider, (string[])null);
    }

    public static bool CheckPrerequisitesAndMetaPrerequisites(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider, IMetaPrerequisiteProvider metaPrerequisiteProvider, List<FailureInfo> failureInfos, params string[] flags)
    {
        Game.AssertNotNull(context);

        if (prerequisiteProvider != null && prerequisiteProvider.Prerequisites != null)
        {
            for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
            {
                Prerequisite prerequisite = prerequisiteProvider.Prerequisites[i];

                if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(context, prerequisite, flags))
                {
                    FailureInfo.Add(prerequisite, failureInfos);
                    return false;
                }
            }
        }

        // Meta groups receive the same flags and failure list as the flat check.
        if (metaPrerequisiteProvider != null && metaPrerequisiteProvider.MetaPrerequisites != null)
        {
            if (!MetaPrerequisite.CheckMetaPrerequisites(context, metaPrerequisiteProvider.MetaPrerequisites, failureInfos, flags))
            {
                return false; 
            }
        }

        return true;
    }

    public static bool CheckPrerequisitesAndMetaPrerequisites(PrerequisiteContext context, IPrerequisiteProvider prerequisiteProvider, IMetaPrerequisiteProvider metaPrerequisiteProvider, string[] flags)
    {
        // Unlike the overload above, a null context throws here, and the flat list goes to the
        // framework's list helper without failure collection.
        if (context == null)
        {
            throw new System.ArgumentNullException("context");
        }

        if (prerequisiteProvider != null && !Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(context, prerequisiteProvider, flags))
        {
            return false;
        }

        // MetaPrerequisites may be null here; CheckMetaPrerequisites treats a null array as
        // passing.
        if (metaPrerequisiteProvider != null && !MetaPrerequisite.CheckMetaPrerequisites(context, metaPrerequisiteProvider.MetaPrerequisites, flags))
        {
            return false;
        }

        return true;
    }
}
