/*
 * Takes a module URL and keeps only the module name, the text before the first '?'; for example
 * "Mod?x=1" gives ModuleName "Mod".
 */
namespace Cyrotor.Unity.Runtime
{
    public class RuntimeModuleConfiguration
    {
        public static char[] Separators = new char[] { '?' };

        public RuntimeModuleConfiguration(string url)
        {
            // A null or empty URL leaves ModuleName unset; because of RemoveEmptyEntries, a
            // leading '?' is skipped, so "?abc" gives "abc".
            if (!string.IsNullOrEmpty(url))
            {
                string[] parts = url.Split(Separators, System.StringSplitOptions.RemoveEmptyEntries);
                this.ModuleName = parts[0];
            }
        }

        public StaticString ModuleName { get; private set; }

        public static implicit operator RuntimeModuleConfiguration(string url)
        {
            return new RuntimeModuleConfiguration(url);
        }
    }
}
