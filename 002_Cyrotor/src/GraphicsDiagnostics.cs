/*
 * Gathers a description of the machine by running the Windows dxdiag tool in the background and
 * parsing its XML report, then turns what it finds into two lists of user-facing messages: one for
 * problems and one for passed checks. The constructor runs the first step of a small state
 * machine. That step reads any report already on disk and may then start dxdiag, depending on the
 * refresh policy. The caller then calls Update repeatedly until Finished is true, which polls the
 * process, enforces the timeout and parses the new report. Each successful parse reruns
 * DetectCompatibilityIssue, which clears both lists and refills them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Timers;
using System.Xml;

/// <summary>
/// Per-instance state is the diagnostic state, the dxdiag process and the parsed report. The
/// message texts, thresholds and device-id tables are static, so every instance shares them and any
/// change to them affects all instances.
/// </summary>
public class GraphicsDiagnostics
{
    #region Member functions
    /// <summary>
    /// Stores the settings and immediately runs one state-machine step. By the time it returns, a
    /// report already on disk has been parsed and checked, and dxdiag may be running.
    /// timeOutDuration is in seconds of UnityEngine.Time.time, so the object has to be built where
    /// Unity's clock is available. An empty directory string makes the object fail at once with
    /// FailedBecauseCannotCreateOrRetrieveOutputDirectory.
    /// </summary>
    public GraphicsDiagnostics(float timeOutDuration, string dxDiagTempFileDirectory, RefreshPolicy refreshPolicy, bool verbose)
    {
        this.verbose = verbose;
        this.refreshPolicy = refreshPolicy;
        this.dxDiagOutputFileDirectory = dxDiagTempFileDirectory;
        this.dxDiagTimeOutDuration = timeOutDuration;
        // Must come after the four assignments above, because the NotStarted step reads the
        // directory, the policy, the timeout and the verbose flag.
        UpdateStateMachine();
    }

    /// <summary>
    /// Rebuilds both message lists from GraphicDevices and systemInformation, so it must only run
    /// after ProcessDxDiag has succeeded. The order is: clear the lists, guard against absent
    /// devices, run the system checks, check the rendering vendor, check the integrated-plus-other
    /// GPU case, then run the checks on the device Unity renders with. fatalErrorCount is only ever
    /// raised by the shader-model check, and both callers set it to zero before calling.
    /// </summary>
    protected void DetectCompatibilityIssue(ref int fatalErrorCount)
    {
        // Remove all lists
        if (compatibilityIssueList == null)
        {
            // The list is cleared rather than replaced when it exists, so a reference previously
            // obtained from the CompatibilityIssueList property keeps seeing the current results.
            compatibilityIssueList = new List<ReportingElement>();
        }
        else
        {
            compatibilityIssueList.Clear();
        }

        if (compatibilityTestOkList == null)
        {
            // Same reuse rule as the issue list: holders of the CompatibilityTestOkList reference
            // see the refilled content.
            compatibilityTestOkList = new List<ReportingElement>();
        }
        else
        {
            compatibilityTestOkList.Clear();
        }

        // With no parsed devices and a failed state there is nothing to analyse, so a single entry
        // carrying the tech-support forum link and label becomes the whole result.
        if (Failed && GraphicDevices == null)
        {
            compatibilityIssueList.Add(new ReportingElement(FailedToRetrieveSystemInformation, EndlessSpace2TechSupportForumUrl, EndlessSpace2TechSupportForumLabel));
            return;
        }

        // Not supposed to happen
        if (GraphicDevices == null || GraphicDevices.Length == 0)
        {
            // An empty array comes from a report that has no DisplayDevice nodes, because
            // ProcessDxDiag assigns GraphicDevices even when its node list is empty.
            compatibilityIssueList.Add(new ReportingElement(NoVideoCardDetected, EndlessSpace2TechSupportForumUrl, EndlessSpace2TechSupportForumLabel));
            return;
        }
        // System checks run first, so their entries come before any GPU entries in both lists.
        DetectCompatibilityIssueSystem(systemInformation, ref fatalErrorCount, compatibilityIssueList, compatibilityTestOkList);
        // Company places

        UInt32 intelId = IntelId0;
        UInt32 nVidiaId = NVidiaVendorId0;
        UInt32 atiId = ATIId0;
        UInt32 amdId = AMDId0;

        // Unity reports the vendor and device id of the GPU it actually renders with. These values
        // are matched against the report's devices below, cast to UInt32 to match the
        // AnalysedGraphicDevice fields.
        UInt32 unityVendorId = (UInt32)UnityEngine.SystemInfo.graphicsDeviceVendorID;
        UInt32 unityDeviceId = (UInt32)UnityEngine.SystemInfo.graphicsDeviceID;

        // Stays true only if Unity's vendor id matches none of the four vendor constants.
        bool unknownVendor = true;

        if (unityVendorId == intelId)
        {
            unknownVendor = false;
        }

        if (unityVendorId == nVidiaId)
        {
            unknownVendor = false;
        }

        if (unityVendorId == atiId || unityVendorId == amdId)
        {
            unknownVendor = false;
        }

        // An unrecognised vendor only adds an issue; the remaining checks still run, and the
        // vendor-specific block further down then matches nothing.
        if (unknownVendor)
        {
            // Vendor not expected
            compatibilityIssueList.Add(new ReportingElement(String.Format(UnknownHardwareVendorIdFormat, UnityEngine.SystemInfo.graphicsDeviceVendor, UnityEngine.SystemInfo.graphicsDeviceVendorID.ToString("X4")), EndlessSpace2TechSupportForumUrl, EndlessSpace2TechSupportForumLabel));
        }

        // Every report device is parsed once into numeric form. The parsed array lines up index
        // for index with GraphicDevices, so either can be read with the same index.
        int count = GraphicDevices.Length;
        AnalysedGraphicDevice[] devices = new AnalysedGraphicDevice[count];
        int gameDeviceIndex = -1;
        for (int i = 0; i < count; i++)
        {
            devices[i] = new AnalysedGraphicDevice(GraphicDevices[i]);
            // Both ids must match. If several devices match, for example two identical cards,
            // gameDeviceIndex ends on the last one, and it stays -1 when none match.
            if (devices[i].VendorId == unityVendorId && devices[i].DeviceID == unityDeviceId)
            {
                gameDeviceIndex = i;
            }
        }

        // After the loop, intelCardName holds the name of the last device with the Intel vendor
        // id, and onboardCardName holds the name of the last device with any other id. A device
        // whose vendor id failed to parse (UInt32.MaxValue) counts as "other".
        string intelCardName = string.Empty;
        string onboardCardName = string.Empty;
        for (int i = 0; i < count; i++)
        {
            if (devices[i].VendorId == intelId)
            {
                intelCardName = GraphicDevices[i].CardName;
            }
            else
            {
                onboardCardName = GraphicDevices[i].CardName;
            }
        }

        // Example: devices [Intel X, Y] give intelCardName X and onboardCardName Y, so this is
        // true. A lone Intel device, or two non-Intel devices, leave one name empty and make it
        // false.
        bool hasIntelAndOtherGpu = intelCardName != string.Empty && onboardCardName != string.Empty;

        if (hasIntelAndOtherGpu)
        {
            // Rendering on the Intel device while another GPU exists is reported as an issue. Any
            // other rendering vendor, including an unrecognised one, gives the OK entry.
            if (unityVendorId == intelId)
            {
                // Intel is used instead of Nvidia or AMD
                compatibilityIssueList.Add(new ReportingElement(String.Format(UsingIntegratedCardInsteadOfDedicatedCard, intelCardName, onboardCardName), EndlessSpace2TechSupportForumUrl, EndlessSpace2TechSupportForumLabel));
            }
            else
            {
                // OK Nvidia is used instead of Intel
                compatibilityTestOkList.Add(new ReportingElement(String.Format(HardwareUseDedicatedVideoCard, intelCardName, onboardCardName)));
            }
        }


        if (gameDeviceIndex == -1)
        {
            // Without a matching device, the memory, blacklist and driver checks are all skipped.
            // The ids are shown as at least four uppercase hex digits, so 255 prints as "00FF".
            compatibilityIssueList.Add(new ReportingElement(String.Format(UnableToRetrieveUnityVideoCard, unityVendorId.ToString("X4"), unityDeviceId.ToString("X4"))));
        }
        else
        {
            AnalysedGraphicDevice device = devices[gameDeviceIndex];
            GraphicDevice graphicDevice = GraphicDevices[gameDeviceIndex];
            // The memory check applies to every vendor. At most one of the vendor blocks below
            // runs, since the vendor constants differ and ATI and AMD share one branch.
            DetectCompatibilityIssueAllGraphicVendor(graphicDevice, device, compatibilityIssueList, compatibilityTestOkList);
            if (device.VendorId == intelId)
            {
                DetectCompatibilityIssueIntel(graphicDevice, device, compatibilityIssueList, compatibilityTestOkList);
            }
            if (device.VendorId == nVidiaId)
            {
                DetectCompatibilityIssueNVidia(graphicDevice, device, compatibilityIssueList, compatibilityTestOkList);
            }
            if (device.VendorId == atiId || device.VendorId == amdId)
            {
                DetectCompatibilityIssueAMD(graphicDevice, device, compatibilityIssueList, compatibilityTestOkList);
            }
        }
    }

    /// <summary>
    /// Works only from its arguments and UnityEngine.SystemInfo. It runs four checks in turn:
    /// compute-shader support, shader level, CPU frequency taken from the processor name, and OS
    /// memory. Each check adds exactly one entry to one of the two lists. Only a shader level below
    /// the partial minimum increments fatalErrorCount.
    /// </summary>
    private static void DetectCompatibilityIssueSystem(SystemInformation systemInformation, ref int fatalErrorCount, List<ReportingElement> compatibilityIssue, List<ReportingElement> compatibilityTestOkList)
    {
        if (!UnityEngine.SystemInfo.supportsComputeShaders)
        {
            compatibilityIssue.Add(new ReportingElement(HardwareDontSupportComputeShader));
        }
        else
        {
            compatibilityTestOkList.Add(new ReportingElement(HardwareSupportComputeShader));
        }

        // Example: a graphicsShaderLevel of 30 is below 40, so it is an issue and counts as fatal.
        // A level of 45 passes the first test but is below 50, so it is an issue that is not
        // fatal. A level of 50 or more goes to the OK list.
        if (UnityEngine.SystemInfo.graphicsShaderLevel < MinShaderModelToBePartiallyCompatible)
        {
            compatibilityIssue.Add(new ReportingElement(String.Format(HardwareShaderModelBelow4, UnityEngine.SystemInfo.graphicsShaderLevel, MinShaderModelToBePartiallyCompatible)));
            fatalErrorCount++;
        }
        else if (UnityEngine.SystemInfo.graphicsShaderLevel < MinShaderModelToBeFullyCompatible)
        {
            compatibilityIssue.Add(new ReportingElement(String.Format(HardwareShaderModelBelow5, UnityEngine.SystemInfo.graphicsShaderLevel, MinShaderModelToBeFullyCompatible)));
        }
        else
        {
            compatibilityTestOkList.Add(new ReportingElement(String.Format(HardwareShaderModelOK, UnityEngine.SystemInfo.graphicsShaderLevel, MinShaderModelToBeFullyCompatible)));
        }

        // The first pattern needs an "@" before the frequency and the second needs a "~". Both
        // require a decimal point, so "~3GHz" matches neither and ends in
        // UnableToUnderstandProcessor. Example: "Intel(R) Core(TM) i5-6600K CPU @ 3.50GHz" matches
        // the first pattern with frequency "3.50".
        string parsingCpuNameWith2Gh = @"[^\@]+\@\s*(?<frequency>\d+\.\d+)\s*[Gg][Hh][Zz].*";
        string parsingCpuNameWith3Gh = @"[^~]+~(?<frequency>\d+\.\d+)\s*[Gg][Hh][Zz].*";

        // Line name is like
        // AMD Ryzen 5 1600 Six-Core Processor             ~3.2 GHz
        // Intel(R) Core(TM) i5-6600K CPU @ 3.50GHz
        var regex = new Regex(parsingCpuNameWith2Gh);
        // Regex.Match searches the whole string, so text after "GHz" is absorbed by the trailing
        // ".*" and does not matter.
        var myMatch = regex.Match(systemInformation.Processor);
        bool hasSucceeded = myMatch.Success;
        float cpuFrequency = 0.0f;
        if (!hasSucceeded)
        {
            {
                // The fallback runs only when the "@" form failed. Example: "AMD Ryzen 5 1600
                // Six-Core Processor (12 CPUs), ~3.2GHz" has no "@" but matches here with
                // frequency "3.2".
                var regexWith3Gh = new Regex(parsingCpuNameWith3Gh);
                myMatch = regexWith3Gh.Match(systemInformation.Processor);
                hasSucceeded = myMatch.Success;
            }
        }
        if (hasSucceeded)
        {
            // InvariantCulture makes "3.50" parse as 3.5 even when the current locale uses a comma
            // as its decimal separator.
            hasSucceeded = hasSucceeded && float.TryParse(myMatch.Groups["frequency"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out cpuFrequency);
        }

        if (hasSucceeded)
        {
            UnityEngine.Debug.LogFormat("CPU Frequency = {0}", cpuFrequency);
            // Compared in GHz against MinCPUGhzFrequency: 3.5 goes to the OK list and 1.8 becomes
            // an issue. Exactly 2.0 counts as OK because the test is strictly less than.
            if (cpuFrequency < MinCPUGhzFrequency)
            {
                compatibilityIssue.Add(new ReportingElement(String.Format(ProcessorFrequencyTooLow, systemInformation.Processor, cpuFrequency, MinCPUGhzFrequency)));
            }
            else
            {
                compatibilityTestOkList.Add(new ReportingElement(String.Format(ProcessorFrequencyOk, systemInformation.Processor, cpuFrequency, MinCPUGhzFrequency)));
            }
        }
        else
        {
            compatibilityIssue.Add(new ReportingElement(String.Format(UnableToUnderstandProcessor, systemInformation.Processor), EndlessSpace2TechSupportForumUrl, EndlessSpace2TechSupportForumLabel));
        }

        // MemoryMb is 0 only when ReadMemory could not read the text, including the literal "null"
        // returned for an absent node. Example: "8192MB RAM" gives 8192, which is OK; "3.5 GB"
        // gives 3584, which is below 4096 and so is an issue.
        if (systemInformation.MemoryMb == 0)
        {
            compatibilityIssue.Add(new ReportingElement(String.Format(UnableToUnderstandOSMemory, systemInformation.Memory)));
        }
        else if (systemInformation.MemoryMb < MinOSMemory)
        {
            compatibilityIssue.Add(new ReportingElement(String.Format(OSMemoryTooLow, systemInformation.Memory, MinOSMemory)));
        }
        else
        {
            compatibilityTestOkList.Add(new ReportingElement(String.Format(OSMemoryOk, systemInformation.Memory, MinOSMemory)));
        }
    }

    /// <summary>
    /// DeviceMemory of 0 means the DisplayMemory text could not be parsed. Example: "4095 MB" gives
    /// 4095, which is at least 1024 and so is OK. Every message shows the raw text, not the parsed
    /// number.
    /// </summary>
    private static void DetectCompatibilityIssueAllGraphicVendor(GraphicDevice graphicDevice, AnalysedGraphicDevice device, List<ReportingElement> compatibilityIssue, List<ReportingElement> compatibilityTestOkList)
    {
        if (device.DeviceMemory == 0)
        {
            compatibilityIssue.Add(new ReportingElement(String.Format(UnableToUnderstandDisplayMemory, graphicDevice.CardName, graphicDevice.DisplayMemory), EndlessSpace2TechSupportForumUrl, EndlessSpace2TechSupportForumLabel));
        }
        else if (device.DeviceMemory < MinDisplayMemory)
        {
            compatibilityIssue.Add(new ReportingElement(String.Format(DisplayMemoryTooLow, graphicDevice.CardName, graphicDevice.DisplayMemory, MinDisplayMemory)));
        }
        else
        {
            compatibilityTestOkList.Add(new ReportingElement(String.Format(DisplayMemoryOK, graphicDevice.CardName, graphicDevice.DisplayMemory, MinDisplayMemory)));
        }
    }

    /// <summary>
    /// Has two independent parts: a lookup of the device id in IntelObsoleteCardDeviceId, then a
    /// parse of the driver version. The driver part can only add issues; a passing driver adds
    /// nothing to either list.
    /// </summary>
    private static void DetectCompatibilityIssueIntel(GraphicDevice graphicDevice, AnalysedGraphicDevice device, List<ReportingElement> compatibilityIssue, List<ReportingElement> compatibilityTestOkList)
    {

        // Verify if it's a known chip
        bool unKnownChip = false;
        // Retreive from NOT supported list
        for (int i = 0; i < IntelObsoleteCardDeviceId.Length; ++i)
        {
            // The int table values are compared with the parsed UInt32 id by value. The scan stops
            // at the first hit, so the order and any repeats in the table do not change the
            // result.
            if (device.DeviceID == IntelObsoleteCardDeviceId[i])
            {
                compatibilityIssue.Add(new ReportingElement(String.Format(IntelVideoCardKnownToBeUnderMinSpec, graphicDevice.CardName)));
                unKnownChip = true;

                break;
            }
        }
        if (!unKnownChip)
        {
            // unKnownChip became true on a table hit, so the OK entry is added only for devices
            // not in the table.
            compatibilityTestOkList.Add(new ReportingElement(String.Format(IntelCardIsSupported, graphicDevice.CardName)));
        }

        // Versions
        { 
            // Get driver information
            string versionAsString = graphicDevice.DriverVersion;
            // Example: "20.19.15.4531" gives osblock 20, directxblock 19 and buildblock 4531. Only
            // the first and last captured blocks feed the checks below; directXBlockVersion is
            // parsed but not compared.
            string matchingRule = @"(?<osblock>\d+)\.(?<directxblock>\d+)\.\d+.(?<buildblock>\d+)";
            var regex = new Regex(matchingRule);
            var myMatch = regex.Match(versionAsString);
            bool success = myMatch.Success;
            int osBlockVersion = 0;
            int directXBlockVersion = 0;
            int buildBlockVersion = 0;
            if (success)
            {
                try
                {
                    // The groups contain only digits, so TryParse fails only on a value too large
                    // for int. Each && skips the later parses once one has failed.
                    success = success && int.TryParse(myMatch.Groups["osblock"].Value, out osBlockVersion);
                    success = success && int.TryParse(myMatch.Groups["directxblock"].Value, out directXBlockVersion);
                    success = success && int.TryParse(myMatch.Groups["buildblock"].Value, out buildBlockVersion);
                }
                catch
                {
                    success = false;
                }
            }

            if (!success)
            {
                compatibilityIssue.Add(new ReportingElement(String.Format(IntelUnableToUnderstandDriverVersion, versionAsString), EndlessSpace2TechSupportForumUrl, EndlessSpace2TechSupportForumLabel));
            }
            else
            {
                // Xp and older version so probably xp or older
                if (osBlockVersion <= 6)
                {
                    compatibilityIssue.Add(new ReportingElement(String.Format(IntelXpIsNotSupported, versionAsString)));
                }
                if (osBlockVersion == 7)
                {
                    compatibilityIssue.Add(new ReportingElement(String.Format(IntelVistaIsNotSupported, versionAsString)));
                }

                // Example: build 4300 is below 4358, so the entry carries the driver site link and
                // label. Build 4358 or more adds nothing.
                if (buildBlockVersion < IntelFirstValidDriverVersion)
                {
                    compatibilityIssue.Add(new ReportingElement(String.Format(IntelObsoleteDriver, graphicDevice.CardName, versionAsString, IntelMostRecentDriver), IntelSiteUrl, IntelSiteLabel));
                }
            }
        }
    }



    /// <summary>
    /// Same two-part structure as the Intel check. Here the driver part adds an OK entry when the
    /// version is recent enough.
    /// </summary>
    private static void DetectCompatibilityIssueNVidia(GraphicDevice graphicDevice, AnalysedGraphicDevice device, List<ReportingElement> compatibilityIssue, List<ReportingElement> compatibilityTestOkList)
    {

        // Verify if it's a known chip
        bool unKnownChip = false;
        // Retrieve from NOT supported list
        for (int i = 0; i < NVidiaObsoleteCardDeviceId.Length; ++i)
        {
            if (device.DeviceID == NVidiaObsoleteCardDeviceId[i])
            {
                compatibilityIssue.Add(new ReportingElement(String.Format(NVidiaVideoCardKnownToBeUnderMinSpec, graphicDevice.CardName)));
                unKnownChip = true;
                break;
            }
        }
        if (!unKnownChip)
        {
            compatibilityTestOkList.Add(new ReportingElement(String.Format(NVidiaCardIsSupported, graphicDevice.CardName)));
        }

        // Versions 
        { 
            // Get driver information
            string versionAsString = graphicDevice.DriverVersion;
            // Example: "23.21.13.8653". Backtracking leaves "1" to the third \d+, startblock takes
            // "3", midblock "86" and endsubblock "53". So the major version is 386 and the minor
            // version is 53.
            string matchingRule = @"\d+\.\d+\.\d+(?<startblock>\d)\.(?<midblock>\d{2})(?<endsubblock>\d{2})";
            var regex = new Regex(matchingRule);
            var myMatch = regex.Match(versionAsString);
            bool success = myMatch.Success;
            int majorVersion = 0;
            int minorVersion = 0;
            if (success)
            {
                // The major version is built by joining the text of the last digit of the third
                // block with the first two digits of the fourth block, so "3" + "86" becomes 386
                // before any numeric parse.
                string majorVersionAsString = myMatch.Groups["startblock"].Value + myMatch.Groups["midblock"].Value;
                string minorVersionAsString = myMatch.Groups["endsubblock"].Value;

                try
                {
                    success = success && int.TryParse(majorVersionAsString, out majorVersion);
                    success = success && int.TryParse(minorVersionAsString, out minorVersion);
                }
                catch
                {
                    success = false;
                }
            }

            if (!success)
            {
                compatibilityIssue.Add(new ReportingElement(String.Format(NVidiaUnableToUnderstandDriverVersion, versionAsString), EndlessSpace2TechSupportForumUrl, EndlessSpace2TechSupportForumLabel));
            }
            else
            {
                // Compared as a pair: the major version first, and the minor version only on a
                // tie. 386.53 is above 358.91 and so is up to date; 358.91 itself passes; 358.90
                // and 357.99 are obsolete.
                if (majorVersion < NVidiaFirstValidDriverMajorVersion || (majorVersion == NVidiaFirstValidDriverMajorVersion && minorVersion < NVidiaFirstValidDriverMinorVersion))
                {
                    compatibilityIssue.Add(new ReportingElement(String.Format(NVidiaObsoleteDriver, graphicDevice.CardName, versionAsString, NVidiaMostRecentDriver), NVidiaSiteUrl, NVidiaSiteLabel));
                }
                else
                {
                    compatibilityTestOkList.Add(new ReportingElement(String.Format(NVidiaDriverAreUptodate, graphicDevice.CardName, versionAsString)));
                }
            }
        }
    }

    /// <summary>
    /// Same two-part structure as the NVidia check, using the private amdObsoleteCardDeviceId table
    /// and a simpler version pattern.
    /// </summary>
    private static void DetectCompatibilityIssueAMD(GraphicDevice graphicDevice, AnalysedGraphicDevice device, List<ReportingElement> compatibilityIssue, List<ReportingElement> compatibilityTestOkList)
    {

        // Verify if it's a known chip
        bool unKnownChip = false;
        // Retrieve from NOT supported list
        for (int i = 0; i < amdObsoleteCardDeviceId.Length; ++i)
        {
            if (device.DeviceID == amdObsoleteCardDeviceId[i])
            {
                compatibilityIssue.Add(new ReportingElement(String.Format(AMDVideoCardKnownToBeUnderMinSpec, graphicDevice.CardName)));
                unKnownChip = true;
                break;
            }
        }
        if (!unKnownChip)
        {
            compatibilityTestOkList.Add(new ReportingElement(String.Format(AMDCardIsSupported, graphicDevice.CardName)));
        }

        {

            // Get driver information
            string versionAsString = graphicDevice.DriverVersion;
            string matchingRule = @"(?<major>\d+)\.(?<minor>\d+)(\.\d+)*";
            var regex = new Regex(matchingRule);
            var myMatch = regex.Match(versionAsString);
            bool success = myMatch.Success;
            int majorVersion = 0;
            int minorVersion = 0;
            if (success)
            {
                try
                {
                    success = success && int.TryParse(myMatch.Groups["major"].Value, out majorVersion);
                    success = success && int.TryParse(myMatch.Groups["minor"].Value, out minorVersion);
                }
                catch
                {
                    success = false;
                }
            }

            if (success)
            {
                if (majorVersion < AMDFirstValidDriverMajorVersion || (majorVersion == AMDFirstValidDriverMajorVersion && minorVersion < AMDFirstValidDriverMinorVersion))
                {
                    compatibilityIssue.Add(new ReportingElement(String.Format(AMDObsoleteDriver, graphicDevice.CardName, versionAsString, AMDMostRecentDriver), AMDSiteUrl, AMDSiteLabel));
                }
                else
                {
                    compatibilityTestOkList.Add(new ReportingElement(String.Format(AMDDriverAreUptodate, graphicDevice.CardName, versionAsString)));
                }
            }
            else
            {
                compatibilityIssue.Add(new ReportingElement(String.Format(AMDUnableToUnderstandDriverVersion, versionAsString), EndlessSpace2TechSupportForumUrl, EndlessSpace2TechSupportForumLabel));
                // Unlike the Intel and NVidia paths, this failure is also written to the Unity
                // log, using the same format string as the list entry.
                UnityEngine.Debug.LogWarningFormat(AMDUnableToUnderstandDriverVersion, versionAsString);
            }
        }
    }

    #endregion

    #region Member variables

    /// <summary>
    /// These message texts are public static and writable, so other code can replace them before a
    /// run. A replacement must keep the placeholder indices that the String.Format calls supply, or
    /// formatting throws FormatException.
    /// </summary>
    public static string RetrievingSystemDataFailedBecauseOutputDirectoryIsEmpty = "Retrieving system data failed because it cannot create the ouput directory. [ES2R02]";
    public static string RetrievingSystemDataFailedBecauseCannotStartDxDiag = "Retrieving system data failed because it cannot start DxDiag process. [ES2R03]";
    public static string RetrievingSystemDataFailedBecauseCannotCreateBatFile = "Retrieving system data failed because it cannot create Bat file. [ES2R09]";
    public static string RetrievingSystemDataFailedBecauseDxDiagStartRaiseException = "Retrieving system data failed because start DxDiag process raised an exception. [ES2R04]";
    public static string RetrievingSystemInformation = "Retrieving system information";
    public static string UpdatingSystemInformation = "Updating system information";
    public static string ThisMessageWillDisappearIn = "This message will disappear in {0} s";
    public static string FailedToRetrieveGameDirectory = "Failed To Retrieve Game Directory. [ES2R00]";
    public static string FailedToRetrieveSystemInformation = "Failed to retrieve system information. [ES2R01]";
    public static string NoVideoCardDetected = "No graphics card detected! [ES2R02]";
    public static string UnableToUnderstandDriverDate = "Unable to understand driver date [{0}] [ES2R05]";
    public static string UnableToRetrieveBecauseDxDiagOutputIsMissing = "[DxDiag] Retrieving system data failed because Dx Diag output was not generated. [ES2R08]";
    public static string UnableToRetrieveBecauseDxDiagOutputIsInvalid = "[DxDiag] Retrieving system data failed because Dx Diag output is invalid. [ES2R06]";
    public static string UnableToRetrieveBecauseDxDiagTimeOut = "[DxDiag] Retrieving system data failed because DxDiag time out.  [ES2R07]";
    public static string HardwareDontSupportComputeShader = "Your hardware is too old to be fully compatible with the game (compute shader not supported). Please visit the store page to check minimum requirements. [ES2R10]";

    /// <summary>
    /// Compared with UnityEngine.SystemInfo.graphicsShaderLevel. Below this value the hardware
    /// counts as a fatal error; between this value and the full minimum it is a non-fatal issue.
    /// </summary>
    public static int MinShaderModelToBePartiallyCompatible = 40; // You must have at leat directx 10
    public static string HardwareShaderModelBelow4 = "Your hardware is too old to be compatible  with the game (shader model {0} < {1}). Please visit the store page to check minimum requirements. [ES2R11]";
    public static int MinShaderModelToBeFullyCompatible = 50; // You must have at leat directx 11
    public static string HardwareShaderModelBelow5 = "Your hardware is too old to be fully compatible with the game (shader model {0} < {1}). Please visit the store page to check minimum requirements. [ES2R12]";
    public static string UnknownHardwareVendorIdFormat = "You are using an unknown video card vendor ({0})/({1}). Please visit the game forum. [ES2R13]";
    public static string UnableToRetrieveUnityVideoCard = "Unable to retrieve the video card chosen by Unity ({0})/({1}). May happen once if you have changed your video card. [ES2R14]";
    public static string UsingIntegratedCardInsteadOfDedicatedCard = "Your driver has selected to run on your Intel integrated card ({0}) but you have a dedicated card ({1}). Please visit the game forum [ES2R15]";

    public static string EndlessSpace2ForumLabel = "Visit Endless Space 2 forum";
    public static string EndlessSpace2ForumUrl = "https://www.community.example/endless-space-2/forum";
    public static string EndlessSpace2TechSupportForumLabel = "Visit Endless Space 2 tech support forum";
    public static string EndlessSpace2TechSupportForumUrl = "https://www.community.example/endless-space-2/forum/73-tech-support";

    public static string CloseDiagnostics = "Close";
    public static string HardwareSupportComputeShader = "Your hardware supports compute shader.";
    public static string HardwareShaderModelOK = "Your hardware shader model ({0}) is above or equal the requirement ({1}).";
    public static string HardwareUseDedicatedVideoCard = "Your driver has correctly selected to run on your dedicated card ({1}), not your Intel integrated card ({0}).";

    public static string ToolHeader = "Endless space 2 diagnostic";
    public static string NoCompatibilityIssueDetected = "No known compatibility issue detected.";
    public static string ProcessorFrequencyTooLow = "Your CPU ({0}) has a low frequency ({1} Ghz). It is recommended to be above ({2} Ghz). You may encounter severe slowdown. Please visit the store page to check minimum requirements. [ES2R50]";
    public static string UnableToUnderstandProcessor = "Unable to understand the CPU description [{0}]. [ES2R51]";
    /// <summary>
    /// In GHz, compared with the frequency parsed from the processor name.
    /// </summary>
    public static float MinCPUGhzFrequency = 2f;
    public static string ProcessorFrequencyOk = "Your CPU ({0}) has frequency ({1} Ghz) above the recommended ({2} Ghz).";
    public static string UnableToUnderstandOSMemory = "Unable to understand the CPU memory description [{0}]. [ES2R52]";
    public static string OSMemoryTooLow = "Your CPU memory is too low ({0}) . It is recommended to be above ({1} MB). You may encounter severe slowdown. Please visit the store page to check minimum requirements. [ES2R53]";
    /// <summary>
    /// In MB, compared with SystemInformation.MemoryMb.
    /// </summary>
    public static int MinOSMemory = 4096;
    public static string OSMemoryOk = "Your CPU memory ({0}) is above the recommended ({1} MB).";
    public static string UnableToUnderstandDisplayMemory = "Unable to understand your video card ({0}) display memory description [{1}]. [ES2R54]";
    public static string DisplayMemoryTooLow = "Your Video card ({0}) DisplayMemory is too low ({1}) . It is recommended to be above ({2} MB). You may encounter severe slowdown. Please visit the store page to check minimum requirements. [ES2R55]";
    public static string DisplayMemoryOK = "Your Video card ({0}) DisplayMemory ({1}) is above recommended memory specs ({2} MB)";
    /// <summary>
    /// In MB, compared with AnalysedGraphicDevice.DeviceMemory of the device Unity renders with.
    /// </summary>
    public static int MinDisplayMemory = 1024;
    /// <summary>
    /// Computed once when the type is initialised. If ConvertHexToU32 could not parse the text, the
    /// constant would become UInt32.MaxValue.
    /// </summary>
    public static UInt32 IntelId0 = GraphicsDiagnostics.AnalysedGraphicDevice.ConvertHexToU32("0x8086");
    /// <summary>
    /// Compared only with the last block of the Intel driver version; the other blocks feed the Xp
    /// and Vista checks.
    /// </summary>
    public static int IntelFirstValidDriverVersion = 4358;
    /// <summary>
    /// Only shown inside the obsolete-driver message; no comparison reads it.
    /// </summary>
    public static string IntelMostRecentDriver = "XX.XX.10.5437";
    public static string IntelUnableToUnderstandDriverVersion = "Unable to understand the Intel driver version [{0}]. [ES2R20]";
    public static string IntelXpIsNotSupported = "Windows Xp is not currently supported [{0}]. Please visit the store page to check minimum requirements. [ES2R21]";
    public static string IntelVistaIsNotSupported = "Windows Vista is not currently supported [{0}]. Please visit the store page to check minimum requirements. [ES2R22]";
    public static string IntelObsoleteDriver = "Your Intel video card ({0}) drivers are too old [{1}] current version is newer than [{2}]. Please visit the Intel download center to update your display drivers: https://downloadcenter.intel.com [ES2R23]";
    public static string IntelVideoCardKnownToBeUnderMinSpec = "Your Intel video card [{0}] may not be powerful enough to be fully compatible with the game. You may encounter severe slowdown. Please visit the store page to check minimum requirements. [ES2R24]";
    public static string IntelDriverAreUptodate = "Your Video card ({0}) drivers ({1}) are up to date.";
    public static string IntelCardIsSupported = "Your Video card ({0}) isn't known to be unsupported.";
    public static string IntelSiteLabel = "Visit Intel download center";
    public static string IntelSiteUrl = "https://downloadcenter.intel.com";

    public static UInt32 NVidiaVendorId0 = GraphicsDiagnostics.AnalysedGraphicDevice.ConvertHexToU32("0x10DE");
    /// <summary>
    /// Paired with NVidiaFirstValidDriverMinorVersion. The minor value only matters when the major
    /// version equals this one.
    /// </summary>
    public static int NVidiaFirstValidDriverMajorVersion = 358;
    public static int NVidiaFirstValidDriverMinorVersion = 91;
    public static string NVidiaMostRecentDriver = "XX.XX.XX3.7306";
    public static string NVidiaUnableToUnderstandDriverVersion = "Unable to understand the NVidia driver version [{0}] [ES2R30]";
    public static string NVidiaObsoleteDriver = "Your NVidia video card ({0}) drivers are too old [{1}] current version is newer than [{2}]. Please visit the NVidia download center to update your display drivers: http://www.nvidia.com/Download/index.aspx  [ES2R31]";
    public static string NVidiaVideoCardKnownToBeUnderMinSpec = "Your NVidia video card [{0}] may not be powerful enough to be fully compatible with the game. You may encounter severe slowdown. Please visit the store page to check minimum requirements. [ES2R32]";
    public static string NVidiaDriverAreUptodate = "Your Video card ({0}) drivers ({1}) are up to date.";
    public static string NVidiaCardIsSupported = "Your Video card ({0}) isn't known to be unsupported.";
    public static string NVidiaSiteLabel = "Visit NVidia download center";
    public static string NVidiaSiteUrl= "http://www.nvidia.com/Download/index.aspx";

    public static UInt32 ATIId0 = GraphicsDiagnostics.AnalysedGraphicDevice.ConvertHexToU32("0x1002");
    public static UInt32 AMDId0 = GraphicsDiagnostics.AnalysedGraphicDevice.ConvertHexToU32("0x1022");
    /// <summary>
    /// Paired with AMDFirstValidDriverMinorVersion in the same major-then-minor comparison.
    /// </summary>
    public static int AMDFirstValidDriverMajorVersion = 15;
    public static int AMDFirstValidDriverMinorVersion = 201;
    public static string AMDMostRecentDriver = "16.40.XXX";
    public static string AMDUnableToUnderstandDriverVersion = "Unable to understand the AMD/ATI driver version [{0}] [ES2R43]";
    public static string AMDObsoleteDriver = "Your AMD/ATI video card ({0}) drivers are too old [{1}] current version is newer than [{2}]. Please visit AMD home page to update your display drivers: http://support.amd.com/ [ES2R40]";
    public static string AMDVideoCardKnownToBeUnderMinSpec = "Your AMD/ATI video card [{0}] is not powerful enough to be fully compatible with the game. You may encounter severe slowdown. Please visit the store page to check minimum requirements. [ES2R42]";
    public static string AMDDriverAreUptodate = "Your Video card ({0}) drivers ({1}) are up to date.";
    public static string AMDCardIsSupported = "Your Video card ({0}) isn't known to be unsupported.";
    public static string AMDSiteLabel = "Visit AMD download center";
    public static string AMDSiteUrl = "http://support.amd.com/";

    /// <summary>
    /// In seconds, measured on UnityEngine.Time.time. The constructor overwrites this default.
    /// </summary>
    private float dxDiagTimeOutDuration = 2.0f;
    /// <summary>
    /// Holds -1 until a launch sets it to the launch time plus dxDiagTimeOutDuration. The running
    /// state compares the clock against it.
    /// </summary>
    private float dateOfTimeOut = -1.0f;

    /// <summary>
    /// Decimal device ids checked by membership only, against the DeviceID parsed from the report's
    /// hex text.
    /// </summary>
    public static int[] IntelObsoleteCardDeviceId = { 30720, 4672, 28961, 28963, 28965, 4402, 9570, 13687, 9586, 13698, 13710, 9602, 10114, 9610, 9618, 10130,
                                               10098, 10102, 10146, 10150, 10158, 10706, 10707, 10674, 10675, 10690, 10691, 40961, 40962, 40977, 40978, 10610,
                                               10611, 10642, 10643, 10658, 10659, 10626, 10627, 10754, 10755, 10770, 10771, 11842, 11843, 11922, 11923, 11794,
                                               11795, 11826, 11827, 10818, 10819, 66, 70, 258, 262, 274, 278, 290, 294, 266,
                                               338, 342, 346, 354, 358, 362, 1026, 1030, 1034, 1035, 1038, 2562, 2566, 2570, 2571, 2574,
                                               3074, 3078, 3082, 3083, 3086, 3330, 3334, 3338, 3339, 3342, 1042, 1046, 1050, 1051, 1054, 2578,
                                               2582, 2586, 2587, 2590, 3090, 3094, 3098, 3099, 3102, 3346, 3350, 3354, 3355, 3358, 3888, 3889,
                                               3890, 3891, 341, 343, 5638, 5662, 8880, 8881, 8882, 8883 };

    /// <summary>
    /// Checked by membership in the same way as the Intel table, stopping at the first equal value.
    /// </summary>
    public static int[] NVidiaObsoleteCardDeviceId = { 1263, 1, 2, 3, 6, 8, 9, 11, 16, 17, 24, 25, 29, 32, 40, 40,
                                               41, 42, 43, 44, 45, 46, 47, 53, 54, 62, 64, 65, 66, 67, 68, 69,
                                               70, 71, 72, 73, 77, 78, 82, 83, 84, 85, 87, 89, 94, 96, 100, 101,
                                               102, 103, 104, 106, 107, 108, 109, 110, 133, 140, 142, 144, 145, 146, 147, 148,
                                               149, 152, 153, 156, 157, 158, 160, 192, 193, 194, 195, 200, 201, 204, 205, 206,
                                               208, 209, 210, 212, 213, 214, 215, 216, 217, 218, 221, 223, 224, 225, 226, 227,
                                               228, 229, 231, 232, 234, 237, 238, 240, 241, 242, 243, 244, 245, 246, 248, 249,
                                               250, 251, 252, 253, 254, 255, 256, 257, 258, 259, 272, 273, 274, 274, 275, 320,
                                               321, 322, 323, 324, 325, 326, 327, 328, 329, 330, 331, 332, 333, 334, 335, 336,
                                               337, 338, 339, 22, 352, 353, 354, 355, 356, 357, 358, 359, 360, 361, 362, 363,
                                               364, 365, 366, 368, 369, 370, 371, 372, 373, 374, 375, 376, 377, 378, 379, 380,
                                               381, 385, 386, 387, 389, 390, 391, 392, 394, 395, 396, 397, 401, 403, 404, 407,
                                               413, 414, 416, 420, 421, 422, 424, 425, 426, 427, 428, 429, 432, 433, 434, 436,
                                               439, 440, 444, 449, 450, 451, 464, 465, 466, 467, 469, 471, 472, 475, 476, 477,
                                               478, 479, 480, 481, 488, 490, 491, 492, 493, 494, 495, 496, 512, 513, 514, 515,
                                               528, 529, 530, 533, 536, 544, 545, 546, 552, 576, 577, 578, 579, 580, 581, 582,
                                               583, 584, 585, 586, 587, 588, 589, 590, 591, 592, 593, 594, 595, 600, 601, 603,
                                               608, 612, 613, 614, 615, 616, 617, 619, 620, 621, 622, 623, 624, 625, 638, 639,
                                               640, 641, 642, 646, 648, 649, 652, 656, 657, 658, 659, 660, 661, 663, 664, 665,
                                               667, 668, 669, 670, 671, 672, 736, 737, 738, 739, 740, 755, 760, 761, 762, 764,
                                               765, 766, 768, 769, 770, 776, 777, 778, 785, 786, 787, 788, 790, 791, 792, 793,
                                               794, 795, 796, 797, 798, 799, 800, 801, 802, 803, 804, 805, 806, 807, 808, 809,
                                               810, 811, 812, 813, 815, 816, 817, 818, 819, 820, 824, 831, 833, 834, 835, 836,
                                               837, 839, 840, 841, 843, 844, 846, 847, 872, 876, 877, 878, 879, 881, 883, 894,
                                               895, 907, 912, 913, 914, 915, 916, 917, 920, 926, 927, 940, 976, 977, 978, 981,
                                               982, 992, 993, 999, 1002, 1003, 1004, 1007, 1007, 1008, 1009, 1010, 1011, 1012, 1013, 1014,
                                               1015, 1024, 1025, 1026, 1027, 1028, 1029, 1030, 1031, 1033, 1034, 1036, 1038, 1039, 1056, 1057,
                                               1058, 1059, 1060, 1061, 1062, 1063, 1064, 1065, 1067, 1068, 1069, 1070, 1071, 1095, 1096, 1100,
                                               1101, 1102, 1103, 1104, 1117, 1263, 1315, 1329, 1331, 1338, 1339, 1342, 84, 1346, 1347, 1347,
                                               1352, 1356, 1360, 1364, 1365, 1366, 1368, 1369, 1370, 1376, 1388, 1504, 1505, 1506, 1507, 1510,
                                               1511, 1528, 1529, 1533, 1534, 1535, 1536, 1537, 1538, 1540, 1541, 1542, 1544, 1547, 1549, 1552,
                                               1553, 1554, 1555, 1556, 1557, 1561, 1562, 1563, 1565, 1567, 1570, 1571, 1573, 1580, 1581, 1582,
                                               1591, 1592, 1600, 1601, 1602, 1603, 1604, 1605, 1606, 1608, 1609, 1610, 1618, 1620, 1624, 1625,
                                               1628, 1728, 1732, 1741, 1757, 1760, 1761, 1762, 1763, 1764, 1765, 1766, 1767, 1769, 1770, 1771,
                                               1772, 1775, 1760, 1784, 1785, 1786, 1789, 1875, 1888, 1896, 1973, 1977, 2008, 2010, 2012, 2014,
                                               2016, 2017, 2018, 2019, 2021, 2032, 2036, 2037, 2038, 2039, 2040, 2041, 2042, 2043, 2044, 2120,
                                               2121, 2122, 2123, 2124, 2125, 2127, 2144, 2145, 2147, 2148, 2149, 2150, 2152, 2154, 2156, 2157,
                                               2159, 2161, 2170, 2173, 2592, 2594, 2595, 2601, 2603, 2604, 2605, 2616, 41866, 2661, 2662, 2666,
                                               2668, 2671, 2672, 2675, 2676, 2677, 2680, 2683, 2723, 2736, 2744, 2745, 2748, 2749, 2768, 3012,
                                               3013, 3020, 3021, 3043, 3235, 3533, 3537, 3576, 3578, 3580, 3611, 3618, 3840, 3841, 4033, 4034,
                                               4038, 4086, 4093, 4094, 4129, 4130, 4160, 4169, 4176, 4177, 4180, 4182, 4184, 4230, 4291, 4293,
                                               4312, 4318, 4318, 4336, 272, 4370, 0 };

    /// <summary>
    /// Private, unlike the other two tables, but read the same way in DetectCompatibilityIssueAMD.
    /// </summary>
    private static int[] amdObsoleteCardDeviceId = { 17264, 2, 13, 768, 2834, 4098, 4098, 4136, 4163, 4369, 4610, 4883, 4884, 5145, 5681, 5908,
                                            6840, 12624, 12625, 12626, 12628, 12657, 15952, 15956, 15984, 15988, 16694, 16695, 16707, 16708, 16709, 16710,
                                            16711, 16712, 16713, 16720, 16721, 16722, 16723, 16724, 16725, 16728, 16740, 16742, 16743, 16744, 16745, 16752,
                                            16753, 16754, 16755, 16756, 16757, 16962, 16963, 17206, 17207, 17463, 17748, 18004, 18242, 18244, 18247, 18249,
                                            18252, 18253, 18254, 18255, 18256, 18257, 18258, 18259, 18260, 18261, 18262, 18263, 18264, 18265, 18266, 18790,
                                            18791, 18798, 18799, 19016, 19017, 19018, 19019, 19020, 19021, 19022, 19023, 19024, 19028, 19048, 19049, 19050,
                                            19051, 19052, 19053, 19055, 19056, 19060, 19273, 19275, 19276, 19305, 19306, 19307, 19308, 19522, 19524, 19525,
                                            19526, 19527, 19529, 19533, 19534, 19536, 19537, 19538, 19539, 19540, 19543, 19544, 19545, 19546, 19556, 19558,
                                            19566, 19782, 19788, 19794, 19795, 20036, 20037, 20039, 20040, 20041, 20043, 20048, 20050, 20052, 20054, 20068,
                                            20069, 20070, 20071, 20072, 20073, 20074, 20075, 20081, 20545, 20546, 20547, 20548, 20549, 20550, 20551, 20552,
                                            20553, 20554, 20555, 20556, 20557, 20558, 20559, 20560, 20561, 20562, 20563, 20564, 20565, 20566, 20567, 20568,
                                            20804, 20805, 20806, 20807, 20808, 20809, 20810, 20811, 20812, 20813, 20814, 20815, 20823, 20824, 20825, 20826,
                                            20830, 20840, 20841, 20842, 20843, 20844, 20845, 21061, 21062, 21063, 21067, 21068, 21317, 21318, 21319, 21320,
                                            21323, 21324, 21325, 21326, 21332, 21574, 21580, 21586, 21589, 21591, 21600, 21601, 21602, 21604, 21832, 21833,
                                            21834, 21835, 21837, 21838, 21839, 21840, 21841, 21864, 21865, 21866, 21867, 21869, 21870, 21871, 21872, 21873,
                                            22090, 22091, 22095, 22098, 22099, 22100, 22101, 22102, 22103, 22131, 22135, 22576, 22577, 22578, 22579, 22580,
                                            22581, 22584, 22612, 22644, 22848, 22849, 22864, 22868, 22869, 22880, 22881, 22882, 22884, 22885, 22900, 22901,
                                            23075, 23105, 23105, 23106, 23107, 23136, 23137, 370195, 23138, 23139, 23392, 23394, 23395, 23396, 23397, 23392,
                                            23408, 23410, 23411, 23412, 23413, 23649, 23651, 23876, 23877, 23880, 23881, 23882, 23885, 23887, 23888, 23890,
                                            23895, 23917, 23919, 23920, 23922, 23927, 24136, 24138, 24139, 24140, 24141, 24143, 24168, 24170, 24171, 24172,
                                            24173, 24175, 26112, 26392, 26393, 26424, 26442, 26808, 26814, 26817, 26824, 26825, 26840, 26841, 26848, 26852,
                                            26873, 28928, 28929, 28930, 28931, 28932, 28933, 28934, 28936, 28937, 28938, 28939, 28940, 28942, 28943, 28960,
                                            28964, 28965, 28968, 28969, 28970, 28971, 28972, 28974, 28975, 28992, 28994, 28995, 28997, 28998, 28999, 29001,
                                            29002, 29003, 29004, 29005, 29006, 29010, 29011, 29022, 29023, 29024, 29026, 29027, 29030, 29031, 29037, 29038,
                                            29042, 29043, 29054, 29055, 29056, 29057, 29059, 29062, 29063, 29064, 29066, 29067, 29068, 29069, 29071, 29075,
                                            29078, 29083, 29087, 29088, 29089, 29091, 29095, 29103, 29107, 29115, 29120, 29121, 29122, 29123, 29124, 29125,
                                            29125, 29126, 29127, 29133, 29134, 29138, 29140, 29141, 29142, 29146, 29150, 29152, 29153, 29154, 29155, 29158,
                                            29159, 29165, 29166, 29170, 29178, 29189, 29200, 29201, 29248, 29251, 29252, 29253, 29254, 29255, 29256, 29257,
                                            29258, 29259, 29260, 29261, 29262, 29263, 29280, 29283, 29284, 29285, 29286, 29287, 29288, 29289, 29290, 29291,
                                            29292, 29293, 29294, 29295, 29312, 29316, 29318, 29320, 29329, 29331, 29344, 29352, 29361, 29363, 30771, 1937,
                                            31002, 31006, 31007, 31031, 31039, 31041, 31042, 31086, 32902, 36864, 37012, 37888, 37889, 37890, 37891, 37893,
                                            37898, 37899, 37903, 37952, 37953, 37954, 37955, 37956, 37958, 37959, 37962, 37963, 37964, 37966, 37968, 37970,
                                            37974, 37978, 37984, 37986, 38016, 38023, 38024, 38031, 38032, 38033, 38037, 38040, 38044, 38046, 38047, 38048,
                                            38049, 38051, 38065, 38067, 38068, 38069, 38081, 38083, 38084, 38085, 38087, 38088, 38089, 38091, 38092, 38145,
                                            38148, 38149, 38150, 38151, 38152, 38153, 38159, 38161, 38163, 38165, 38169, 38208, 38209, 38222, 38223, 38226,
                                            38227, 38229, 38231, 38273, 38275, 38278, 38279, 38280, 38281, 38283, 38284, 38285, 38286, 38287, 38288, 38289,
                                            38291, 38293, 38294, 38295, 38296, 38297, 38299, 38336, 38338, 38340, 38341, 38342, 38343, 38345, 38348, 38349,
                                            38350, 38351, 38416, 38417, 38418, 38419, 38420, 38421, 38422, 38672, 38673, 38674, 38675, 38677, 38920, 38921,
                                            38993, 39030, 39170, 39321, 43521, 43552, 43560, 0 };
	#endregion

	#region Nested Struct
	/// <summary>
	/// One message row. Url and UrlButtonLabel are empty strings when the row carries no link,
	/// never null when built through either constructor.
	/// </summary>
	public struct ReportingElement
    {
        public string Label;
        public string Url;
        public string UrlButtonLabel;

        /// <summary>
        /// Sets both link fields to string.Empty, so consumers can test for a link with an
        /// emptiness check.
        /// </summary>
        public ReportingElement(string label)
        {
            this.Label = label;
            this.Url = string.Empty;
            this.UrlButtonLabel = string.Empty;
        }

        public ReportingElement(string label, string url, string urlButtonLabel)
        {
            this.Label = label;
            this.Url = url;
            this.UrlButtonLabel = urlButtonLabel;
        }
    }
    /// <summary>
    /// Raw system text from the report plus MemoryMb, a number derived from that text.
    /// </summary>
    public struct SystemInformation
    {
        // More setion
        //System Information
        public string OperatingSystem;
        // Memory:  492 GB
        public string Memory;
        // Processor:  AMD Ryzen 5 1600 Six-Core Processor             (12 CPUs), ~3.2GHz
        public string Processor;
        /// <summary>
        /// Derived from Memory by ReadMemory at construction; 0 means the text could not be read.
        /// </summary>
        public uint MemoryMb;
        /// <summary>
        /// An absent child node gives the literal "null" text. ReadMemory turns that into 0 and the
        /// processor regexes do not match it, so each check reports its "unable to understand"
        /// message.
        /// </summary>
        public SystemInformation(XmlNode node)
        {
            this.OperatingSystem = RetrieveNodeValue(node, "OperatingSystem");
            this.Memory = RetrieveNodeValue(node, "AvaliableOSMem");
            this.Processor = RetrieveNodeValue(node, "Processor");
            this.MemoryMb = GraphicsDiagnostics.AnalysedGraphicDevice.ReadMemory(this.Memory);
        }

        /// <summary>
        /// Builds "Name:value, Name:value" from the public instance fields through reflection; only
        /// the verbose log uses it.
        /// </summary>
        public override string ToString()
        {
            FieldInfo[] fieldNames = this.GetType().GetFields();
            string result = string.Empty;
            for (int i = 0; i < fieldNames.Length; i++)
            {
                result = result + String.Format("{0}:{1}", fieldNames[i].Name, fieldNames[i].GetValue(this).ToString());
                if (i < fieldNames.Length - 1)
                {
                    result = result + ", ";
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Every field keeps the report's text exactly as read; AnalysedGraphicDevice turns the vendor
    /// id, device id and display memory into numbers.
    /// </summary>
    public struct GraphicDevice
    {
        // Interesting fields
        public string CardName;
        public string Manufacturer;
        public string ChipType;
        public string DACType;
        public string DeviceType;
        // 23.21.13.8653
        public string DriverVersion;
        // 4095 MB
        public string DisplayMemory;
        public string DDIVersion;
        // 11.1,10.1,10.0,9.3,9.2,9.1,9.0c,9.0b,9.0a,9.0,8.1,8.0,7.0,6.0,5.0,3.0,2.0,1.1
        public string FeatureLevels;
        public string DriverModel;
        // Detailed Vendor/device information
        // 1/14/2018 10:00:00
        public string DriverDate;
        // Hexa [0-9][a-f][A-F]
        public string VendorID;
        public string DeviceID;
        public string SubSysID;
        public string RevisionID;

        /// <summary>
        /// Each field is read from the child node of the same name, and an absent node gives the
        /// text "null".
        /// </summary>
        public GraphicDevice(XmlNode node)
        {
            this.CardName = RetrieveNodeValue(node, "CardName");
            this.Manufacturer = RetrieveNodeValue(node, "Manufacturer");
            this.ChipType = RetrieveNodeValue(node, "ChipType");
            this.DACType = RetrieveNodeValue(node, "DACType");
            this.DeviceType = RetrieveNodeValue(node, "DeviceType");
            this.DriverVersion = RetrieveNodeValue(node, "DriverVersion");
            this.DisplayMemory = RetrieveNodeValue(node, "DisplayMemory");
            this.DDIVersion = RetrieveNodeValue(node, "DDIVersion");
            this.FeatureLevels = RetrieveNodeValue(node, "FeatureLevels");
            this.DriverModel = RetrieveNodeValue(node, "DriverModel");
            this.DriverDate = RetrieveNodeValue(node, "DriverDate");
            this.VendorID = RetrieveNodeValue(node, "VendorID");
            this.DeviceID = RetrieveNodeValue(node, "DeviceID");
            this.SubSysID = RetrieveNodeValue(node, "SubSysID");
            this.RevisionID = RetrieveNodeValue(node, "RevisionID");
        }

        /// <summary>
        /// Same reflection-based formatting as SystemInformation.ToString, used only for verbose
        /// logging.
        /// </summary>
        public override string ToString()
        {
            FieldInfo[] fieldNames = this.GetType().GetFields();
            string result = string.Empty;
            for (int i = 0; i < fieldNames.Length; i++)
            {
                result = result + String.Format("{0}:{1}", fieldNames[i].Name, fieldNames[i].GetValue(this).ToString());
                if (i < fieldNames.Length - 1)
                {
                    result = result + ", ";
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Numeric view of a GraphicDevice, used for matching against Unity's ids, the vendor constants
    /// and the memory threshold.
    /// </summary>
    public struct AnalysedGraphicDevice
    {
        // VendorID is defined as 0x00000000
        public UInt32 VendorId;
        // 0x0000
        public UInt32 DeviceID;
        // 1B have been seen
        public UInt32 DeviceMemory;
        /// <summary>
        /// An id that fails to parse becomes UInt32.MaxValue, which matches none of the vendor
        /// constants or table entries.
        /// </summary>
        public AnalysedGraphicDevice(GraphicDevice graphicDevice)
        {
            VendorId = ConvertHexToU32(graphicDevice.VendorID);
            DeviceID = ConvertHexToU32(graphicDevice.DeviceID);
            DeviceMemory = ReadMemory(graphicDevice.DisplayMemory);
        }

        /// <summary>
        /// Parses the text as base 16. Any failure, including the "null" text for an absent node,
        /// is caught and returns UInt32.MaxValue instead of throwing. Example: "00FF" gives 255.
        /// </summary>
        public static UInt32 ConvertHexToU32(string hex)
        {
            try
            {
                return Convert.ToUInt32(hex, 16);
            }
            catch
            {
                return UInt32.MaxValue;
            }
        }

        /// <summary>
        /// Tries the MB form first, then the GB form, and returns 0 when neither parses. Example:
        /// "4095 MB" gives 4095; "492 GB" has no MB match, so the GB pattern gives 492 × 1024 =
        /// 503808.
        /// </summary>
        public static UInt32 ReadMemory(string memoryAsString)
        {
            UInt32 memoryInMb = 0;
            bool valid = false;

            // Retreive xxx MB
            string parsingExpressionMB = @"\s*(?<memory>\d+)\s*[Mm][Bb].*";
            var regex = new Regex(parsingExpressionMB);
            var myMatch = regex.Match(memoryAsString);
            if (myMatch.Success)
            {
                // TryParse fails on a digit run too large for UInt32, which then falls through to
                // the GB attempt.
                valid = UInt32.TryParse(myMatch.Groups["memory"].Value, out memoryInMb);
            }

            if (!valid)
            {
                // Or retrieve xx GB
                // Memory:  492 GB
                // Display Memory:    65536 MB
                string parsingExpressionGB = @"\s*(?<memory>\d+\.?\d*)\s*[Gg][Bb].*";
                var regexGB = new Regex(parsingExpressionGB);
                var matchGB = regexGB.Match(memoryAsString);
                if (matchGB.Success)
                {
                    float memoryInGb = 0.0f;
                    // InvariantCulture keeps "1.5" readable under locales that use a comma as the
                    // decimal separator.
                    valid = Single.TryParse(matchGB.Groups["memory"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out memoryInGb);
                    if (valid)
                    {
                        // The cast truncates: 1.5 GB gives 1536, and 0.3 GB gives 307.2, which
                        // becomes 307.
                        memoryInMb = (UInt32)((memoryInGb) * 1024.0f);
                    }
                }
            }
            return memoryInMb;
        }



    }

    /// <summary>
    /// Failed is true for the six FailedBecause members. Finished is true for those six and for
    /// Success.
    /// </summary>
    public enum DiagnosticState
    {
        NotStarted,
        Running,
        /// <summary>
        /// Chosen at launch when a report already on disk was parsed, so results are available
        /// while dxdiag runs.
        /// </summary>
        RunningWithTemporaryResult,
        Success,
        FailedBecauseOfTimeOut,
        FailedBecauseCannotCreateOrRetrieveOutputDirectory,
        FailedBecauseCannotStartDxDiagProcess,
        FailedBecauseStartDxDiagProcessRaiseAnException,
        FailedBecauseDxDiagOutputIsInvalid,
        FailedBecauseDxDiagOutputIsMissing,
    };
    /// <summary>
    /// ProcessDxDiag maps the two file-access exceptions to FileNotFound and every other exception
    /// to InvalidFile.
    /// </summary>
    public enum DxDiagXMLProcessResult
    {
        Success = 0,
        FileNotFound,
        InvalidFile
    }
    /// <summary>
    /// Read once, in the NotStarted step, to decide whether dxdiag is started after the report
    /// already on disk has been loaded.
    /// </summary>
    public enum RefreshPolicy
    {
        Always,
        IfMissing,
        IfMissingOrHasError,
        Never
    }

    #region Member variables

    /// <summary>
    /// Set when dxdiag is launched. It is cleared when the report is processed after the process
    /// exits, when Start throws, or by Unload.
    /// </summary>
    private System.Diagnostics.Process dxdiagProcess = null;
    private string dxDiagOutputFileDirectory = null;
    /// <summary>
    /// Set in the NotStarted step. It is the path passed to dxdiag with /x and the file
    /// ProcessDxDiag loads.
    /// </summary>
    private string dxDiagTempFile = null;
    private DiagnosticState currentState = DiagnosticState.NotStarted;
    /// <summary>
    /// Keeps its default value until a parsed report has exactly one SystemInformation node, and
    /// keeps its last value after that.
    /// </summary>
    private SystemInformation systemInformation;
    private RefreshPolicy refreshPolicy = RefreshPolicy.Always;

    // To be incremented as soon as we find a card/driver that doesn't work
    private int fatalErrorCount;
    /// <summary>
    /// Once set to true it is never reset, so it records that at least one parse has succeeded.
    /// </summary>
    private bool hasLoadedData = false;
    private List<ReportingElement> compatibilityIssueList = new List<ReportingElement>();
    private List<ReportingElement> compatibilityTestOkList = new List<ReportingElement>();
    /// <summary>
    /// Only gates log output; it has no effect on states or on the message lists.
    /// </summary>
    private bool verbose = false;
    #endregion
    #endregion

    #region Properties
    /// <summary>
    /// List of available graphic device of the system
    /// </summary>
    /// <remarks>
    /// Only valid if <see cref="GraphicsDiagnostics.Failed"/> is false.
    /// </remarks>
    public GraphicDevice[] GraphicDevices { get; private set; } = null;
    /// <summary>
    /// True once any report, from disk or from a finished dxdiag run, has been parsed.
    /// </summary>
    public bool HasLoadedData { get { return this.hasLoadedData; } }
    public List<ReportingElement> CompatibilityIssueList { get { return compatibilityIssueList; } }
    public List<ReportingElement> CompatibilityTestOkList { get { return compatibilityTestOkList; } }
    public int FatalErrorCount { get { return fatalErrorCount; } }
    /// <summary>
    /// True for the six failure states and false for NotStarted, the two running states and
    /// Success.
    /// </summary>
    public bool Failed
    {
        get
        {
            return currentState == DiagnosticState.FailedBecauseOfTimeOut || currentState == DiagnosticState.FailedBecauseCannotCreateOrRetrieveOutputDirectory || currentState == DiagnosticState.FailedBecauseCannotStartDxDiagProcess || currentState == DiagnosticState.FailedBecauseStartDxDiagProcessRaiseAnException || currentState == DiagnosticState.FailedBecauseDxDiagOutputIsInvalid || currentState == DiagnosticState.FailedBecauseDxDiagOutputIsMissing;
        }
    }
    /// <summary>
    /// A step at construction can already leave the object finished, for example with the Never
    /// policy or after a failed launch.
    /// </summary>
    public bool Finished { get { return currentState != DiagnosticState.NotStarted && currentState != GraphicsDiagnostics.DiagnosticState.Running && currentState != GraphicsDiagnostics.DiagnosticState.RunningWithTemporaryResult; } }
    public DiagnosticState CurrentState { get { return currentState; } }
    #endregion

    #region Member functions
    /// <summary>
    /// Reads a child by name with an XPath that is relative to node. It returns the literal text
    /// "null" rather than a null reference when the child is absent.
    /// </summary>
    public static string RetrieveNodeValue(XmlNode node, string nodeName)
    {
        XmlNode subNode = node.SelectSingleNode(nodeName);
        if (subNode != null)
        {
            return subNode.InnerText;
        }
        return "null";
    }

    /// <summary>
    /// Call repeatedly, for example once per frame, until Finished is true. In Success or any
    /// failure state the switch has no branch, so the call does nothing.
    /// </summary>
    public void Update()
    {
        UpdateStateMachine();
    }
    
    /// <summary>
    /// Drops the reference to the dxdiag process. The running branch of UpdateStateMachine reads
    /// that reference, so this call fits after Finished is true.
    /// </summary>
    public void Unload()
    {
        dxdiagProcess = null;
    }

    /// <summary>
    /// Loads the file named by the dxDiagTempFile field; both callers pass that same path as
    /// filename, which appears only in the verbose log. On success it replaces GraphicDevices and
    /// possibly systemInformation. Exceptions are turned into result codes and never escape.
    /// </summary>
    protected DxDiagXMLProcessResult ProcessDxDiag(string filename)
    {
        try
        {
            if (verbose)
            {
                UnityEngine.Debug.LogFormat("[DxDiag] Loading [{0}]", filename);
            }
            XmlDocument m_XmlDoc = new XmlDocument();
            // With no resolver, external references inside the file are not fetched while loading.
            m_XmlDoc.XmlResolver = null;
            m_XmlDoc.Load(dxDiagTempFile);

            // read system info
            XmlNodeList systemInfoXmlNodeList = m_XmlDoc.SelectNodes("/DxDiag/SystemInformation");
            // With zero or several SystemInformation nodes, the previous systemInformation value
            // is kept.
            if (systemInfoXmlNodeList.Count == 1)
            {
                systemInformation = new SystemInformation(systemInfoXmlNodeList[0]);
            }
            // read graphic device
            XmlNodeList graphicDisplayXmlNodeList = m_XmlDoc.SelectNodes("/DxDiag/DisplayDevices/DisplayDevice");
            var devices = new List<GraphicDevice>();
            for (int i = 0; i < graphicDisplayXmlNodeList.Count; ++i)
            {
                devices.Add(new GraphicDevice(graphicDisplayXmlNodeList[i]));
            }
            // Assigned even when no DisplayDevice nodes were found, which leaves an empty array
            // for DetectCompatibilityIssue to report.
            GraphicDevices = devices.ToArray();

            if (verbose)
            {
                UnityEngine.Debug.LogFormat("System informat {0}", systemInformation.ToString());
                UnityEngine.Debug.LogFormat("Graphic Devices Found {0}", GraphicDevices.Length);
                for (int i = 0; i < GraphicDevices.Length; ++i)
                {
                    UnityEngine.Debug.Log(GraphicDevices[i].ToString());
                }
                UnityEngine.Debug.LogFormat("[DxDiag] Load success.", dxDiagTempFile);
            }
        }
        catch (IsolatedStorageException ex)
        {
            // Reported as FileNotFound, the same result as a file that does not exist.
            UnityEngine.Debug.LogWarningFormat("[DxDiag] Loading dx diag file {0} raised an IsolatedStorageException {1}.", dxDiagTempFile, ex.Message);
            return DxDiagXMLProcessResult.FileNotFound;
        }
        catch (FileNotFoundException ex)
        {
            // Only this exact exception type counts as FileNotFound; a DirectoryNotFoundException
            // falls to the general handler and is reported as InvalidFile.
            UnityEngine.Debug.LogWarningFormat("[DxDiag] Loading dx diag file {0} raised an FileNotFoundException {1}.", dxDiagTempFile, ex.Message);
            return DxDiagXMLProcessResult.FileNotFound;
        }
        catch (Exception ex)
        {
            // Covers XML parse errors and any other failure during loading or reading, all
            // reported as InvalidFile.
            UnityEngine.Debug.LogWarningFormat("[DxDiag] Loading dx diag file {0} raised an exception of type [{1}] : {2}.", dxDiagTempFile, ex.GetType(), ex.Message);
            return DxDiagXMLProcessResult.InvalidFile;
        }
        return DxDiagXMLProcessResult.Success;
    }


    /// <summary>
    /// Only the NotStarted state and the two running states do any work. Each call moves the state
    /// forward by at most one step, and every failure path also adds its message to the issue list.
    /// </summary>
    private void UpdateStateMachine()
    {
        switch (currentState)
        {
            case DiagnosticState.NotStarted:
                #region Not_Started
                // Only the exact empty string is rejected here, and it fails at once.
                if (dxDiagOutputFileDirectory == string.Empty)
                {
                    UnityEngine.Debug.LogWarning(RetrievingSystemDataFailedBecauseOutputDirectoryIsEmpty);
                    currentState = DiagnosticState.FailedBecauseCannotCreateOrRetrieveOutputDirectory;
                    return;
                }

                // We start by loading dx diag if available
                dxDiagTempFile = dxDiagOutputFileDirectory + @"\dxdiag.xml";
                // A report left by an earlier dxdiag run is parsed before any new launch, so
                // results can exist even if the launch below fails or times out.
                DxDiagXMLProcessResult result = ProcessDxDiag(dxDiagTempFile);
                if (result == DxDiagXMLProcessResult.Success)
                {
                    this.hasLoadedData = true; // At least one try
                    fatalErrorCount = 0;
                    // fatalErrorCount is zeroed first, because DetectCompatibilityIssue only ever
                    // increments it.
                    DetectCompatibilityIssue(ref fatalErrorCount);
                }

                // Now check if we need to call Dx diag
                {
                    bool launchDiagnostic = false;
                    // Example: with IfMissingOrHasError and a report on disk that produced one
                    // issue, dxdiag is started again. With IfMissing and a loaded report it is
                    // not. Never never starts it, and Always always does.
                    if (refreshPolicy == RefreshPolicy.Always || (refreshPolicy == RefreshPolicy.IfMissing && !hasLoadedData) || (refreshPolicy == RefreshPolicy.IfMissingOrHasError && (!hasLoadedData || this.compatibilityIssueList.Count > 0)))
                    {
                        launchDiagnostic = true;
                    }

                    if (!launchDiagnostic)
                    {
                        // With Never and no report on disk, the object reaches Success with
                        // GraphicDevices still null and both lists empty.
                        currentState = DiagnosticState.Success;
                    }
                    else
                    {
                        string app = "dxdiag.exe";
                        // /x asks dxdiag to write its XML report to the quoted path, the same file
                        // ProcessDxDiag loads once the process exits. The quotes keep a path
                        // containing spaces as one argument.
                        string arg = "/whql:off /64bit /x \"" + dxDiagTempFile + "\"";

                        // Create a command file in system temp folder and set execute rights to user folder
                        // create a sub process that will execute the command file
                        bool startDxDiagAsAdministrator = false;
                        // In case we want as Administrator version we need an external bat file
                        bool generateCommandBatchFile = true;
                        // The command line is written to this batch file whenever
                        // generateCommandBatchFile is true, next to the report.
                        string commandBatPath = dxDiagOutputFileDirectory + @"\GenerateDxDiagXML.bat";
                        if (generateCommandBatchFile)
                        {
                            try
                            {
                                var dxdiagComamndLine = app + " " + arg;
                                // While startDxDiagAsAdministrator is false, a write failure here
                                // is swallowed and the direct launch below still proceeds.
                                File.WriteAllText(commandBatPath, dxdiagComamndLine);
                            }
                            catch (System.Exception)
                            {
                                // Cannot create file for some reason
                                if (startDxDiagAsAdministrator)
                                {
                                    CompatibilityIssueList.Add(new ReportingElement(RetrievingSystemDataFailedBecauseCannotCreateBatFile));
                                    currentState = DiagnosticState.FailedBecauseCannotStartDxDiagProcess;
                                    return;
                                }
                            }
                        }

                        if (startDxDiagAsAdministrator)
                        {
                            dxdiagProcess = new System.Diagnostics.Process();
                            dxdiagProcess.StartInfo.FileName = commandBatPath;
                            dxdiagProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        }
                        else
                        {
                            dxdiagProcess = new System.Diagnostics.Process();
                            dxdiagProcess.StartInfo.FileName = app;
                            dxdiagProcess.StartInfo.Arguments = arg;
                            // UseShellExecute false starts dxdiag.exe directly. ErrorDialog false
                            // means no dialog is shown if the start fails; the failure only shows
                            // up through the return value or an exception.
                            dxdiagProcess.StartInfo.UseShellExecute = false;
                            dxdiagProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                            dxdiagProcess.StartInfo.ErrorDialog = false;
                        }
                        UnityEngine.Debug.LogFormat("[DxDiag] launched : [{0} {1}]", dxdiagProcess.StartInfo.FileName, dxdiagProcess.StartInfo.Arguments);

                        // Now start the process to generate dx diag
                        bool hasStarted = false;
                        try
                        {
                            // Start returns false when no new process was started, and throws, for
                            // example when the executable cannot be found. Both cases end in a
                            // failure state with an issue entry.
                            hasStarted = dxdiagProcess.Start();
                            if (!hasStarted)
                            {
                                UnityEngine.Debug.LogWarning(RetrievingSystemDataFailedBecauseCannotStartDxDiag);
                                this.CompatibilityIssueList.Add(new ReportingElement(RetrievingSystemDataFailedBecauseCannotStartDxDiag));
                                currentState = DiagnosticState.FailedBecauseCannotStartDxDiagProcess;
                                return;
                            }
                        }
                        catch (System.Exception)
                        {
                            UnityEngine.Debug.LogWarning(RetrievingSystemDataFailedBecauseDxDiagStartRaiseException);
                            this.CompatibilityIssueList.Add(new ReportingElement(RetrievingSystemDataFailedBecauseDxDiagStartRaiseException));
                            currentState = DiagnosticState.FailedBecauseStartDxDiagProcessRaiseAnException;
                            // Cleared so that no process reference outlives the failed start.
                            dxdiagProcess = null;
                            return;
                        }

                        // No success so far, we need to fill
                        dateOfTimeOut = UnityEngine.Time.time + dxDiagTimeOutDuration;
                        // Do not change message if we have loaded at leat one data already
                        currentState = (hasLoadedData) ? DiagnosticState.RunningWithTemporaryResult : DiagnosticState.Running;
                    }
                }
                // The timeout deadline and the running state were set above, so the next Update
                // call goes into the running branch.
                break;
                #endregion
            case DiagnosticState.Running:
            case DiagnosticState.RunningWithTemporaryResult:
                #region Running
                // Polled without blocking. The report is parsed once the process has exited,
                // whatever its exit code.
                if (dxdiagProcess.HasExited)
                {
                    result = ProcessDxDiag(dxDiagTempFile); // We start by loading dx diag if available
                    if (result == DxDiagXMLProcessResult.Success)
                    {
                        this.hasLoadedData = true;                        
                        if (verbose)
                        {
                            UnityEngine.Debug.Log("[DxDiag] Retrieving system data success");
                        }
                        // The state is set to Success before DetectCompatibilityIssue runs, so
                        // Failed is false during the analysis.
                        currentState = DiagnosticState.Success;
                        fatalErrorCount = 0;
                        // This rerun clears both lists, replacing any results from the report that
                        // was on disk with those from the fresh report.
                        DetectCompatibilityIssue(ref fatalErrorCount);
                    }
                    else if (result == DxDiagXMLProcessResult.InvalidFile)
                    {
                        UnityEngine.Debug.LogWarning(UnableToRetrieveBecauseDxDiagOutputIsInvalid);
                        // Failure entries are added to whatever the lists already held, so results
                        // from the report on disk stay alongside the failure message.
                        this.CompatibilityIssueList.Add(new ReportingElement(UnableToRetrieveBecauseDxDiagOutputIsInvalid));
                        currentState = DiagnosticState.FailedBecauseDxDiagOutputIsInvalid;
                    }
                    else if (result == DxDiagXMLProcessResult.FileNotFound)
                    {
                        UnityEngine.Debug.LogWarning(UnableToRetrieveBecauseDxDiagOutputIsMissing);
                        this.CompatibilityIssueList.Add(new ReportingElement(UnableToRetrieveBecauseDxDiagOutputIsMissing));
                        currentState = DiagnosticState.FailedBecauseDxDiagOutputIsMissing;
                    }

                    // Reached for every parse result, so the process reference is released once
                    // its output has been handled.
                    dxdiagProcess = null;
                }
                else
                {
                    // Example: a launch at Time.time 10.0 with a duration of 2.0 sets the deadline
                    // to 12.0. The first Update after the clock passes 12.0 without the process
                    // having exited moves the state to FailedBecauseOfTimeOut.
                    if (UnityEngine.Time.time > dateOfTimeOut)
                    {
                        UnityEngine.Debug.LogWarning(UnableToRetrieveBecauseDxDiagTimeOut);
                        this.CompatibilityIssueList.Add(new ReportingElement(UnableToRetrieveBecauseDxDiagTimeOut));
                        currentState = DiagnosticState.FailedBecauseOfTimeOut;
                    }
                }
                break;
                #endregion
        }
    }
    #endregion
}
