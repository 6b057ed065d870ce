/*
 * Runs an in-game profiling console with debug windows. Command lines are split by regular
 * expressions and dispatched through a dictionary that the static constructor fills by reflecting
 * over static methods tagged with CommandAttribute. A shared GameObjectPath serves as a working
 * directory over the scene hierarchy for commands such as ls, push and age-check. Once bound to an
 * AgeRenderManager, its events clear live counters and copy them into a 1024-slot ring of frame
 * snapshots, which the histogram window plots through a compute buffer and shader. OnProfilerGUI,
 * called inside an IMGUI pass, loads resources lazily, draws the console in the top half, then
 * each open window.
 */
#define ENABLE_DIAGNOSTICS

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Cyrotor;
using Cyrotor.Debug;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Capture = System.Text.RegularExpressions.Capture;

/// <summary>
/// Contains informations needed for profiling (gui stuffs, console, counters ...).
/// </summary>
public static class AgeProfiler
{
    #region Constants and Public Members

    public enum ConsolePermission
    {
        Auto,
        Disabled,
        Enabled,
    }

    // Error code returned by commands
    public enum CommandErrorCode
    {
        NoError = 0,
        ErrorArgs = 1,
        ErrorAbort = 2,
        ErrorNull = 3
    };
    /// <summary>
    /// Commands report failure by assigning this shared field. ExecuteCommand resets it to NoError
    /// before each command and prints any other value afterwards, so it only reflects the last
    /// command run.
    /// </summary>
    public static CommandErrorCode Error = CommandErrorCode.NoError;

    /// <summary>
    /// Stack of GameObjects forming the console's working directory: the last entry is the current
    /// object, and an empty stack stands for the scene root. The display string is rebuilt lazily,
    /// only after Push_INTERNAL or Pop has marked it dirty.
    /// </summary>
    public class GameObjectPath
    {
        public GameObjectPath() { }

        /// <summary>
        /// Null when the stack is empty, which callers treat as being at the scene root.
        /// </summary>
        public GameObject Current { get { return path.Last == null ? null : path.Last.Value; } }
        public string String
        {
            get
            {
                if (isCurrentStringDirty)
                {
                    BuildString();
                }

                return currentString;
            }
        }
        public GameObject CurrentParent { get { return Current == null || Current.transform.parent == null ? null : Current.transform.parent.gameObject; } }
        /// <summary>
        /// With no current object this returns the active scene's root objects, so Push by index or
        /// by name then chooses among roots. Otherwise it lists the children of the shared static
        /// path's current object in sibling order, which is the numbering ls prints.
        /// </summary>
        public GameObject[] CurrentChildren
        {
            get
            {
                if (Current == null)
                {
                    return UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
                }
                else
                {
                    Transform currentTransform = AgeProfiler.path.Current.transform;
                    int childCount = currentTransform.childCount;
                    GameObject[] children = new GameObject[childCount];
                    for (int i = 0; i < childCount; ++i)
                    {
                        children[i] = currentTransform.GetChild(i).gameObject;
                    }
                    return children;
                }
            }
        }

        /// <summary>
        /// Walks parent links from the object up to its root, then joins the names in reverse with
        /// a leading slash: an object C under B under root A gives "/A/B/C". A null object gives
        /// "NULL".
        /// </summary>
        public static string GetPath(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return "NULL";
            }

            List<string> gameObjectList = new List<string>();
            for (Transform it = gameObject.transform; it != null; it = it.parent)
            {
                gameObjectList.Add(it.name);
            }

            string str = string.Empty;
            for (int i = gameObjectList.Count - 1; i >= 0; --i)
            {
                str = str + '/' + gameObjectList[i];
            }
            return str;
        }

        /// <summary>
        /// Splits on '/' and resolves each segment against children by case-insensitive name. A
        /// leading slash leaves root null, so the search starts from the scene roots, and the split
        /// then yields an empty first segment that is skipped: "/Canvas/Panel" gives the names "",
        /// "Canvas" and "Panel".
        /// </summary>
        public static GameObject GetObjectAtPath(string gameObjectPath)
        {
            string[] names = gameObjectPath.Split('/');

            if (names.Length == 0)
            {
                return null;
            }

            Transform root = null;
            // Relative paths resolve from the current console path, or from the scene root when
            // no current object exists.
            if (!gameObjectPath.StartsWith("/"))
            {
                root = AgeProfiler.path.Current != null ? AgeProfiler.path.Current.transform : null;
            }

            Transform transform = GetTransformWithIntermadiateObjectNames(root, names);
            return transform != null ? transform.gameObject : null;
        }

        /// <summary>
        /// Descends one level per non-empty segment, starting from root, where null means the scene
        /// roots. Empty and ".." segments are skipped and do not move the search, and the first
        /// segment with no matching child ends the walk with null.
        /// </summary>
        public static Transform GetTransformWithIntermadiateObjectNames(Transform root, string[] names)
        {
            Transform transform = root;
            for (int i = 0; i < names.Length; ++i)
            {
                if (names[i] == ".." || names[i].Length == 0)
                {
                    continue;
                }

                transform = FindChildWithName(transform, names[i]);
                if (transform == null)
                {
                    return null;
                }
            }

            return transform;
        }

        /// <summary>
        /// Returns the first child, or the first scene root when transform is null, whose name
        /// equals the given one ignoring case; a later object with the same name is not reached
        /// this way.
        /// </summary>
        public static Transform FindChildWithName(Transform transform, string name)
        {
            Transform[] children = GetChildren(transform);
            for (int i = 0; i < children.Length; ++i)
            {
                Transform child = children[i];
                if (string.Equals(child.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives one child array for both cases: the active scene's root objects when transform is
        /// null, otherwise the direct children in sibling order.
        /// </summary>
        public static Transform[] GetChildren(Transform transform)
        {
            Transform[] children = null;
            if (transform == null)
            {
                GameObject[] rootObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
                children = new Transform[rootObjects.Length];
                for (int i = 0; i < rootObjects.Length; ++i)
                {
                    children[i] = rootObjects[i].transform;
                }
            }
            else
            {
                int childCount = transform.childCount;
                children = new Transform[childCount];
                for (int i = 0; i < childCount; ++i)
                {
                    children[i] = transform.GetChild(i);
                }
            }

            return children;
        }

        /// <summary>
        /// Pushes the child at a zero-based position in CurrentChildren. An index equal to or above
        /// the child count prints a message and leaves the path unchanged.
        /// </summary>
        public void Push(System.UInt32 index)
        {
            GameObject[] children = CurrentChildren;
            long childCount = children.Length;
            if (index >= childCount)
            {
                AgeProfiler.ConsoleOut("Index out of bound at current path", index);
                return;
            }
            Push_INTERNAL(children[index]);
        }

        /// <summary>
        /// Pushes the first current child whose name matches ignoring case. A null or empty name,
        /// or no match, prints a message and leaves the path unchanged.
        /// </summary>
        public void Push(string gameObjectName)
        {
            if (string.IsNullOrEmpty(gameObjectName))
            {
                AgeProfiler.ConsoleOut("Invalid instruction: null game object name");
                return;
            }

            GameObject gameObject = null;
            bool gameObjectFound = false;
            GameObject[] currentChildren = CurrentChildren;
            for (int i = 0; i < currentChildren.Length; ++i)
            {
                gameObject = currentChildren[i];
                if (string.Equals(gameObject.name, gameObjectName, StringComparison.OrdinalIgnoreCase))
                {
                    gameObjectFound = true;
                    break;
                }
            }

            if (!gameObjectFound)
            {
                AgeProfiler.ConsoleOut("GameObject with name {0} not found at current path", gameObjectName);
                return;
            }

            Push_INTERNAL(gameObject);
        }

        /// <summary>
        /// Drops the current object. On an empty path LinkedList.RemoveLast throws
        /// InvalidOperationException; when reached through ExecuteCommand that exception is caught
        /// and printed to the console.
        /// </summary>
        public void Pop()
        {
            path.RemoveLast();
            isCurrentStringDirty = true;
        }

        /// <summary>
        /// Accepts the object only if it is, by reference, one of CurrentChildren, so the path
        /// cannot skip a level.
        /// </summary>
        private void Push(GameObject gameObject)
        {
            if (gameObject == null)
            {
                AgeProfiler.ConsoleOut("Invalid instruction: null game object");
                return;
            }

            bool gameObjectFound = false;
            GameObject[] currentChildren = CurrentChildren;
            for (int i = 0; i < currentChildren.Length; ++i)
            {
                if (gameObject == currentChildren[i])
                {
                    gameObjectFound = true;
                    break;
                }
            }

            if (!gameObjectFound)
            {
                AgeProfiler.ConsoleOut("GameObject {0} not found at current path", gameObject.name);
                return;
            }

            Push_INTERNAL(gameObject);
        }

        /// <summary>
        /// Single place that grows the stack; it marks the cached string dirty so the next String
        /// read rebuilds it.
        /// </summary>
        private void Push_INTERNAL(GameObject gameObject)
        {
            path.AddLast(gameObject);
            isCurrentStringDirty = true;
        }

        /// <summary>
        /// Appends each name followed by a slash, so a path of A then B reads "A/B/", while an
        /// empty path reads "# NULL". ExecuteCommand shows this string as the prompt of each echoed
        /// line.
        /// </summary>
        private void BuildString()
        {
            if (path.Count == 0)
            {
                currentString = "# NULL";
            }
            else
            {
                currentString = string.Empty;
                for (LinkedListNode<GameObject> gameObjectNode = path.First; gameObjectNode != null; gameObjectNode = gameObjectNode.Next)
                {
                    currentString = currentString + gameObjectNode.Value.name + '/';
                }
            }

            isCurrentStringDirty = false;
        }

        private string currentString = string.Empty;
        private bool isCurrentStringDirty = true;
        private LinkedList<GameObject> path = new LinkedList<GameObject>();
    }

    /// <summary>
    /// Signature every console command must have. RegisterAllCommandsInType binds tagged static
    /// methods to it, and args holds the trimmed tokens that follow the command name.
    /// </summary>
    public delegate void Command(string[] args);

    /// <summary>
    /// Callback for commands that act on objects: it receives the object's transform, the path text
    /// to put before its name, and whether to descend into its children.
    /// </summary>
    public delegate void GameObjectHierarchicAction(Transform transform, string path, bool recursive);

    /// <summary>
    /// AllowMultiple lets one method carry several names, as clear/clean and man/help do; each name
    /// becomes its own dictionary entry.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Method, AllowMultiple = true)]
    public class CommandAttribute : System.Attribute
    {
        public CommandAttribute(string commandName)
        {
            CommandName = commandName;
        }

        public string CommandName;
    }

    /// <summary>
    /// The list of command lines executed
    /// </summary>
    public class CommandHistory
    {
        public CommandHistory() { }

        /// <summary>
        /// Returns the entry at the cursor, then moves the cursor one step older, stopping at the
        /// first entry. With history a, b, c right after a push (cursor 2), repeated Up gives c,
        /// then b, then a, then a again.
        /// </summary>
        public string Previous
        {
            get
            {
                if (history.Count == 0)
                {
                    return string.Empty;
                }

                string cmd = history[historyIndex];
                if (historyIndex > 0)
                {
                    --historyIndex;
                }
                return cmd;
            }
        }
        /// <summary>
        /// Moves the cursor one step newer, stopping at the last entry, and returns the entry
        /// there. Continuing the example with the cursor at 0, repeated Down gives b, then c, then
        /// c again.
        /// </summary>
        public string Next
        {
            get
            {
                if (history.Count == 0)
                {
                    return string.Empty;
                }

                if (historyIndex < history.Count - 1)
                {
                    ++historyIndex;
                }
                return history[historyIndex];
            }
        }

        /// <summary>
        /// Every executed line is appended, duplicates included, and the cursor jumps to it so the
        /// next Previous returns the line just run.
        /// </summary>
        public void Push(string newCmd)
        {
            history.Add(newCmd);
            historyIndex = history.Count - 1;
        }

        public void Clear()
        {
            history.Clear();
            historyIndex = 0;
        }

        private int historyIndex = 0;
        private List<string> history = new List<string>();
    }
    /// <summary>
    /// Shared history fed by ExecuteCommand and read by the console window's arrow keys.
    /// </summary>
    public static CommandHistory ConsoleCommandHistory = new CommandHistory();


    #region Command-line parsing and argument extraction

    // Error returned when parsing a command line option
    public enum CommandLineOptionParsingError
    {
        NoError = 0,
        InvalidSyntax,
        MissingArgument,
        ErrorCount
    };

    // Structure used to store parsed command line options
    public struct CommandLineOption
    {
        public string Option;
        public string Value;
    }

    #endregion // Command-line parsing and argument extraction
    #endregion // Constants and Public Members

    #region Constants and Private Members

    /// <summary>
    /// Double quotes, spaces and single quotes are stripped from both ends of each argument and
    /// option value; the same characters inside a token are kept.
    /// </summary>
    static readonly char[] CharsToTrim = new char[] { '\"', ' ', '\'' };

    #region Paths Manager
    /// <summary>
    /// Single working-directory instance shared by all commands and by the relative-path lookup in
    /// GameObjectPath.
    /// </summary>
    private static GameObjectPath path = new GameObjectPath();
    #endregion // Path Manager

    #region Console Management
    /// <summary>
    /// Every printed line, in order; ConsoleWindow draws them all on each pass and the clear
    /// command empties the list.
    /// </summary>
    static List<string> consoleLines = new List<string>();
    #endregion // Console Management

    #region Commands
    /// <summary>
    /// Maps command names to handlers. The dictionary uses the default string comparer, so command
    /// lookup is case-sensitive, unlike option and object-name matching.
    /// </summary>
    static Dictionary<string, Command> commands = new Dictionary<string, Command>();
    #endregion // Commands

    //Regex for splitting the command arguments
    static string commandLineArgumentsRegexPattern = @"-{1,2}[A-Za-z0-9-_]+\s*=\s*(?:"".*""|\S*)|\S+";
    //Regex for parsing the command name at the start of the command line
    static string commandLineCommandRegexPattern = @"^[A-Za-z0-9-_]+";
    //Option starting with '-' ("-someOption" in "-someOption=helpMe"), skip blank spaces, skip '=', skip blank spaces, then option value
    static string commandLineOptionValueRegexPattern = @"(-{1,2}[A-Za-z0-9-_]+)\s*=*\s*("".*""|\S*)";

    /// <summary>
    /// Built lazily on first use: CheckCommandRegex creates the first two, and each option helper
    /// creates the third.
    /// </summary>
    static Regex commandLineArgumentsRegex = null;
    static Regex commandLineCommandRegex = null;
    static Regex commandLineOptionValueRegex = null;
    #endregion // Constants and Private Members

    /// <summary>
    /// Registers every tagged command the first time AgeProfiler is used, so the commands exist
    /// before any ExecuteCommand call.
    /// </summary>
    static AgeProfiler()
    {
        RegisterAllCommands();
    }

    #region Commands
    /// <summary>
    /// Shared argument handling for object commands. Options select recursion and --all, and the
    /// remaining tokens are treated as paths. --all ignores any paths and applies the action to
    /// each scene root; otherwise each path is resolved and acted on, or reported when nothing is
    /// there. With no paths the current object is used, or every scene root at an empty path.
    /// Example: "age-check -r /Canvas" gives isRecursive true and the single path "/Canvas".
    /// </summary>
    public static void GameObjectHierarchicActionCommand(string[] args, GameObjectHierarchicAction action)
    {
        bool isRecursive = HasOneOfCommandLineOptions(new string[] { "--recursive", "-r" }, args);
        bool isAll = HasOneOfCommandLineOptions(new string[] { "--all", "-a" }, args); // Overrides path

        string[] pathArguments = CommandLineArgumentsWithNoOptions(args);

        // If a path is specified, use it. Otherwise, default to current path
        if (!isAll && pathArguments.Length > 0)
        {
            for (int i = 0; i < pathArguments.Length; ++i)
            {
                GameObject gameObject = GameObjectPath.GetObjectAtPath(pathArguments[i]);
                if (gameObject != null)
                {
                    action.Invoke(gameObject.transform, pathArguments[i], isRecursive);
                }
                else
                {
                    AgeProfiler.ConsoleOut("Invalid path {0}, not object found at this location", pathArguments[i]);
                }
            }
        }
        else
        {
            GameObject gameObject = path.Current;
            if (isAll || gameObject == null)
            {
                GameObject[] childrenGameObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
                for (int i = 0; i < childrenGameObjects.Length; ++i)
                {
                    // Roots get an empty path prefix, so the action prints each one as "/Name".
                    action.Invoke(childrenGameObjects[i].transform, string.Empty, isRecursive);
                }
            }
            else
            {
                action.Invoke(gameObject.transform, path.String, isRecursive);
            }
        }
    }

    [AgeProfiler.Command("ls")]
    public static void ListChildrenGameObjectCommand(string[] args)
    {
        // Prints the current children, or the scene roots at an empty path, with their zero-based
        // positions; the arguments are ignored.
        GameObject[] children = path.CurrentChildren;

        for (int i = 0; i < children.Length; ++i)
        {
            ConsoleOut("[{0}] {1}", i, children[i].name);
        }
    }

    [AgeProfiler.Command("push")]
    public static void PushGameObjectCommand(string[] args)
    {
        // Only the first argument is used, as a child name matched ignoring case; a numeric
        // argument is treated as a name too.
        if (args.Length == 0)
        {
            ConsoleOut("You must specify the name of the game object to push");
            return;
        }
        path.Push(args[0]);
    }

    [AgeProfiler.Command("pop")]
    public static void PopGameObjectCommand(string[] args)
    {
        path.Pop();
    }

    [AgeProfiler.Command("list-components")]
    public static void ListComponentsCommand(string[] args)
    {
        // Lists every component on the current object by full type name, in the order
        // GetComponents returns them.
        GameObject gameObject = path.Current;

        if (gameObject == null)
        {
            ConsoleOut("Null Game Object");
            return;
        }

        Component[] components = gameObject.GetComponents<Component>();
        for (int i = 0; i < components.Length; ++i)
        {
            ConsoleOut("[{0}] {1}", i, components[i].GetType().FullName);
        }
    }

    [AgeProfiler.Command("sysinfo")]
    public static void SystemInfoCommand(string[] args)
    {
        ConsoleOut("Device Model: {0}", SystemInfo.deviceModel);
        ConsoleOut("Device Name: {0}", SystemInfo.deviceName);
        ConsoleOut("Graphics Device Name: {0}", SystemInfo.graphicsDeviceName);
        ConsoleOut("Graphics Device Type: {0}", SystemInfo.graphicsDeviceType.ToString());
        ConsoleOut("Graphics Device Vendor: {0}", SystemInfo.graphicsDeviceVendor);
        ConsoleOut("Graphics Device Version: {0}", SystemInfo.graphicsDeviceVersion);
        ConsoleOut("Graphics Device Memory: {0}", SystemInfo.graphicsMemorySize.ToString());
        ConsoleOut("Graphics Device MT: {0}", SystemInfo.graphicsMultiThreaded.ToString());
        ConsoleOut("Graphics Device Shader Level: {0}", SystemInfo.graphicsShaderLevel.ToString());
    }

    [AgeProfiler.Command("clear")]
    [AgeProfiler.Command("clean")]
    public static void ClearConsoleCommand(string[] args)
    {
        // Only the printed lines are removed; the command history is kept.
        consoleLines.Clear();
    }

    [AgeProfiler.Command("man")]
    [AgeProfiler.Command("help")]
    public static void HelpCommand(string[] args)
    {
        // Lists the registered names in dictionary enumeration order, with each alias as a
        // separate entry.
        ConsoleOut("Available commands:");
        foreach (string cmdName in commands.Keys)
        {
            ConsoleOut(cmdName);
        }
    }

    // Window creation helper methods

    [AgeProfiler.Command("open")]
    public static void OpenWindowCommand(string[] args)
    {
        // Maps a window name and its aliases to one of the Add*Window helpers. Each call opens a
        // new window even if one of that kind is already open, and only args[0] is read.
        switch (args[0])
        {
            case "histo":
            case "histogram":
                AddHistogramWindow();
                break;

            case "opt":
            case "option":
            case "options":
                AddOptionWindow();
                break;

            case "timeline":
                AddTimelineWindow();
                break;

            case "stats":
            case "stat":
                AddStatisticWindow();
                break;

            default:
                ConsoleOut("Invalid argument: option / histogram / timeline");
                break;
        }
    }

    [AgeProfiler.Command("age-dump")]
    public static void AgeDumpCommand(string[] args)
    {
        string outputPath = string.Empty;
        CommandLineOptionValue<string>("--output", args, ref outputPath);

        // Runs AgeDumpObject over the objects chosen by GameObjectHierarchicActionCommand.
        AgeProfiler.GameObjectHierarchicActionCommand(args, AgeDumpObject);
    }

    /// <summary>
    /// Prints a Dump of each AgeComponent on the object, clearing the shared Dump before each so
    /// every printout holds one component, then recurses depth-first into children when asked.
    /// currentPath grows by a slash and each name, so a child B of root A dumped from an empty
    /// prefix prints as "/A/B".
    /// </summary>
    public static void AgeDumpObject(Transform transform, string currentPath, bool recursive)
    {
        if (transform == null)
        {
            ConsoleOut("[ERROR] Can not dump null object at {0}");
            return;
        }

        currentPath = currentPath + "/" + transform.name;
        ConsoleOut("Dump Object at {0}", currentPath);

        // Dump transform and its hierarchy
        AgeDebug.Dump dumpUtility = new AgeDebug.Dump();
        AgeComponent[] ageComponents = transform.GetComponents<AgeComponent>();
        if (ageComponents.Length > 0)
        {
            for (int i = 0; i < ageComponents.Length; ++i)
            {
                dumpUtility.Clear();
                dumpUtility.DumpDebugObject(ageComponents[i].GetType().FullName, ageComponents[i]);
                ConsoleOut(dumpUtility.ToString());
            }
        }

        if (recursive)
        {
            int childCount = transform.childCount;
            for (int i = 0; i < childCount; ++i)
            {
                AgeDumpObject(transform.GetChild(i), currentPath, recursive);
            }
        }
    }

    [AgeProfiler.Command("age-check")]
    public static void AgeCheckCommand(string[] args)
    {
        // Clearing AgeDebug before the run makes the report hold only this run's findings, and
        // clearing it after lets later checks start empty.
        AgeDebug.Clear();

        AgeProfiler.GameObjectHierarchicActionCommand(args, AgeCheckObject);

        ConsoleOut(AgeDebug.PrintErrorReport(false));

        AgeDebug.Clear();
    }

    /// <summary>
    /// Calls CheckInternalState(true) on each AgeComponent with the object pushed as AgeDebug
    /// context, popping it after each call so contexts stay balanced, then recurses into children
    /// when asked. Findings collect in AgeDebug until AgeCheckCommand prints them.
    /// </summary>
    public static void AgeCheckObject(Transform transform, string currentPath, bool recursive)
    {
        if (transform == null)
        {
            ConsoleOut("[ERROR] Can not check null object at {0}");
            return;
        }

        currentPath = currentPath + "/" + transform.name;
        ConsoleOut("Check Object at {0}", currentPath);

        GameObject gameObject = transform.gameObject;
        AgeComponent[] ageComponents = transform.GetComponents<AgeComponent>();
        if (ageComponents.Length > 0)
        {
            for (int i = 0; i < ageComponents.Length; ++i)
            {
                AgeDebug.PushContext(gameObject);
                ageComponents[i].CheckInternalState(true);
                AgeDebug.PopContext();
            }
        }

        if (recursive)
        {
            int childCount = transform.childCount;
            for (int i = 0; i < childCount; ++i)
            {
                AgeCheckObject(transform.GetChild(i), currentPath, recursive);
            }
        }
    }

    [AgeProfiler.Command("age-clean")]
    public static void AgeCleanCommand(string[] args)
    {
        // Builds AgeCleanFlags bit by bit: asset data 1, render data 2, cache data 4, init state
        // 8, recursive 16. "--all" sets the first four, giving 15, and "--allr" also sets
        // recursive, giving 31. --origin cleans from the AgeRenderManager instance and takes
        // precedence over --current, which cleans from the current object's AgeTransform; with
        // neither, only a message is printed.
        bool useRenderManager = HasOneOfCommandLineOptions(new string[] { "--origin", "-o" }, args);
        bool useCurrent = HasOneOfCommandLineOptions(new string[] { "--current", "-c" }, args);
        bool cleanRenderData = HasOneOfCommandLineOptions(new string[] { "--renderData", "-rd", "--all", "--allr" }, args);
        bool cleanAssetData = HasOneOfCommandLineOptions(new string[] { "--assetData", "-ad", "--all", "--allr" }, args);
        bool cleanCacheData = HasOneOfCommandLineOptions(new string[] { "--cacheData", "-cd", "--all", "--allr" }, args);
        bool resetInitState = HasOneOfCommandLineOptions(new string[] { "--initState", "-is", "--all", "--allr" }, args);
        bool isRecursive = HasOneOfCommandLineOptions(new string[] { "--recursive", "-r", "--allr" }, args);

        AgeCleanFlags flags = (AgeCleanFlags)((cleanAssetData ? 1 : 0) |
                              ((cleanRenderData ? 1 : 0) << 1) |
                              ((cleanCacheData ? 1 : 0) << 2) |
                              ((resetInitState ? 1 : 0) << 3) |
                              ((isRecursive ? 1 : 0) << 4));

        if (useRenderManager)
        {
            if (AgeRenderManager.Instance != null)
            {
                ConsoleOut("Age-Clean: Start cleaning from AgeRenderManager");
                AgeRenderManager.Instance.Clean(flags);
            }
            else
            {
                ConsoleOut("Age-Clean: No instance of AgeRenderManager found");
            }
        }
        else if (useCurrent)
        {
            if (path.Current != null)
            {
                AgeTransform ageTransform = path.Current.GetComponent<AgeTransform>();
                if (ageTransform != null)
                {
                    ConsoleOut("Age-Clean: Start cleaning from AgeTransform at {0}", path.String);
                    ageTransform.PrimitiveCleanGUI(flags);
                }
                else
                {
                    ConsoleOut("Age-Clean: Current object doesn't contain an AgeTransformComponent. Abort cleaning");
                }
            }
            else
            {
                ConsoleOut("Age-Clean: Current object is null. Abort cleaning");
            }
        }
        else
        {
            ConsoleOut("Age-Clean: Specific object clean up is not yet supported, use either --current/-c or --origin/-o instead. Abort cleaning");
        }
    }

    [AgeProfiler.Command("quit")]
    public static void QuitCommand(string[] args)
    {
        // Logs before Application.Quit, which Unity ignores while running in the editor.
        Cyrotor.Diagnostics.Log("AgeCommand quit.");
        Application.Quit();
    }

    #endregion // Commands

    #region Console Functions
    public static void ConsoleOut(string consoleFormatOut, params object[] args)
    {
        // Formats with string.Format, so placeholders must have matching args, then passes the
        // text to the plain overload for line splitting.
        ConsoleOut(string.Format(consoleFormatOut, args));
    }

    public static void ConsoleOut(string consoleOut)
    {
        // Splits on '\n' so each piece becomes its own console line, "a\nb" adding two lines. Null
        // or empty text adds nothing, but an empty piece between two line breaks is kept.
        if (string.IsNullOrEmpty(consoleOut))
        {
            return;
        }

        string[] lines = consoleOut.Split(new char[] { '\n' });

        for (int i = 0; i < lines.Length; ++i)
        {
            consoleLines.Add(lines[i]);
        }
    }

    public static void ExecuteCommand(string commandLine)
    {
        // Order matters: the line goes into history and is echoed with the path prompt before
        // parsing, so unknown or failing commands also appear in both. The leading word becomes
        // the command, and the rest is tokenized by the argument regex and trimmed: "push Canvas"
        // gives the command "push" and args ["Canvas"]. Any exception from parsing or from the
        // command is caught and printed with its stack trace instead of leaving the GUI pass.
        try
        {
            CheckCommandRegex();

            ConsoleCommandHistory.Push(commandLine);

            consoleLines.Add(string.Format("${0} : {1}", path.String, commandLine));

            Match matchCommand = commandLineCommandRegex.Match(commandLine);
            // The command pattern has no capture groups, so a match carries only group 0 and this
            // check expects exactly one group.
            if (MatchRequisites(matchCommand, MatchGroupCount.New(1)))
            {
                string command = matchCommand.Groups[0].Value;
                if (string.IsNullOrEmpty(command))
                {
                    return;
                }
                // Removes only the matched command word; the remaining text, leading space
                // included, is what the argument regex tokenizes.
                string commandOptions = commandLine.Remove(matchCommand.Groups[0].Index, matchCommand.Groups[0].Length);

                MatchCollection matchOptions = commandLineArgumentsRegex.Matches(commandOptions);
                string[] args = new string[matchOptions.Count];
                for (int i = 0; i < args.Length; ++i)
                {
                    string option = matchOptions[i].Value;
                    option = option.Trim(CharsToTrim);
                    args[i] = option;
                }

                Command cmd;
                if (commands.TryGetValue(command, out cmd))
                {
                    // Reset before every call so a code left by an earlier command is not reported
                    // for this one.
                    Error = CommandErrorCode.NoError;
                    cmd(args);
                    HandleError(Error, commandLine);
                }
                else
                {
                    ConsoleOut("Unknown command: " + command);
                }
            }
        }
        catch (System.Exception e)
        {
            ConsoleOut("[Exception] Exception while executing command: {0}\n{1}", commandLine, e.Message);
            ConsoleOut("    Stack Trace: \n{0}", e.StackTrace);
        }
    }

    public static void RegisterCommand(string commandStr, Command command)
    {
        // Dictionary.Add throws ArgumentException when the name is already registered, so names
        // and aliases must be unique.
        commands.Add(commandStr, command);
    }

    public static void UnregisterCommand(string commandStr)
    {
        commands.Remove(commandStr);
    }

    static void RegisterAllCommands()
    {
        RegisterAllCommandsInType(typeof(AgeProfiler));
    }

    /// <summary>
    /// Scans public and non-public static methods of the type and registers one entry per
    /// CommandAttribute, so a method with two attributes answers to both names.
    /// Delegate.CreateDelegate throws when a method's signature does not fit Command; since this
    /// runs from the static constructor, such a method or a duplicate name makes the type fail to
    /// initialize.
    /// </summary>
    static void RegisterAllCommandsInType(Type type)
    {
        Type commandDelegateType = typeof(Command);
        Type commandAttributeType = typeof(CommandAttribute);
        MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        for (int i = 0; i < methods.Length; ++i)
        {
            MethodInfo method = methods[i];
            object[] methodAttributes = method.GetCustomAttributes(commandAttributeType, false);
            for (int j = 0; j < methodAttributes.Length; ++j)
            {
                AgeProfiler.CommandAttribute commandAttribute = methodAttributes[j] as AgeProfiler.CommandAttribute;
                Delegate commandDelegate = Delegate.CreateDelegate(commandDelegateType, method);
                AgeProfiler.Command commandNew = commandDelegate as AgeProfiler.Command;
                if (commandNew != null)
                {
                    RegisterCommand(commandAttribute.CommandName, commandNew);
                }
                else
                {
                    Age.LogError("Could not convert method {0} in type {1} to a Command", method.Name, method.DeclaringType.FullName);
                }
            }
        }
    }

    private static void HandleError(CommandErrorCode error, string commandLine)
    {
        // Silent on NoError; any other code is printed together with the full command line.
        if (error == CommandErrorCode.NoError)
        {
            return;
        }

        ConsoleOut("[Error] Command returned {0} :: \"{1}\"", error, commandLine);
    }
    #endregion // Console Functions

    #region String Parsing Functions
    /// <summary>
    /// Lazily creates the two regexes ExecuteCommand needs; the option regex is created separately
    /// by the option helpers.
    /// </summary>
    static void CheckCommandRegex()
    {
        if (commandLineArgumentsRegex == null)
        {
            commandLineArgumentsRegex = new Regex(commandLineArgumentsRegexPattern);
        }

        if (commandLineCommandRegex == null)
        {
            commandLineCommandRegex = new Regex(commandLineCommandRegexPattern);
        }
    }

    /// <summary>
    /// Satisfied when the match has exactly GroupCount groups; the count includes group 0, the
    /// whole match.
    /// </summary>
    public struct MatchGroupCount : IMatchRequisite
    {
        public int GroupCount;

        public static MatchGroupCount New(int groupCount)
        {
            return new MatchGroupCount { GroupCount = groupCount };
        }

        public bool IsValid(System.Text.RegularExpressions.Match match)
        {
            Age.AssertNotNull(match);
            return match.Groups.Count == GroupCount;
        }
    }

    /// <summary>
    /// Both bounds are inclusive: a range of 1 to 3 accepts matches with 1, 2 or 3 groups.
    /// </summary>
    public struct MatchGroupCountRange : IMatchRequisite
    {
        public int MinGroupCount;
        public int MaxGroupCount;

        public static MatchGroupCountRange New(int minGroupCount, int maxGroupCount)
        {
            return new MatchGroupCountRange { MinGroupCount = minGroupCount, MaxGroupCount = maxGroupCount };
        }

        public bool IsValid(System.Text.RegularExpressions.Match match)
        {
            Age.AssertNotNull(match);
            return match.Groups.Count >= MinGroupCount && match.Groups.Count <= MaxGroupCount;
        }
    }

    public interface IMatchRequisite
    {
        bool IsValid(System.Text.RegularExpressions.Match match);
    }

    /// <summary>
    /// A null match, or the first requisite that fails, prints a generic parsing message and
    /// returns false; an empty requisite list accepts any non-null match.
    /// </summary>
    static bool MatchRequisites(Match match, params IMatchRequisite[] requisites)
    {
        if (match == null)
        {
            ConsoleOut("Command Parsing Error");
            return false;
        }

        for (int i = 0; i < requisites.Length; ++i)
        {
            if (requisites[i].IsValid(match) == false)
            {
                ConsoleOut("Command Parsing Error");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Looks through args for a token matching the option pattern whose text in Captures[0] equals
    /// the option name, ignoring case. When the option is absent it still returns NoError and
    /// leaves outValue as passed in, so callers set the default first. The value text is trimmed
    /// and converted with Convert.ChangeType, which throws when it cannot become a TData.
    /// </summary>
    static CommandLineOptionParsingError CommandLineOptionValue<TData>(string option, string[] args, ref TData outValue, bool expectValue = true)
    {
        // Initialize regex if necessary
        if (commandLineOptionValueRegex == null)
        {
            commandLineOptionValueRegex = new Regex(commandLineOptionValueRegexPattern);
        }

        // Find option
        for (int i = 0; i < args.Length; ++i)
        {
            Match match = commandLineOptionValueRegex.Match(args[i]);
            if (match.Value == string.Empty)
            {
                continue;
            }

            if (match.Captures.Count >= 1 && string.Equals(match.Captures[0].Value, option, StringComparison.OrdinalIgnoreCase))
            {
                if (match.Captures.Count == 2)
                {
                    string rawString = match.Captures[1].Value.Trim(CharsToTrim);
                    outValue = (TData)Convert.ChangeType(rawString, typeof(TData));
                    return CommandLineOptionParsingError.NoError;
                }
                else if (match.Captures.Count < 2 && expectValue == true)
                {
                    return CommandLineOptionParsingError.MissingArgument;
                }
                else
                {
                    ConsoleOut("Invalid option syntax: '{0}'", args[i]);
                    return CommandLineOptionParsingError.InvalidSyntax;
                }
            }
        }

        return CommandLineOptionParsingError.NoError;
    }

    /// <summary>
    /// True when any token's option text equals any of the given names ignoring case, so "-R"
    /// counts as "-r". Tokens that do not match the option pattern at all are skipped.
    /// </summary>
    static bool HasOneOfCommandLineOptions(string[] options, string[] args)
    {
        // Initialize regex if necessary
        if (commandLineOptionValueRegex == null)
        {
            commandLineOptionValueRegex = new Regex(commandLineOptionValueRegexPattern);
        }

        // Find option
        for (int i = 0; i < args.Length; ++i)
        {
            Match match = commandLineOptionValueRegex.Match(args[i]);
            if (match.Value == string.Empty)
            {
                continue;
            }

            if (match.Captures.Count >= 1)
            {
                for (int j = 0; j < options.Length; ++j)
                {
                    if (string.Equals(match.Captures[0].Value, options[j], StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Single-name form of HasOneOfCommandLineOptions, with the same matching rules.
    /// </summary>
    static bool HasCommandLineOption(string option, string[] args)
    {
        // Initialize regex if necessary
        if (commandLineOptionValueRegex == null)
        {
            commandLineOptionValueRegex = new Regex(commandLineOptionValueRegexPattern);
        }

        // Find option
        for (int i = 0; i < args.Length; ++i)
        {
            Match match = commandLineOptionValueRegex.Match(args[i]);
            if (match.Value == string.Empty)
            {
                continue;
            }

            if (match.Captures.Count >= 1 && string.Equals(match.Captures[0].Value, option, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps only tokens that do not match the option pattern, trimmed of quotes and spaces, in
    /// their original order: for args "-r" and "/Canvas" the result is just "/Canvas". Any kept
    /// token starting with '-' trips the assertion.
    /// </summary>
    static string[] CommandLineArgumentsWithNoOptions(string[] args)
    {
        // Initialize regex if necessary
        if (commandLineOptionValueRegex == null)
        {
            commandLineOptionValueRegex = new Regex(commandLineOptionValueRegexPattern);
        }

        List<string> arguments = new List<string>();
        for (int i = 0; i < args.Length; ++i)
        {
            Match match = commandLineOptionValueRegex.Match(args[i]);
            if (match.Value != string.Empty && match.Captures.Count >= 1) // Has an option
            {
                continue;
            }

            Age.Assert(!args[i].StartsWith("-"));
            string rawString = args[i].Trim(CharsToTrim);
            arguments.Add(rawString);
        }

        return arguments.ToArray();
    }
    #endregion // String Parsing Functions

    #region GUI Management

    /// <summary>
    /// Loaded from Resources on first read. If no asset is found it stays null, the load is retried
    /// on each read, and OnProfilerGUI keeps the current skin; a value set here replaces any loaded
    /// skin.
    /// </summary>
    public static UnityEngine.GUISkin Skin
    {
        get
        {
            if (skin == null)
            {
                skin = Resources.Load<GUISkin>("AgeProfilerSkin");
            }
            return skin;
        }
        set
        {
            skin = value;
        }
    }

    /// <summary>
    /// Base of the floating windows drawn through GUI.Window. Id is both the IMGUI window id and
    /// the key in the windows dictionary, and Rect holds the screen rectangle that OnProfilerGUI
    /// stores back after each drag.
    /// </summary>
    public abstract class Window
    {
        public int Id;
        public Rect Rect;
        public virtual string Title { get { return "No Name"; } }

        protected Window() { }

        /// <summary>
        /// Draws a right-aligned close button; clicking it removes this window from the dictionary,
        /// so later passes no longer draw it.
        /// </summary>
        public virtual void RenderContents()
        {
            // Buttons
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("X", GUILayout.Width(24)))
            {
                CloseWindow(this);
            }
            GUILayout.EndHorizontal();
        }
    }

    #region GUI Components

    /// <summary>
    /// Plots one counter over the recorded frames. The Current value comes from the live Counters,
    /// while the bars come from the frame snapshots uploaded by UpdateBuffer and drawn by the
    /// profiler shader as one screen-space quad.
    /// </summary>
    public class HistogramWindow : Window
    {
        public Counter Counter;
        public DataType DataType;

        private bool showCounterList;
        private Vector2 scrollbar;

        public HistogramWindow() { }

        public override string Title
        {
            get
            {
                return Counter.ToString();
            }
        }

        public override void RenderContents()
        {
            base.RenderContents();

            // Rect is the window's screen rectangle; moving down 20 pixels leaves room for the
            // title bar.
            Rect drawingRect = Rect;
            drawingRect.y += 20;
            drawingRect.height -= 20;

            Rect contentRect = new Rect(5, 20, drawingRect.width, drawingRect.height);
            GUILayout.BeginArea(contentRect);
            if (GUILayout.Button("Counters", GUILayout.Width(50)))
            {
                showCounterList = !showCounterList;
            }
            // While the list is open the graph is hidden; picking a different counter closes the
            // list, and picking the current one leaves it open.
            if (showCounterList)
            {
                // The list is a one-column grid whose row index equals the Counter enum value, so
                // the selection casts straight back to Counter.
                int selectedIndex = (int)Counter;
                scrollbar = GUILayout.BeginScrollView(scrollbar);
                selectedIndex = GUILayout.SelectionGrid(selectedIndex, countersNameList, 1);
                GUILayout.EndScrollView();

                Counter selectedCounter = (Counter)selectedIndex;
                if (Counter != selectedCounter)
                {
                    Counter = selectedCounter;
                    showCounterList = false;
                }
            }
            else
            {
                // Read from the live counter rather than from the newest snapshot, so Current can
                // differ from the last bar.
                float curData = GetCounterValue(DataType, ref Counters[(int)Counter]);
                float maxData = 0.0f;

                // Refreshes counterBuffer and the compute buffer for the chosen counter and
                // returns the largest recorded value, shown as Max in the label.
                UpdateBuffer(Counter, DataType, out maxData);
                // These shader property names have to match the ones declared in the
                // Cyrotor/AgeProfiler shader.
                profilerMaterial.SetFloat("_AgeProfilerMaxValue", maxData);
                profilerMaterial.SetVector("_AgeProfilerBoxSize", new Vector4(contentRect.width, contentRect.height));
                profilerMaterial.SetVector("_AgeProfilerBarsValue", DataTypeBarsValue(DataType));

                profilerMaterial.SetBuffer("_AgeProfilerValueBuffer", counterComputeBuffer);
                profilerMaterial.SetFloat("_AgeProfilerFrameCount", recordedFrameCount);

                // The toolbar works by index, so the DataType enum order must match
                // DataToolbarStrings.
                DataType = (DataType)GUILayout.Toolbar((int)DataType, DataToolbarStrings);
                GUILayout.Label(string.Format("Current:{0:F4}{2} Max:{1:F4}{2}", curData, maxData, DataTypeUnitString(DataType)));

                // The quad's height loses a fixed 56 pixels so the toolbar and label above it stay
                // visible. For a window at y 540 with height 256 on a 1080-pixel screen,
                // drawingRect spans y 560 to 796, the quad's bottom lands at 1080 − 796 = 284 and
                // its height is 236 − 56 = 180.
                float screenRatio = 56;
                Rect renderTextureRect = drawingRect;
                // GL.LoadPixelMatrix puts the origin at the bottom-left while GUI rectangles start
                // at the top-left, so the bottom edge of the drawing rectangle is flipped into GL
                // coordinates.
                renderTextureRect.y = Screen.height - (drawingRect.y + drawingRect.height);
                renderTextureRect.height -= screenRatio;
                // One pixel of width per recorded frame, at most 1024.
                renderTextureRect.width = recordedFrameCount;

                // The material properties must be set before SetPass, which applies them to this
                // immediate-mode quad; texture coordinates run from 0 to 1 across it.
                GL.PushMatrix();
                profilerMaterial.SetPass(0);
                GL.LoadPixelMatrix();
                GL.Begin(GL.QUADS);
                GL.Color(new Color(1.0f, 1.0f, 1.0f, 1.0f));
                GL.TexCoord(new Vector3(0, 0));
                GL.Vertex3(renderTextureRect.xMin, renderTextureRect.yMin, 0.0f);
                GL.TexCoord(new Vector3(0, 1));
                GL.Vertex3(renderTextureRect.xMin, renderTextureRect.yMax, 0.0f);
                GL.TexCoord(new Vector3(1, 1));
                GL.Vertex3(renderTextureRect.xMax, renderTextureRect.yMax, 0.0f);
                GL.TexCoord(new Vector3(1, 0));
                GL.Vertex3(renderTextureRect.xMax, renderTextureRect.yMin, 0.0f);
                GL.End();
                GL.PopMatrix();
            }
            GUILayout.EndArea();
        }
    }

    public class StatisticWindow : Window
    {
        private Vector2 scrollbar;

        public StatisticWindow() { }

        /// <summary>
        /// Real-time values are refreshed on every OnProfilerGUI pass, while fixed ones change only
        /// when Refresh is clicked. Labels come from casting the index to the enum, which works
        /// because each array is sized by its enum's Count.
        /// </summary>
        public override void RenderContents()
        {
            base.RenderContents();

            if (GUILayout.Button("Refresh"))
            {
                GatherFixedStatistics();
            }
            scrollbar = GUILayout.BeginScrollView(scrollbar);

            for (int i = 0; i < RealTimeStatistics.Length; ++i)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(((RealTimeStatistic)i).ToString());
                GUILayout.FlexibleSpace();
                GUILayout.Label("" + RealTimeStatistics[i]);
                GUILayout.EndHorizontal();
            }

            for (int i = 0; i < FixedStatistics.Length; ++i)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(((FixedStatistic)i).ToString());
                GUILayout.FlexibleSpace();
                GUILayout.Label("" + FixedStatistics[i]);
                GUILayout.EndHorizontal();
            }

            GUILayout.EndScrollView();
        }
    }

    public class PortingOptionWindow : Window
    {
        private Vector2 scrollbar;

        public PortingOptionWindow() { }

        /// <summary>
        /// Shows each shortcut-bound option of AgeDefaultOptions as a toggle beside its keys in the
        /// form [key+key]. The field is read and written by reflection, its value is unboxed as
        /// bool, and it is written back only when the toggle changes.
        /// </summary>
        public override void RenderContents()
        {
            base.RenderContents();
            scrollbar = GUILayout.BeginScrollView(scrollbar);
            AgeDefaultOptions defaultOptions = AgeOptions.OptionInstance as AgeDefaultOptions;
            // When the options instance is not an AgeDefaultOptions, or has no Options, only the
            // empty scroll view is drawn.
            if (defaultOptions != null && defaultOptions.Options != null)
            {
                for (int i = 0; i < defaultOptions.Options.Length; ++i)
                {
                    AgeDefaultOptions.Shortcut keyBind = defaultOptions.Options[i];
                    bool value = (bool)keyBind.OptionField.GetValue(defaultOptions);
                    string option = keyBind.OptionField.Name;
                    string keyList = "[";
                    for (int j = 0; j < keyBind.Keys.Length; ++j)
                    {
                        keyList += keyBind.Keys[j].ToString();
                        if (j < keyBind.Keys.Length - 1)
                        {
                            keyList += '+';
                        }
                    }
                    keyList += ']';

                    GUILayout.BeginHorizontal();
                    bool newValue = GUILayout.Toggle(value, option);
                    if (newValue != value)
                    {
                        keyBind.OptionField.SetValue(defaultOptions, newValue);
                    }
                    GUILayout.Label(keyList);
                    GUILayout.EndHorizontal();
                }
            }
            GUILayout.EndScrollView();
        }
    }

    public class TimelineWindow : Window
    {
        private Vector2 scrollbar;
        private List<HierarchicalTimelineSample> timelineRoots;

        public TimelineWindow() { }

        /// <summary>
        /// Bakes the timeline on first draw and whenever Refresh is clicked, so between clicks it
        /// shows a fixed picture. It does not call base.RenderContents, so it draws no close
        /// button.
        /// </summary>
        public override void RenderContents()
        {
            if (GUILayout.Button("Refresh") || timelineRoots == null)
            {
                timelineRoots = BakeTimelineHierarchy();
            }
            scrollbar = GUILayout.BeginScrollView(scrollbar);
            // i holds the root count taken once, and j walks the roots.
            for (int i = timelineRoots.Count, j = 0; j < i; ++j)
            {
                DisplayTimelineSample(timelineRoots[j]);
            }
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Draws the node, then its children depth-first directly beneath it with no indentation;
        /// Duration is shown times 1000 as milliseconds and RelativeDuration as a percentage.
        /// </summary>
        private void DisplayTimelineSample(HierarchicalTimelineSample sample)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(sample.Name);
            GUILayout.Label(string.Format("{0:0.0000}ms", sample.Duration * 1000));
            GUILayout.Label(string.Format("{0}%", sample.RelativeDuration * 100));
            GUILayout.EndHorizontal();

            for (int i = 0; i < sample.Children.Count; ++i)
            {
                DisplayTimelineSample(sample.Children[i]);
            }
        }
    }

    /// <summary>
    /// Draws the prompt, input field and output lines that fill the top half of the screen;
    /// OnProfilerGUI calls it directly rather than through GUI.Window.
    /// </summary>
    public class ConsoleWindow : Window
    {
        private Vector2 scrollbar = Vector2.one;
        private string inputString = string.Empty;
        /// <summary>
        /// Minimum seconds between history fetches, so repeated arrow key events in quick
        /// succession do not skip several entries.
        /// </summary>
        private static readonly float HistoryCooldown = 0.1f;
        /// <summary>
        /// Because the check subtracts this from realtimeSinceStartup, arrow keys are ignored until
        /// about 1.6 seconds after startup; after that, each fetch blocks the next for 0.1 seconds.
        /// </summary>
        private float lastHistoryFetch = 1.5f; // > HistoryCooldown

        public ConsoleWindow() { }

        public override void RenderContents()
        {
            Event currentEvent = Event.current;

            bool canFetchHistory = Time.realtimeSinceStartup - lastHistoryFetch > HistoryCooldown;
            // Only key-down arrow events pass, and only once the cooldown has elapsed; other keys
            // are left to the text field.
            if (currentEvent.isKey && canFetchHistory && currentEvent.type == EventType.KeyDown)
            {
                if (currentEvent.keyCode == KeyCode.UpArrow)
                {
                    inputString = ConsoleCommandHistory.Previous;
                    lastHistoryFetch = Time.realtimeSinceStartup;
                }
                else if (currentEvent.keyCode == KeyCode.DownArrow)
                {
                    inputString = ConsoleCommandHistory.Next;
                    lastHistoryFetch = Time.realtimeSinceStartup;
                }
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("$", consoleStyle, GUILayout.Width(8));
            // The control name lets the mouse handler below give this field keyboard focus.
            GUI.SetNextControlName("AgeProfiler.Console");
            inputString = GUILayout.TextField(inputString, consoleStyle);
            // Closes the whole profiler through AgeHelper.SwitchProfiler; the console is not in
            // the windows dictionary, so CloseWindow does not apply to it.
            if (GUILayout.Button("X", GUILayout.Width(24)))
            {
                AgeHelper.SwitchProfiler();
            }
            GUILayout.EndHorizontal();

            scrollbar = GUILayout.BeginScrollView(scrollbar);
            for (int i = 0; i < consoleLines.Count; ++i)
            {
                GUILayout.Label(consoleLines[i], consoleStyle);
            }
            GUILayout.EndScrollView();

            // Runs after the layout calls, so the command output appears on the next repaint.
            // Only the key-down Return event runs the command.
            if (currentEvent.isKey && currentEvent.type == EventType.KeyDown && currentEvent.keyCode == KeyCode.Return)
            {
                ExecuteCommand(inputString);
                inputString = string.Empty;
                // Sets the vertical scroll to 24 times the line count so the view moves to the end
                // of the output, the latest command included.
                scrollbar = new Vector2(0, 24 * consoleLines.Count);
            }

            // Enable console focus on mouse hovering
            if (currentEvent.isMouse)
            {
                // Any mouse event over the top half of the screen, where the console is drawn,
                // gives the input field focus.
                if (currentEvent.mousePosition.y < 0.5 * Screen.height)
                {
                    GUI.FocusControl("AgeProfiler.Console");
                }
            }
        }
    }

    #endregion // GUI Component

    #region Helper Functions

    private static void InfoLabel(string label, string content)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label);
        GUILayout.Label(content);
        GUILayout.EndHorizontal();
    }

    #endregion // Helper Functions

    #region Delegate Functions

    /// <summary>
    /// Callback for GUI.Window: looks the window up by id, makes the top 20-pixel strip draggable
    /// across the window's full width, then draws its contents. Ids not in the dictionary draw
    /// nothing.
    /// </summary>
    private static void DisplayWindow(int windowID)
    {
        Window window;
        if (windows.TryGetValue(windowID, out window))
        {
            GUI.DragWindow(new Rect(0, 0, 10000, 20));
            window.RenderContents();
        }
    }

    #endregion // Delegate

    #region Statistics
    /// <summary>
    /// Count is the last member and sizes FixedStatistics, so each member indexes its own slot; new
    /// members must go before Count.
    /// </summary>
    public enum FixedStatistic
    {
        RegisteredQuadCount,

        TransformCount,
        VisibleTransformCount,
        VisibleAlphaOrSizeZeroTransformCount,

        PrimitiveCount,
        VisiblePrimitiveCount,

        LabelCount,
        VisibleLabelCount,

        ImageCount,
        VisibleImageCount,

        SectorCount,
        VisibleSectorCount,

        LineCount,
        VisibleLineCount,

        Count
    }
    public static int[] FixedStatistics = new int[(int)FixedStatistic.Count];

    /// <summary>
    /// Count sizes RealTimeStatistics in the same way; that array is refilled from the main command
    /// buffer on every OnProfilerGUI pass.
    /// </summary>
    public enum RealTimeStatistic
    {
        CommandCount,
        DrawQuadCount,
        ClippingContextCount,
        MatrixContextCount,
        ColorContextCount,

        Count
    }
    public static int[] RealTimeStatistics = new int[(int)RealTimeStatistic.Count];
    #endregion // Statistics

    #region Timeline System
    /// <summary>
    /// Capacity of the flat sample array; StartTimelineSample asserts that the allocator still has
    /// room.
    /// </summary>
    private static readonly int MaxTimelineSampleCount = 2048;

    /// <summary>
    /// Sample start and end times are readings of this counter's Duration; the start and stop
    /// helpers pause it around their own bookkeeping.
    /// </summary>
    private static HighPerformanceCounter globalTimelineCounter;
    private static string[] prebuildCounterNames;

    private static TimelineSample[] timelineSamples;
    private static AgeForwardIndexAllocator timelineIndexAllocator;

    /// <summary>
    /// currentSampleIndex is the innermost open sample, or -1 when none is open, and currentDepth
    /// is the number of open samples; each new sample takes both as its parent and depth.
    /// </summary>
    private static int currentDepth = 0;
    private static int currentSampleIndex = -1;

    /// <summary>
    /// Flat record in timelineSamples. ParentIndex points to the sample that was open when it
    /// started, -1 for a top-level sample, and EndTime stays -1 until Stop.
    /// </summary>
    public struct TimelineSample
    {
        public string Name;
        public double StartTime;
        public double EndTime;

        public int ParentIndex;
        public int Depth;

        public void Start(string name)
        {
            Name = name;
            StartTime = globalTimelineCounter.Duration;
            EndTime = -1;
            ParentIndex = currentSampleIndex;
            Depth = currentDepth;
        }

        public void Stop()
        {
            EndTime = globalTimelineCounter.Duration;
        }
    }

    /// <summary>
    /// Merged node of the baked tree: every sample with the same dotted path of names adds its
    /// duration here, and Instances counts how many were merged.
    /// </summary>
    public class HierarchicalTimelineSample
    {
        public string Name;
        public string Path;
        public double StartTime;
        public double Duration;
        public int Depth;
        public int Instances;

        public HierarchicalTimelineSample(ref TimelineSample sample, string path)
        {
            Name = sample.Name;
            Path = path;
            StartTime = sample.StartTime;
            Duration = sample.EndTime - sample.StartTime;
            Depth = sample.Depth;
            Instances = 1;
        }

        public void AddChild(HierarchicalTimelineSample sample)
        {
            Children.Add(sample);
            sample.Parent = this;
        }

        /// <summary>
        /// Adds another instance's duration to the total and keeps the earlier start time;
        /// instances must arrive in start order, which the assertion checks.
        /// </summary>
        public void Increase(ref TimelineSample sample)
        {
            Age.Assert(sample.Name == this.Name);
            Age.Assert(sample.StartTime >= this.StartTime); // Sanity check on Timeline Frame/Sample
            StartTime = Math.Min(StartTime, sample.StartTime);
            Duration += sample.EndTime - sample.StartTime;
            ++Instances;
        }

        /// <summary>
        /// Share of the parent's total duration, 1 for roots: a 1 ms child of a 4 ms parent gives
        /// 0.25, shown as 25%.
        /// </summary>
        public double RelativeDuration
        {
            get
            {
                return (Parent == null ? 1 : Duration / Parent.Duration);
            }
        }

        public List<HierarchicalTimelineSample> Children = new List<HierarchicalTimelineSample>();
        public HierarchicalTimelineSample Parent = null;
    }

    [System.Diagnostics.Conditional("AGE_PROFILER_ENABLE_TIMELINE")]
    public static void StartTimelineSample(string sampleName)
    {
        // Calls compile away unless AGE_PROFILER_ENABLE_TIMELINE is defined where they are made.
        // Pausing the global counter keeps this bookkeeping out of the measured times. The new
        // sample records the previous innermost sample as its parent, becomes the innermost
        // itself, and depth rises by one; each call needs a matching StopTimelineSample.
        globalTimelineCounter.Stop();

        Age.Assert(timelineIndexAllocator.CanReserve());
        int index = timelineIndexAllocator.ReserveIndex();
        timelineSamples[index].Start(sampleName);
        currentSampleIndex = index;
        ++currentDepth;

        globalTimelineCounter.Start();
    }

    /// <summary>
    /// Empty body, so calls with a Counter record nothing.
    /// </summary>
    [System.Diagnostics.Conditional("AGE_PROFILER_ENABLE_TIMELINE")]
    public static void StartTimelineSample(Counter counter)
    {

    }

    [System.Diagnostics.Conditional("AGE_PROFILER_ENABLE_TIMELINE")]
    public static void StopTimelineSample()
    {
        // Pairs with an earlier StartTimelineSample: it stamps the end time of the innermost open
        // sample and makes that sample's parent the innermost again.
        globalTimelineCounter.Stop();

        timelineSamples[currentSampleIndex].Stop();
        currentSampleIndex = timelineSamples[currentSampleIndex].ParentIndex;
        --currentDepth;

        globalTimelineCounter.Start();
    }

    [System.Diagnostics.Conditional("AGE_PROFILER_ENABLE_TIMELINE")]
    public static void StartTimelineFrame()
    {
        // Clears the allocator and resets the open-sample state, so samples from the previous
        // frame are no longer read by BakeTimelineHierarchy.
        currentSampleIndex = -1;
        currentDepth = 0;
        timelineIndexAllocator.Clear();

        globalTimelineCounter.Start();
    }

    [System.Diagnostics.Conditional("AGE_PROFILER_ENABLE_TIMELINE")]
    public static void StopTimelineFrame()
    {
        globalTimelineCounter.Stop();

        // Checks that every sample started during the frame was stopped.
        Age.Assert(currentDepth == 0);
    }

    [System.Diagnostics.Conditional("AGE_PROFILER_ENABLE_TIMELINE")]
    private static void InitTimeline()
    {
        // Allocates the sample array and its index allocator, which the timeline start calls use,
        // so this must run before them.
        timelineSamples = new TimelineSample[MaxTimelineSampleCount];
        timelineIndexAllocator = new AgeForwardIndexAllocator(MaxTimelineSampleCount);

        prebuildCounterNames = new string[(int)Counter.Count];
        for (int i = 0; i < prebuildCounterNames.Length; ++i)
        {
            prebuildCounterNames[i] = ((Counter)i).ToString();
        }
    }

    static List<HierarchicalTimelineSample> BakeTimelineHierarchy()
    {
        // Two passes over the samples reserved this frame. The first gives each sample a dotted
        // path built from its parent's path, which needs a parent's slot to come before its
        // children's. The second merges samples that share a path and links each new node to its
        // parent's node or to the roots. For example, Frame in slot 0 with Draw in slots 1 and 2,
        // both children of 0, gives "Frame", "Frame.Draw" and "Frame.Draw": one Draw node with two
        // instances under Frame.
        int sampleCount = timelineIndexAllocator.Count;
        string[] paths = new string[sampleCount];

        List<HierarchicalTimelineSample> roots = new List<HierarchicalTimelineSample>();
        Dictionary<string, HierarchicalTimelineSample> pathDictionary = new Dictionary<string, HierarchicalTimelineSample>();
        for (int i = 0; i < sampleCount; ++i)
        {
            bool hasParent = timelineSamples[i].ParentIndex >= 0;
            if (hasParent == false)
            {
                paths[i] = timelineSamples[i].Name;
            }
            else
            {
                // Reads the parent's path from earlier in this pass; the assertion fails if the
                // parent slot has not been named yet.
                string parentSampleName = paths[timelineSamples[i].ParentIndex];
                Age.Assert(string.IsNullOrEmpty(parentSampleName) == false);
                paths[i] = string.Format("{0}.{1}", parentSampleName, timelineSamples[i].Name);
            }
        }

        for (int i = 0; i < sampleCount; ++i)
        {
            string samplePath = paths[i];

            HierarchicalTimelineSample hierarchicalSample;
            if (pathDictionary.TryGetValue(samplePath, out hierarchicalSample)) // Instance
            {
                hierarchicalSample.Increase(ref timelineSamples[i]);
            }
            else
            {
                hierarchicalSample = new HierarchicalTimelineSample(ref timelineSamples[i], samplePath);
                pathDictionary.Add(samplePath, hierarchicalSample);

                int parentIndex = timelineSamples[i].ParentIndex;
                if (parentIndex >= 0)
                {
                    string parentSamplePath = paths[parentIndex];

                    HierarchicalTimelineSample parentHierarchicalSample;
                    if (pathDictionary.TryGetValue(parentSamplePath, out parentHierarchicalSample))
                    {
                        parentHierarchicalSample.AddChild(hierarchicalSample);
                    }
                    else
                    {
                        Age.LogError("Error in timeline baking");
                    }
                }
                else
                {
                    roots.Add(hierarchicalSample);
                }

            }
        }

        return roots;
    }

    #endregion // Timeline System

    #region QuadCounter Management

    #region Counters
    /// <summary>
    /// Order must match DataToolbarStrings, since the histogram toolbar selects by index.
    /// </summary>
    public enum DataType
    {
        Duration,
        Call,
        DurationPerCall,
    }

    /// <summary>
    /// Each member indexes Counters, and Count sizes the arrays, so it must stay last. The first
    /// six are cleared by OnStartUpdate and the SM4 ones by OnStartFrame.
    /// </summary>
    public enum Counter
    {
        UpdateAssetData,
        UpdateRenderData,
        DrawGUI,
        SetQuadInfo,
        UpdatePosition,
        UpdateLabelQuadInfos,

        SM4ProcessCommandBuffer,
        SM4ProcessDrawCalls,

        SM4ProcessCommandBuffer_DrawCommands,
        SM4ProcessCommandBuffer_ContextCommands,

        SM4ProcessCommandBuffer_DrawQuadCommands,
        SM4ProcessCommandBuffer_DrawQuadCommands_DataAccess,
        SM4ProcessCommandBuffer_DrawQuadCommands_DrawCallSwitch,
        SM4ProcessCommandBuffer_DrawQuadCommands_GPUQuadComputation,
        SM4ProcessCommandBuffer_DrawQuadCommands_GPUQuadComputation_GCHandle,
        SM4ProcessCommandBuffer_DrawQuadCommands_DrawCallQueue,

        Count
    }
    /// <summary>
    /// Live counters that instrumented code starts and stops; OnEndUpdate copies their values into
    /// the frames ring while recording.
    /// </summary>
    public static Cyrotor.Debug.HighPerformanceCounter[] Counters = new Cyrotor.Debug.HighPerformanceCounter[(int)Counter.Count];
    #endregion // Counters

    /// <summary>
    /// Ring size and also the length of counterBuffer and the compute buffer, so at most 1024
    /// frames are plotted.
    /// </summary>
    private static readonly int FrameCount = 1024;
    private static bool isBound = false;
    /// <summary>
    /// frames holds one counter array per recorded frame, allocated lazily; lastRecordedFrame is
    /// the newest slot and recordedFrameCount the number of slots holding data, at most FrameCount.
    /// </summary>
    private static Cyrotor.Debug.HighPerformanceCounter[][] frames;
    private static int lastRecordedFrame = 0;
    private static int recordedFrameCount = 0;
    private static bool isRecording = false;

    /// <summary>
    /// Register a client to the profiling system.
    /// This has to be done before using any counter
    /// </summary>
    [System.Diagnostics.Conditional("AGE_ENABLE_PROFILING")]
    public static void Bind(AgeRenderManager renderManager)
    {
        // isBound keeps a second Bind from subscribing the handlers twice.
        if (isBound)
        {
            return;
        }

        Age.AssertNotNull(renderManager);
        renderManager.OnStartUpdate += OnStartUpdate;
        renderManager.OnEndUpdate += OnEndUpdate;
        renderManager.OnStartFrame += OnStartFrame;
        renderManager.OnEndFrame += OnEndFrame;

        isBound = true;
    }

    /// <summary>
    /// Unregister a client from the profiling system.
    /// Any call to Start / End will be ignored
    /// </summary>
    [System.Diagnostics.Conditional("AGE_ENABLE_PROFILING")]
    public static void Unbind(AgeRenderManager renderManager)
    {
        if (!isBound)
        {
            return;
        }

        Age.AssertNotNull(renderManager);
        renderManager.OnStartUpdate -= OnStartUpdate;
        renderManager.OnEndUpdate -= OnEndUpdate;
        renderManager.OnStartFrame -= OnStartFrame;
        renderManager.OnEndFrame -= OnEndFrame;
        renderManager.OnClean -= OnClean;

        isBound = false;
    }

    /// <summary>
    /// Starts the recording of a counter
    /// </summary>
    [System.Diagnostics.Conditional("AGE_ENABLE_PROFILING")]
    public static void Start(Counter counter)
    {
        // Counters is indexed by the enum value, so counter must be a real member and not Count;
        // the same holds for Stop and Clear.
        Counters[(int)counter].Start();
    }

    /// <summary>
    /// Stops the recording of a counter
    /// </summary>
    [System.Diagnostics.Conditional("AGE_ENABLE_PROFILING")]
    public static void Stop(Counter counter)
    {
        Counters[(int)counter].Stop();
    }

    /// <summary>
    /// Removes all stored value from a counter
    /// </summary>
    [System.Diagnostics.Conditional("AGE_ENABLE_PROFILING")]
    public static void Clear(Counter counter)
    {
        Counters[(int)counter].Clear();
    }

    [System.Diagnostics.Conditional("AGE_ENABLE_PROFILING")]
    public static void StartRecording()
    {
        // Allocates the 1024 slot references only once; slot arrays from an earlier recording are
        // kept and overwritten, and resetting recordedFrameCount keeps their old values out of the
        // graph.
        if (frames == null)
        {
            frames = new Cyrotor.Debug.HighPerformanceCounter[FrameCount][];
        }

        isRecording = true;
        lastRecordedFrame = 0;
        recordedFrameCount = 0;
    }

    [System.Diagnostics.Conditional("AGE_ENABLE_PROFILING")]
    public static void StopRecording()
    {
        isRecording = false;
    }
    #endregion // QuadCounter Management

    #region GUI

    #region GUI Resources
    private static GUISkin skin = null;
    #endregion // GUI Resources

    public static void OnDestroy()
    {
        // Releases the histogram's compute buffer; the other resources are left as they are.
        OnDestroy_Rendering();
    }

    private static void OnStartUpdate(AgeRenderManager renderManager)
    {
        // Only the six update-phase counters are cleared here; the SM4 counters are cleared in
        // OnStartFrame.
        Counters[(int)Counter.UpdateAssetData].Clear();
        Counters[(int)Counter.UpdateRenderData].Clear();
        Counters[(int)Counter.DrawGUI].Clear();
        Counters[(int)Counter.SetQuadInfo].Clear();
        Counters[(int)Counter.UpdatePosition].Clear();
        Counters[(int)Counter.UpdateLabelQuadInfos].Clear();
    }

    private static void OnEndUpdate(AgeRenderManager renderManager)
    {
        // Advances the ring before writing, so the first snapshot after StartRecording lands in
        // slot 1 and slot 0 is filled only on wrapping; with 1024 slots the 1025th snapshot
        // overwrites slot 1. The whole Counters array is copied into the slot's own array.
        if (isRecording)
        {
            lastRecordedFrame = (lastRecordedFrame + 1) % FrameCount;
            recordedFrameCount = Math.Min(FrameCount, recordedFrameCount + 1);

            if (frames[lastRecordedFrame] == null)
            {
                frames[lastRecordedFrame] = new Cyrotor.Debug.HighPerformanceCounter[(int)Counter.Count];
            }
            Counters.CopyTo(frames[lastRecordedFrame], 0);
        }
    }

    private static void OnStartFrame(AgeRenderManager renderManager)
    {
        Counters[(int)Counter.SM4ProcessCommandBuffer].Clear();
        Counters[(int)Counter.SM4ProcessDrawCalls].Clear();
        Counters[(int)Counter.SM4ProcessCommandBuffer_DrawCommands].Clear();
        Counters[(int)Counter.SM4ProcessCommandBuffer_ContextCommands].Clear();
        Counters[(int)Counter.SM4ProcessCommandBuffer_DrawQuadCommands].Clear();
        Counters[(int)Counter.SM4ProcessCommandBuffer_DrawQuadCommands_DataAccess].Clear();
        Counters[(int)Counter.SM4ProcessCommandBuffer_DrawQuadCommands_DrawCallSwitch].Clear();
        Counters[(int)Counter.SM4ProcessCommandBuffer_DrawQuadCommands_GPUQuadComputation].Clear();
        Counters[(int)Counter.SM4ProcessCommandBuffer_DrawQuadCommands_GPUQuadComputation_GCHandle].Clear();
        Counters[(int)Counter.SM4ProcessCommandBuffer_DrawQuadCommands_DrawCallQueue].Clear();
    }

    private static void OnEndFrame(AgeRenderManager renderManager)
    {

    }

    private static void AddHistogramWindow()
    {
        // Each Add*Window uses windowID as both id and dictionary key, then increments it, so ids
        // are not reused after a window closes. New windows open at the left edge, just below the
        // console.
        windows.Add(windowID, new HistogramWindow
        {
            Id = windowID,
            Counter = Counter.UpdateRenderData,
            DataType = DataType.Duration,
            Rect = new Rect(0, 0.5f * Screen.height, 1024, 256)
        });
        ++windowID;
    }

    private static void AddOptionWindow()
    {
        windows.Add(windowID, new PortingOptionWindow
        {
            Id = windowID,
            Rect = new Rect(0, 0.5f * Screen.height, 300, 300),
        });
        ++windowID;
    }

    private static void AddStatisticWindow()
    {
        windows.Add(windowID, new StatisticWindow
        {
            Id = windowID,
            Rect = new Rect(0, 0.5f * Screen.height, 300, 300),
        });
        ++windowID;
    }

    private static void AddTimelineWindow()
    {
        windows.Add(windowID, new TimelineWindow
        {
            Id = windowID,
            Rect = new Rect(0, 0.5f * Screen.height, 512, 512),
        });
        ++windowID;
    }

    #region RenderingGUI

    #region Rendering
    private static int windowID = 0;
    /// <summary>
    /// Windows are drawn in dictionary enumeration order; the console is kept apart in
    /// consoleWindow and drawn before them.
    /// </summary>
    private static Dictionary<int, Window> windows = new Dictionary<int, Window>();
    private static ConsoleWindow consoleWindow = new ConsoleWindow();

    private static GUIStyle consoleStyle = null;
    private static Texture2D consoleBackgroundTex = null;

    /// <summary>
    /// The histogram's counter menu, one entry per Counter in enum order.
    /// </summary>
    static string[] countersNameList;

    private static Material profilerMaterial = null;
    /// <summary>
    /// Created by CheckResources; it is released by UnloadResources and by OnClean, then recreated
    /// on the next GUI pass.
    /// </summary>
    private static ComputeBuffer counterComputeBuffer;
    private static float[] counterBuffer;
    public static void OnProfilerGUI()
    {
        // Swaps in the profiler skin for this pass and restores the caller's skin at the end.
        // Before drawing it makes sure resources exist and refreshes the real-time statistics from
        // the main command buffer. GUI.Window returns each window's possibly dragged rectangle,
        // which is stored back so the move persists.
        GUISkin currentSkin = GUI.skin;
        if (Skin != null)
        {
            GUI.skin = Skin;
        }

        // Might fail ! (init of rendering things before it happens ...)
        CheckResources();

        GatherRealTimeStatistics(AgeRenderManager.CommandBufferContainer.MainCommandBuffer);

        Rect consoleWindowRect = new Rect(0, 0, Screen.width, 0.5f * Screen.height);
        GUI.DrawTexture(consoleWindowRect, consoleBackgroundTex);
        GUILayout.BeginArea(consoleWindowRect);
        consoleWindow.RenderContents();
        GUILayout.EndArea();

        Rect rightRect = new Rect(0, 0.5f * Screen.height, 250, 0.5f * Screen.height);
        GUILayout.BeginArea(rightRect);
        GUILayout.EndArea();

        foreach (Window window in windows.Values)
        {
            window.Rect = GUI.Window(window.Id, window.Rect, DisplayWindow, window.Title);
        }

        GUI.skin = currentSkin;
    }

    private static void OnDestroy_Rendering()
    {
        UnloadResources(null, null);
    }

    private static void CloseWindow(Window window)
    {
        // Removes by id; the next pass no longer draws the window, and its id is not handed out
        // again.
        windows.Remove(window.Id);
    }
    #endregion // GUI Rendering

    #region Rendering Utils
    /// <summary>
    /// Called on every GUI pass, so each step can repeat without harm: the ProcessExit handler is
    /// removed before it is added, leaving a single subscription, and each resource is created only
    /// while its field is null. If the font asset is missing, the style's font is null and the
    /// skin's font is used.
    /// </summary>
    private static void CheckResources()
    {
        // Least worst way to unload stuff ...
        AppDomain.CurrentDomain.ProcessExit -= UnloadResources;
        AppDomain.CurrentDomain.ProcessExit += UnloadResources;

        if (consoleStyle == null)
        {
            consoleStyle = new GUIStyle(GUI.skin.label);
            Font unicodeFont = (Font)Resources.Load("Fonts/ubuntu", typeof(Font));
            consoleStyle.font = unicodeFont;
            consoleStyle.fontSize = 14;
        }

        if (consoleBackgroundTex == null)
        {
            consoleBackgroundTex = new Texture2D(1, 1);
            // A 1x1 texture that GUI.DrawTexture stretches into a translucent background of this
            // colour, alpha 0.8.
            consoleBackgroundTex.SetPixel(0, 0, new Color(0f, 0.168f, 0.211f, 0.80f));
            consoleBackgroundTex.Apply();
        }

        if (profilerMaterial == null)
        {
            Shader shader = Shader.Find("Cyrotor/AgeProfiler");
            Age.AssertNotNull(shader);
            profilerMaterial = new Material(shader);
        }

        if (counterBuffer == null)
        {
            counterBuffer = new float[FrameCount];
        }

        if (counterComputeBuffer == null)
        {
            // One float per frame slot, 4 bytes each, matching counterBuffer.
            int stride = Marshal.SizeOf(typeof(float));
            counterComputeBuffer = new ComputeBuffer(FrameCount, stride);
        }

        if (countersNameList == null)
        {
            int counterCount = (int)Counter.Count;

            countersNameList = new string[counterCount];
            for (int i = 0; i < counterCount; i++)
            {
                countersNameList[i] = ((Counter)i).ToString();
            }
        }
    }

    /// <summary>
    /// Matches the EventHandler signature so it can handle AppDomain.ProcessExit;
    /// OnDestroy_Rendering calls it with null arguments. Setting the field to null lets
    /// CheckResources create a new buffer later.
    /// </summary>
    private static void UnloadResources(object sender, EventArgs eventArgs)
    {
        if (counterComputeBuffer != null)
        {
            counterComputeBuffer.Release();
            counterComputeBuffer = null;
        }
    }

    /// <summary>
    /// Fills counterBuffer oldest-first with one value per recorded frame, then uploads it.
    /// maxValue starts at float.MinValue, so with no frames recorded it stays there and the label
    /// shows that value; slots whose counter array was never allocated contribute 0.
    /// </summary>
    private static void UpdateBuffer(Counter counter, DataType dataType, out float maxValue)
    {
        int counterIndex = (int)counter;
        maxValue = float.MinValue;
        for (int i = 0; i < recordedFrameCount; ++i)
        {
            float value = 0;
            // Walks the ring from the oldest recorded slot up to lastRecordedFrame and wraps modulo
            // FrameCount. For example, with lastRecordedFrame 5 and 1024 frames recorded, i = 0
            // reads slot 6 and i = 1023 reads slot 5.
            int frameIndex = (lastRecordedFrame - recordedFrameCount + 1 + i + FrameCount) % FrameCount;
            Cyrotor.Debug.HighPerformanceCounter[] frame = frames[frameIndex];
            if (frame != null)
            {
                value = GetCounterValue(dataType, ref frame[counterIndex]);
            }

            counterBuffer[i] = value;
            maxValue = Math.Max(maxValue, value);
        }

        counterComputeBuffer.SetData(counterBuffer);
    }

    /// <summary>
    /// Durations are scaled by 1000 to match the ms units from DataTypeUnitString; call counts are
    /// returned unchanged, and any other DataType gives 0.
    /// </summary>
    private static float GetCounterValue(DataType dataType, ref Cyrotor.Debug.HighPerformanceCounter counter)
    {
        switch (dataType)
        {
            case DataType.Duration:
                return (float)counter.DurationLastClear * 1000f;
            case DataType.Call:
                return counter.CountLastClear;
            case DataType.DurationPerCall:
                return (float)counter.DurationPerCallLastClear * 1000f;
        }
        return 0;
    }

    private static string DataTypeUnitString(DataType dataType)
    {
        switch (dataType)
        {
            case DataType.Duration:
                return "ms";
            case DataType.Call:
                return "call(s)";
            case DataType.DurationPerCall:
                return "ms/call";
        }

        return string.Empty;
    }

    /// <summary>
    /// Four values passed to the shader as _AgeProfilerBarsValue: the same fixed values for both
    /// duration types, zeros for call counts.
    /// </summary>
    private static Vector4 DataTypeBarsValue(DataType dataType)
    {
        switch (dataType)
        {
            case DataType.DurationPerCall:
            case DataType.Duration:
                return new Vector4(1.0f, 0.5f, 0.1f, 0.05f);
            case DataType.Call:
                return Vector4.zero;
        }

        return Vector4.zero;
    }

    #endregion // Rendering Utils

    /// <summary>
    /// Labels in DataType order for the histogram toolbar.
    /// </summary>
    private static readonly string[] DataToolbarStrings = new string[] { "Duration", "Call", "Duration Per Call" };
    #endregion // GUI Rendering
    #endregion

    #endregion // GUI Management

    #region Statistics

    private static void OnClean(AgeRenderManager renderManager, AgeCleanFlags cleanFlags)
    {
        // Handles the CacheData flag by releasing the compute buffer and clearing the field, so
        // CheckResources makes a new one on the next GUI pass.
        if(AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.CacheData))
        {
            counterComputeBuffer.Release();
            counterComputeBuffer = null;
        }
    }

    /// <summary>
    /// Gather stats that have to be computed, updated and read on request only
    /// </summary>
    public static void GatherFixedStatistics()
    {
        // All counts restart at zero, so each refresh is a fresh count over the AgeTransforms that
        // FindObjectsOfType returns.
        ResetAllFixedStatistics();
        SetStatisticValue(FixedStatistic.RegisteredQuadCount, AgeRenderManager.RenderData.QuadCount);

        AgeTransform[] ageTransforms = UnityEngine.Object.FindObjectsOfType<AgeTransform>();
        SetStatisticValue(FixedStatistic.TransformCount, ageTransforms.Length);
        for (int i = 0; i < ageTransforms.Length; ++i)
        {
            AgeTransform ageTransform = ageTransforms[i];
            bool isVisibleInHierarchy = ageTransform.IsVisibleInHierarchy();

            // Transform stats
            {
                IncreaseStatistic(FixedStatistic.VisibleTransformCount, isVisibleInHierarchy);
                // Counts objects visible in the hierarchy that still show nothing: alpha 0, or
                // zero width or height.
                bool isPositionNotVisible = isVisibleInHierarchy && (ageTransform.Alpha == 0.0f || ageTransform.Position.width == 0.0f || ageTransform.Position.height == 0.0f);
                IncreaseStatistic(FixedStatistic.VisibleAlphaOrSizeZeroTransformCount, isPositionNotVisible);
            }

            // AgePrimitive stats
            if (ageTransform.AgePrimitive != null)
            {
                AgePrimitive primitive = ageTransform.AgePrimitive;

                // Images include textures and sectors include arcs; a primitive of any other type
                // adds only to the primitive totals.
                bool isImage = primitive is AgePrimitiveImage || primitive is AgePrimitiveTexture;
                bool isLabel = primitive is AgePrimitiveLabel;
                bool isSector = primitive is AgePrimitiveSector || primitive is AgePrimitiveArc;
                bool isLine = primitive is AgePrimitiveLine;

                IncreaseStatistic(FixedStatistic.PrimitiveCount);
                IncreaseStatistic(FixedStatistic.VisiblePrimitiveCount, isVisibleInHierarchy);

                IncreaseStatistic(FixedStatistic.LabelCount, isLabel);
                IncreaseStatistic(FixedStatistic.VisibleLabelCount, isLabel && isVisibleInHierarchy);

                IncreaseStatistic(FixedStatistic.ImageCount, isImage);
                IncreaseStatistic(FixedStatistic.VisibleImageCount, isImage && isVisibleInHierarchy);

                IncreaseStatistic(FixedStatistic.SectorCount, isSector);
                IncreaseStatistic(FixedStatistic.VisibleSectorCount, isSector && isVisibleInHierarchy);

                IncreaseStatistic(FixedStatistic.LineCount, isLine);
                IncreaseStatistic(FixedStatistic.VisibleLineCount, isLine && isVisibleInHierarchy);
            }
        }
    }

    /// <summary>
    /// Gather stats updated every frame
    /// </summary>
    public static void GatherRealTimeStatistics(AgeCommandBuffer commandBuffer)
    {
        // Rebuilt from scratch on each call; each command adds to at most one of the type counts,
        // chosen by its render data type.
        ResetAllRealTimeStatistics();
        SetStatisticValue(RealTimeStatistic.CommandCount, commandBuffer.CommandCount);

        for (int i = 0; i < commandBuffer.CommandCount; ++i)
        {
            AgeCommand command = commandBuffer.GetCommandAt(i);
            AgeRenderData.RenderDataType commandDataType = command.RenderDataId.RenderDataType;

            IncreaseStatistic(RealTimeStatistic.DrawQuadCount, commandDataType == AgeRenderData.RenderDataType.Quad);
            IncreaseStatistic(RealTimeStatistic.MatrixContextCount, commandDataType == AgeRenderData.RenderDataType.MatrixContext);
            IncreaseStatistic(RealTimeStatistic.ColorContextCount, commandDataType == AgeRenderData.RenderDataType.ColorContext);
        }
    }

    #region Statistic Helpers
    private static void IncreaseStatistic(FixedStatistic stat)
    {
        ++FixedStatistics[(int)stat];
    }

    private static void IncreaseStatistic(RealTimeStatistic stat)
    {
        ++RealTimeStatistics[(int)stat];
    }

    /// <summary>
    /// Conditional overloads let callers pass a predicate instead of branching; each statistic
    /// indexes its array by enum value.
    /// </summary>
    private static void IncreaseStatistic(FixedStatistic stat, bool condition)
    {
        if (condition)
        {
            ++FixedStatistics[(int)stat];
        }
    }

    private static void IncreaseStatistic(RealTimeStatistic stat, bool condition)
    {
        if (condition)
        {
            ++RealTimeStatistics[(int)stat];
        }
    }

    private static void SetStatisticValue(FixedStatistic stat, int value)
    {
        FixedStatistics[(int)stat] = value;
    }

    private static void SetStatisticValue(RealTimeStatistic stat, int value)
    {
        RealTimeStatistics[(int)stat] = value;
    }

    private static void ResetStatistic(FixedStatistic stat)
    {
        FixedStatistics[(int)stat] = 0;
    }

    private static void ResetStatistic(RealTimeStatistic stat)
    {
        RealTimeStatistics[(int)stat] = 0;
    }

    private static void ResetAllFixedStatistics()
    {
        for (int i = 0; i < FixedStatistics.Length; ++i)
        {
            FixedStatistics[i] = 0;
        }
    }

    private static void ResetAllRealTimeStatistics()
    {
        for (int i = 0; i < RealTimeStatistics.Length; ++i)
        {
            RealTimeStatistics[i] = 0;
        }
    }
    #endregion // Statistic Helpers

    #endregion // Statistics
}
