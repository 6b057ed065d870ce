/*
 * Sends GUI text lookups to the localization service fetched once at construction. The key itself
 * is the fallback text unless a default is given, and pluralizable keys get a suffix chosen by the
 * amount.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

namespace Cyrotor.Unity.Gui.Proxies
{
    /// <summary>
    /// Gui localization proxy will relay all its method calls to a localization service instance.
    /// </summary>
    public class GuiLocalizationProxy : AgeLocalizer
    {
        private ILocalizationService localizationService;

        public GuiLocalizationProxy()
        {
            this.localizationService = Services.GetService<ILocalizationService>();
        }

        /// <summary>
        /// Passes the key as both key and default, so the key itself is the text when the service
        /// has no translation for it.
        /// </summary>
        public override void LocalizeString(string key, out string text, object reportingContext = null)
        {
            text = this.localizationService.Localize(key, key, reportingContext);
        }

        public override string LocalizeString(string key, object reportingContext = null)
        {
            return this.localizationService.Localize(key, key, reportingContext);
        }

        public override string LocalizeStringPluralizable(string key, int amount, object reportingContext = null)
        {
            // Only amounts above 1 take the plural form; 1, 0 and negative amounts use "Single".
            // For example, key "Unit" with amount 3 looks up "UnitPlural", and with amount 0 it
            // looks up "UnitSingle".
            if (amount > 1)
            {
                return this.localizationService.Localize(key + "Plural", key + "Plural", reportingContext);
            }
            else
            {
                return this.localizationService.Localize(key + "Single", key + "Single", reportingContext);
            }
        }

        /// <summary>
        /// Unlike the other overloads, this one falls back to the caller's defaultValue instead of
        /// the key.
        /// </summary>
        public override string LocalizeStringDefaults(string key, string defaultValue, object reportingContext = null)
        {
            return this.localizationService.Localize(key, defaultValue, reportingContext);
        }
    }
}
