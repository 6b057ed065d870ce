/*
 * Fills an options drop list with the names of the palettes in the Palette database. The names are
 * cached in static fields keyed by the current runtime's hash, so the database is read again only
 * when that hash changes.
 */
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Runtime;

public class OptionTypeEmpireColorPaletteDropListAttribute : OptionTypeDropListAttribute
{
    private static string runtimeHash;
    private static string[] paletteNames;

    public OptionTypeEmpireColorPaletteDropListAttribute(string title)
        : base(title, null)
    {
    }

    public override string[] Items
    {
        get
        {
            string hash = string.Empty;

            IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
            if (runtimeService != null)
            {
                hash = runtimeService.Runtime.HashKey;
            }

            // Without a runtime service the hash is empty; the first read compares empty with null
            // and still rebuilds.
            if (hash != runtimeHash)
            {
                runtimeHash = hash;

                IDatabase<Palette> paletteDatabase = Databases.GetDatabase<Palette>(false);
                // A missing database keeps whatever names were cached before.
                if (paletteDatabase != null)
                {
                    paletteNames = paletteDatabase.Select(palette => (string)palette.Name).ToArray();
                }
            }

            if (paletteNames == null || paletteNames.Length == 0)
            {
                // Fallback when nothing was loaded, so the list is never empty.
                paletteNames = new[] {"Standard"};
            }

            return paletteNames;
        }
        // Assignments are ignored; items always come from the database.
        set { }
    }
}
