/*
 * Reads rendering, labelling and console settings from an options component found on the render
 * manager, and lets the process command line override some of them. The first read of
 * OptionInstance fetches and caches that component, then scans System.Environment.CommandLine for
 * GUI-style option tokens. Each token is cut out of the command line and handed to a table of
 * regex parsers; the first parser that matches produces a typed result, which
 * InterpretCommandLineArguments applies through the same static wrappers. The wrappers return
 * fixed defaults and ignore writes whenever no options component is available.
 */
using System;
using System.Text.RegularExpressions;

public class AgeOptions
{
    /// <summary>
    /// Resolves the options component lazily and caches it in optionInstance. The command line is
    /// parsed only on the access that first stores the component.
    /// </summary>
    public static IAgeOptions OptionInstance
    {
        get
        {
            if (optionInstance == null)
            {
                optionInstance = AgeRenderManager.Instance.GetComponent<IAgeOptions>();
                Age.AssertNotNull(optionInstance);
                // The field is assigned before parsing because interpreting a console option
                // writes ConsolePermission, which reads OptionInstance again. With the field
                // already set, that nested read returns at once instead of re-entering this
                // branch. Parsing here always runs with verbose logging.
                ParseCommandLineArguments(true);
            }

            return optionInstance;
        }
    }

    #region GUI.UI default options

    /// <summary>
    /// Each wrapper in this region forwards to OptionInstance and falls back to a fixed value when
    /// there is no component, silently dropping writes in that case. The fallbacks are not uniform:
    /// this flag and ForceUberShader give false, the Use and Batch flags and CanOpenConsole give
    /// true, and ConsolePermission gives Disabled.
    /// </summary>
    public static bool ReplicatedStretchNoneSizeError
    {
        get
        {
            if (OptionInstance == null)
            {
                return false;
            }
            else
            {
                return OptionInstance.ReplicatedStretchNoneSizeError;
            }
        }
        set
        {
            if (OptionInstance != null)
            {
                OptionInstance.ReplicatedStretchNoneSizeError = value;
            }
        }
    }

    public static bool ForceUberShader
    {
        get
        {
            if (OptionInstance == null)
            {
                return false;
            }
            else
            {
                return OptionInstance.ForceUberShader;
            }
        }
        set
        {
            if (OptionInstance != null)
            {
                OptionInstance.ForceUberShader = value;
            }
        }
    }

    public static bool UseSimplePositionComputation
    {
        get
        {
            if (OptionInstance == null)
            {
                return true;
            }
            else
            {
                return OptionInstance.UseSimplePositionComputation;
            }
        }
        set
        {
            if (OptionInstance != null)
            {
                OptionInstance.UseSimplePositionComputation = value;
            }
        }
    }

    public static bool UseOptimizedLabels
    {
        get
        {
            if (OptionInstance == null)
            {
                return true;
            }
            else
            {
                return OptionInstance.UseOptimizedLabels;
            }
        }
        set
        {
            if (OptionInstance != null)
            {
                // Only a real change triggers the recursive clean, so assigning the current value
                // again does not force a full clean.
                if (OptionInstance.UseOptimizedLabels != value)
                {
                    OptionInstance.UseOptimizedLabels = value;
                    // optimized labels is a render feature (activate and deactivate
                    // labels => need a full clean).
                    AgeRenderManager.Instance.Clean(AgeCleanFlags.AllRecursive);
                }
            }
        }
    }

    public static bool UseInlineProcessCommandBuffer
    {
        get
        {
            if (OptionInstance == null)
            {
                return true;
            }
            else
            {
                return OptionInstance.UseInlineProcessCommandBuffer;
            }
        }
        set
        {
            if (OptionInstance != null)
            {
                OptionInstance.UseInlineProcessCommandBuffer = value;
            }
        }
    }

    public static bool UseOptiQuadComputation
    {
        get
        {
            if (OptionInstance == null)
            {
                return true;
            }
            else
            {
                return OptionInstance.UseOptiQuadComputation;
            }
        }
        set
        {
            if (OptionInstance != null)
            {
                OptionInstance.UseOptiQuadComputation = value;
            }
        }
    }

    public static bool BatchGPUQuadComputation
    {
        get
        {
            if (OptionInstance == null)
            {
                return true;
            }
            else
            {
                return OptionInstance.BatchGPUQuadComputation;
            }
        }
        set
        {
            if (OptionInstance != null)
            {
                OptionInstance.BatchGPUQuadComputation = value;
            }
        }
    }

    public static AgeProfiler.ConsolePermission ConsolePermission
    {
        get
        {
            if (OptionInstance == null)
            {
                return AgeProfiler.ConsolePermission.Disabled;
            }
            else
            {
                return OptionInstance.ConsolePermission;
            }
        }
        set
        {
            if (OptionInstance != null)
            {
                OptionInstance.ConsolePermission = value;
            }
        }
    }

    /// <summary>
    /// Read-only here, so its value can only come from the options component itself.
    /// </summary>
    public static bool CanOpenConsole
    {
        get
        {
            if (OptionInstance == null)
            {
                return true;
            }
            else
            {
                return OptionInstance.CanOpenConsole;
            }
        }
    }
    #endregion

    #region Command line arguments definition
    /// <summary>
    /// Pairs one or more patterns for an option name with one pattern for its value. Each name
    /// pattern must define a group named 'opt' and the value pattern a group named 'value'; the
    /// Parser constructor checks this.
    /// </summary>
    public struct CommandLineOption
    {
        public enum OptionType
        {
            Invalid,
            Compatibility,
            RenderTechnique,
            Console,
            Debug,
        }

        public OptionType Type;

        public string[] OptionMatchingPattern;

        public string ValueMatchingPattern;

        public CommandLineOption(OptionType type,
                                 string[] optionPatterns,
                                 string valuePattern)
        {
            Type = type;
            OptionMatchingPattern = optionPatterns;
            ValueMatchingPattern = valuePattern;
        }

        public struct Parser
        {
            public CommandLineOption Option;
            public Regex[] OptionRegex;
            public Regex ValueRegex;

            /// <summary>
            /// Compiles one regex per name pattern plus the value regex. A missing named group is
            /// only logged, so construction still completes.
            /// </summary>
            public Parser(CommandLineOption option)
            {
                Option = option;
                OptionRegex = new System.Text.RegularExpressions.Regex[Option.OptionMatchingPattern.Length];
                for (int i = 0; i < OptionRegex.Length; i++)
                {
                    OptionRegex[i] = new Regex(Option.OptionMatchingPattern[i]);
                    int groupNumber = OptionRegex[i].GroupNumberFromName("opt");
                    if (groupNumber < 0)
                        Age.LogError("Invalid Regex Pattern {0} no group named 'opt' found", Option.OptionMatchingPattern[i]);
                }

                ValueRegex = new Regex(Option.ValueMatchingPattern);
                int optionGroupNumber = ValueRegex.GroupNumberFromName("value");
                if (optionGroupNumber < 0)
                    Age.LogError("Invalid Regex Pattern {0} no group named 'value' found", Option.ValueMatchingPattern);
            }

            /// <summary>
            /// Tries each name regex on the text and stops at the first match. For example,
            /// "--gui-console=open" matches "--gui-console"; the remainder "=open" then gives Value
            /// "open" and Type Console.
            /// </summary>
            public bool Parse(string commandLine,
                              out ParsingResult result)
            {
                for (int i = 0; i < OptionRegex.Length; i++)
                {
                    Match match = OptionRegex[i].Match(commandLine);
                    if (match.Success)
                    {
                        // The value is searched for only in the text after the option name, so the
                        // name itself cannot be taken as a value.
                        string remainingCommandLine = commandLine.Substring(match.Index + match.Length);
                        Match valueMatch = ValueRegex.Match(remainingCommandLine);
                        string value = string.Empty;
                        // A recognised name with no matching value still returns true, with Value
                        // left empty.
                        if (valueMatch.Success)
                        {
                            int groupNumber = ValueRegex.GroupNumberFromName("value");
                            value = valueMatch.Groups[groupNumber].Value;
                        }

                        result = new ParsingResult() { Type = Option.Type, Value = value };

                        return true;
                    }
                }

                result = ParsingResult.Invalid();
                return false;
            }
        }

        public struct ParsingResult
        {
            public OptionType Type;
            public string Value;

            public static ParsingResult Invalid()
            {
                return new ParsingResult() { Type = OptionType.Invalid, Value = string.Empty };
            }
        }
    }

    /// <summary>
    /// Array order is the order parsers are tried, and the first success wins. Within each value
    /// alternation, longer words come before single letters. Because regex alternation takes the
    /// first alternative that matches, "true" is captured whole rather than as "t".
    /// </summary>
    static readonly CommandLineOption[] CommandLineOptions = new CommandLineOption[]
    {
        new CommandLineOption(CommandLineOption.OptionType.Compatibility, new string[]{"(?<opt>-{1,2}g?ui-?(?:compatibility|compat))"}, "\\s*=?\\s*(?<value>true|auto|false|yes|no|t|f|y|n|0|1)"),
        new CommandLineOption(CommandLineOption.OptionType.Console, new string[]{"(?<opt>-{1,2}g?ui-?(?:console))"}, "\\s*=?\\s*(?'value'open|force|enable|disable|auto)"),
        new CommandLineOption(CommandLineOption.OptionType.RenderTechnique, new string[]{"(?<opt>-{1,2}g?ui-?(?:technique|tech))"}, "\\s*=?\\s*(?<value>sm4|debug|default)"),
        new CommandLineOption(CommandLineOption.OptionType.Debug, new string[]{"(?<opt>-{1,2}g?ui-?(?:debug))"}, "\\s*=?\\s*(?<value>true|auto|false|yes|no|t|f|y|n|0|1)"),
    };
    #endregion

    #region command line argument interpreation
    /// <summary>
    /// Only Console results change any setting. Compatibility, RenderTechnique and Debug results
    /// reach the default branch, which logs an error only when verbose is set.
    /// </summary>
    public static void InterpretCommandLineArguments(CommandLineOption.ParsingResult parsingResult, bool verbose = false)
    {
        switch (parsingResult.Type)
        {
            case CommandLineOption.OptionType.Console:
                if (verbose)
                {
                    Age.Log("Console option with value '{0}'", parsingResult.Value);
                }
                // These are unanchored substring tests checked in this order. "force" or "open"
                // enables the console and also calls AgeHelper.SwitchProfiler. An empty or
                // unlisted value matches none of them and leaves the permission unchanged.
                Regex isForce = new Regex("(force|open)");
                Regex isEnable = new Regex("(enable)");
                Regex isDisable = new Regex("(disable)");
                Regex isAuto = new Regex("(auto)");

                if (isForce.IsMatch(parsingResult.Value))
                {
                    if (verbose)
                    {
                        Age.Log("Enable and open the GUI console");
                    }
                    ConsolePermission = AgeProfiler.ConsolePermission.Enabled;
                    AgeHelper.SwitchProfiler();
                }
                else if (isEnable.IsMatch(parsingResult.Value))
                {
                    if (verbose)
                    {
                        Age.Log("Enable the GUI console");
                    }
                    ConsolePermission = AgeProfiler.ConsolePermission.Enabled;
                }
                else if (isDisable.IsMatch(parsingResult.Value))
                {
                    if (verbose)
                    {
                        Age.Log("Disable the GUI console");
                    }
                    ConsolePermission = AgeProfiler.ConsolePermission.Disabled;
                }
                else if (isAuto.IsMatch(parsingResult.Value))
                {
                    if (verbose)
                    {
                        Age.Log("Auto permission for the GUI console");
                    }
                    ConsolePermission = AgeProfiler.ConsolePermission.Auto;
                }
                break;
                      
            default:
                if (verbose)
                {
                    Age.LogError("Unsupported command line option type {0}", parsingResult.Type);
                }
                break;
        }
    }

    /// <summary>
    /// Builds a fresh parser set on every call, finds every GUI-style token in the whole command
    /// line, and interprets each one separately. For example, with "game.exe --gui-console open
    /// -uidebug=1" the slices are "--gui-console open " and "-uidebug=1". The first is recognised
    /// by the Console parser with value "open".
    /// </summary>
    private static void ParseCommandLineArguments(bool verbose = false)
    {
        CommandLineOption.Parser[] parsers = new CommandLineOption.Parser[CommandLineOptions.Length];

        for (int i = 0; i < parsers.Length; i++)
        {
            parsers[i] = new CommandLineOption.Parser(CommandLineOptions[i]);
        }

        string commandLine = System.Environment.CommandLine;

        // Also matches tokens that no parser knows, so unknown GUI options are still visited and
        // reported below.
        MatchCollection guiOptionMatches = IsGUIOptionRegex.Matches(commandLine);

        foreach (Match guiMatch in guiOptionMatches)
        {
            bool recognized = false;
            // Parsing starts at this token and stops before the next GUI option token, so a
            // pattern cannot match a later token instead.
            Match nextGuiMatch = guiMatch.NextMatch();
            int endIndex = nextGuiMatch.Success ? nextGuiMatch.Index : commandLine.Length;
            string remainingCommandLine = commandLine.Substring(guiMatch.Index, endIndex - guiMatch.Index);
            for(int i = 0; i < parsers.Length; i++)
            {
                CommandLineOption.ParsingResult result;
                if (parsers[i].Parse(remainingCommandLine, out result))
                {
                    InterpretCommandLineArguments(result, verbose);
                    recognized = true;
                    break;
                }
            }
            // An unmatched token is logged with its text, and the loop moves on to the next token.
            if (!recognized)
            {
                Age.LogError("Unrecognized command line option {0}", guiMatch.Value);
            }
        }
    }
    
    #endregion

    #region command line argument regex and matching
    /// <summary>
    /// Matches one or two dashes, an optional 'g', "ui", an optional dash, then all following
    /// non-space characters. "--gui-console=open" is therefore one token, while "--gui-console
    /// open" stops at the space.
    /// </summary>
    private static readonly string IsGUIOptionRegexPattern = @"(?<opt>-{1,2}g?ui-?\S*)";
    private static Regex isGUIOptionRegex = null;
    /// <summary>
    /// Compiled on first use and reused for the rest of the process.
    /// </summary>
    private static Regex IsGUIOptionRegex
    {
        get
        {
            if(isGUIOptionRegex == null)
            {
                isGUIOptionRegex = new Regex(IsGUIOptionRegexPattern);
            }

            return isGUIOptionRegex;
        }
    }
    #endregion

    private static IAgeOptions optionInstance = null;
}
