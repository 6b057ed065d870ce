/*
 * Subclasses the framework LocalizationManager, keeping the base setting for missing-localization
 * reporting unchanged.
 */
using Cyrotor.Unity.Localization;
using UnityEngine;

public class LocalizationManager : global::Cyrotor.Unity.Localization.LocalizationManager
{
    public LocalizationManager()
    {
    }

    protected override bool MissingLocalizationReportingEnabled
    {
        get { return base.MissingLocalizationReportingEnabled; }
    }
}
