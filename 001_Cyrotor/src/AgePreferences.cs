/// <summary>
/// This class contains the preferences information for the age tools.
/// </summary>
public class AgePreferences
{
    static readonly string EnableShaderPostProcessorKey = "Cyrotor.Age.EnableShaderPostProcessor";
    static readonly string ShaderCompilationVersionNumberKey = "Cyrotor.Age.ShaderCompilationVersionNumber";
    static readonly string CommandLineKey = "Cyrotor.Age.CommandLine";
    /// <summary>
    /// Set by every property setter and cleared only by SavePreferences, so it records whether
    /// anything changed since the last save.
    /// </summary>
    static bool saveIsDirty = false;

    static AgePreferences()
    {
        // Runs before first use of any member, after all static field initializers, so loading
        // sees the default values.
        LoadPreferences();
    }

    static bool enableShaderPostProcessor = false;
    public static string CommandLine
    {
        get { return commandLine; }
        set
        {
            // Unlike the other setters, this one marks the save as dirty only when the value
            // actually changes.
            if (commandLine != value)
            {
                commandLine = value;
                saveIsDirty = true;
            }
        }
    }

    public static bool EnableShaderPostProcessor
    {
        get { return enableShaderPostProcessor; }
        set
        {
            enableShaderPostProcessor = value;
            saveIsDirty = true;
        }
    }

    /// <summary>
    /// Matches a // comment of the form AgeCompileVersion = value and captures the value's letters,
    /// digits, underscores, dots and hyphens.
    /// </summary>
    static string shaderCompilationVersionRegex = "\\/\\/[\\s]*AgeCompileVersion[\\s]*=[\\s]*([\\w\\.\\-]*)";
    public static string ShaderCompilationVersionRegex
    {
        get { return shaderCompilationVersionRegex; }
        set
        {
            shaderCompilationVersionRegex = value;
            saveIsDirty = true;
        }
    }
    static string shaderCompilationVersionNumber;
    public static string ShaderCompilationVersionNumber
    {
        get { return shaderCompilationVersionNumber; }
        set
        {
            shaderCompilationVersionNumber = value;
            saveIsDirty = true;
        }
    }
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    static string commandLine = string.Empty;

    public static void LoadPreferences()
    {
        
    }

    public static void SavePreferences(bool forceSave = false)
    {
        // Without forceSave, a call with no pending change does nothing.
        if (!saveIsDirty && !forceSave)
            return;
        saveIsDirty = false;
    }
}
