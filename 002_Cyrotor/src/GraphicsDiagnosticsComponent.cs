using UnityEngine;
using Time = UnityEngine.Time;
using Cyrotor.Unity;
using Cyrotor.Unity.Graphics;
using System.Collections.Generic;
using System;
using System.IO;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;
using Cyrotor;

/// <summary>
/// Checks graphics compatibility once at startup. A lock.txt in the DxDiag directory is written on
/// load and deleted in OnDestroy, so one found at launch means the last session never reached
/// OnDestroy.
/// </summary>
public class GraphicsDiagnosticsComponent : HxFxBehaviour
{
	public bool Verbose;
	/// <summary>
	/// When this is enabled the compatibility tests that passed are logged as well
	/// </summary>
	public bool ShowPassedTest;
	/// <summary>
	/// When this is enabled a little copy button will display next to each listed compatibility issue, clicking on it will copy the text to clipboard allowing user to paste it into an email for example
	/// </summary>
	public bool ShowCopyToClipboardButton;
	/// <summary>
	/// Setting ForceDataRefresh to true always recreates the Dx Diagnostics file
	/// </summary>
	public bool ForceDataRefresh;
	public Texture2D BackgroundTexture;
	public GUISkin CurrentSkin;
	/// <summary>
	/// If you want the report to show a warning icon instead of a static string
	/// </summary>
	public Texture WarningTexture;
	public Texture OkTexture;
	/// <summary>
	/// Maximum number of seconds given to the Dx Diagnostics run
	/// </summary>
	public float Timeout = 60.0f;
	/// <summary>
	/// If a compatibility issue have been detected, the pop up message box will be present for this number of second in the end
	/// </summary>
	public float WarnAboutCompatibilityIssueTime = 60.0f;
	/// <summary>
	/// If a fatal compatibility issue have been detected, the pop up message box will be present for this number of second in the end
	/// </summary>
	public float WarnAboutFatalCompatibilityIssueTime = 600.0f;
	/// <summary>
	/// If no compatibility have been detected, the pop up message box will be present for this number of second in the end
	/// </summary>
	public float InformAboutNoCompatibilityIssueTime = 10.0f;
	/// <summary>
	/// If this is not empty, then the system will not be initialized unless the system is started with the given argument.
	/// </summary>
	public string NeedCommandLineArgumentToStart = string.Empty;
	/// <summary>
	/// Tags components created as a copy by another GraphicsDiagnosticsComponent.
	/// </summary>
	[System.NonSerialized]
	public bool YouAreACopy = false;
	public Color ErrorLabelColor = new Color(1.0f, 0.7f, 0.7f, 1.0f);
	public Color ErrorButtonColor = new Color(1.0f, 0.7f, 0.7f, 1.0f);
	public Color NoErrorLabelColor = new Color(0.7f, 1.0f, 0.7f, 1.0f);
	public Color NoErrorButtonColor = new Color(0.7f, 1.0f, 0.7f, 1.0f);
	public static string LockFileWasPresent = "Lock file was present at launch. That means the game has probably crashed last time.";
	public static string LastGameHasCrashed = "The game has probably crashed last time.";

	[SerializeField] private bool makeACopyOfYourself;
	private GraphicsDiagnostics graphicsDiagnostics;
	private bool copyDone = false;
	private bool firstRunOfDetectionDone = false;
	private float warnEnd = -1.0f;
	private List<GraphicsDiagnostics.ReportingElement> additionalCompatibilityIssue = new List<GraphicsDiagnostics.ReportingElement>();
	private string outputDirectory;
	private bool gameCrashLastTime = false;
	private bool addLockFile = false;
	
	private static bool LockFileExists(string path)
	{
		// GetOutputDirectory returns backslash paths, so a '/' is always appended here before the
		// file name.
		if(!path.EndsWith("/"))
			path += '/';

		string lockFile = path + "lock.txt";
		return System.IO.File.Exists(lockFile);
	}

	private static bool AddLockFile(string path)
	{
		if(!path.EndsWith("/"))
			path += '/';

		string lockFile = path + "lock.txt";
		try
		{
			System.IO.File.WriteAllText(lockFile, "locked");
		}
		catch(Exception e)
		{
			// Failure is reported as false instead of throwing; an existing file is overwritten.
			return false;
		}
		return true;
	}
	private static bool RemoveLockFile(string path)
	{
		if(!path.EndsWith("/"))
			path += '/';

		string lockFile = path + "lock.txt";
		// A missing file counts as success.
		if(System.IO.File.Exists(lockFile))
		{
			try
			{
				System.IO.File.Delete(lockFile);
			}
			catch(Exception e)
			{
				return false;
			}
		}
		return true;
	}

	public void Load()
	{
		// o Check if system is really needed
		if(NeedCommandLineArgumentToStart != null && NeedCommandLineArgumentToStart != string.Empty)
		{
			string[] commandLineArgument = System.Environment.GetCommandLineArgs();
			bool flagged = false;
			for(int i = 0; i < commandLineArgument.Length; i++)
			{
				// Contains matches substrings, so any argument that includes the configured text
				// counts, not just an exact match.
				if(commandLineArgument[i] != null && commandLineArgument[i].Contains(NeedCommandLineArgumentToStart))
				{
					flagged = true;
				}
			}
			if(!flagged)
			{
				UnityEngine.Debug.LogFormat("GraphicsDiagnosticsComponent is disabled because command line argument {0} is not found", NeedCommandLineArgumentToStart);
				// Setting loaded stops LateUpdate from calling Load again while the component is
				// disabled this way.
				loaded = true;
				DisableOrKillyourself();
				return;
			}
		}


		// o Find output directory
		outputDirectory = GetOutputDirectory();
		if(outputDirectory != string.Empty)
		{
			// The check must come before AddLockFile; otherwise it would always find the file just
			// written.
			gameCrashLastTime = LockFileExists(outputDirectory);
			if(gameCrashLastTime)
			{
				UnityEngine.Debug.LogWarning(LockFileWasPresent);
			}

			if(!AddLockFile(outputDirectory))
			{
				UnityEngine.Debug.LogWarningFormat("unable to create lock file in {0}", outputDirectory);
			}
			addLockFile = true;


			// o Run DX diag
			var refreshPolicy =
				  (gameCrashLastTime || ForceDataRefresh) ?
					  GraphicsDiagnostics.RefreshPolicy.Always :
					  GraphicsDiagnostics.RefreshPolicy.IfMissingOrHasError;

			graphicsDiagnostics = new GraphicsDiagnostics(Timeout, outputDirectory, refreshPolicy, Verbose);
			// The diagnostics can already be finished when the constructor returns, so completion
			// is handled here and LateUpdate skips its polling branch.
			if(graphicsDiagnostics.Finished)
			{
				OnGraphicsDiagnosticsFinished();
			}
		}
		else
		{
			// Without a directory there is no diagnostics object, so LateUpdate goes straight to
			// the warnEnd branch and disables after the fatal delay.
			additionalCompatibilityIssue.Add(new GraphicsDiagnostics.ReportingElement(GraphicsDiagnostics.FailedToRetrieveGameDirectory));
			warnEnd = Time.time + WarnAboutFatalCompatibilityIssueTime;
		}

		loaded = true;
	}
	/// <summary>
	/// Game engine calls this update
	/// LateUpdate is used as a workaround to fix this bug:
	/// Button are responding with a delay
	/// http://forum.unity3d.com/threads/button-onclick-seems-to-have-a-one-frame-delay-any-way-to-bypass.197936/#post-1364661
	/// </summary>
	public void LateUpdate()
	{
		// The copy keeps makeACopyOfYourself false, so it runs the normal path instead of copying
		// again. This original is disabled after one copy.
		if(makeACopyOfYourself)
		{
			if(!copyDone)
			{
				GameObject copy = new GameObject();
				copy.name = "DxDiag object";
				GraphicsDiagnosticsComponent graphicsComponent = copy.AddComponent<GraphicsDiagnosticsComponent>();
				graphicsComponent.Timeout = this.Timeout;
				graphicsComponent.WarnAboutCompatibilityIssueTime = this.WarnAboutCompatibilityIssueTime;
				graphicsComponent.WarnAboutFatalCompatibilityIssueTime = this.WarnAboutFatalCompatibilityIssueTime;
				graphicsComponent.InformAboutNoCompatibilityIssueTime = this.InformAboutNoCompatibilityIssueTime;
				graphicsComponent.Verbose = this.Verbose;
				graphicsComponent.ForceDataRefresh = this.ForceDataRefresh;
				graphicsComponent.ShowPassedTest = this.ShowPassedTest;
				graphicsComponent.ShowCopyToClipboardButton = this.ShowCopyToClipboardButton;
				graphicsComponent.BackgroundTexture = this.BackgroundTexture;
				graphicsComponent.CurrentSkin = this.CurrentSkin;
				graphicsComponent.YouAreACopy = true;
				graphicsComponent.NeedCommandLineArgumentToStart = this.NeedCommandLineArgumentToStart;
				graphicsComponent.Load();

				copyDone = true;

				// o Kill yourself
				DisableOrKillyourself();
			}
		}
		else if(!loaded)
		{
			Load();
		}
		else
		{
			if(graphicsDiagnostics != null && !graphicsDiagnostics.Finished)
			{
				graphicsDiagnostics.Update();
				if(graphicsDiagnostics.Finished)
				{
					OnGraphicsDiagnosticsFinished();
				}
				else
				{
					// Issues are logged once as soon as device data exists, before the run
					// finishes.
					if(!firstRunOfDetectionDone)
					{
						if(graphicsDiagnostics.GraphicDevices != null)
						{
							firstRunOfDetectionDone = true;

							LogCompatibilityIssue();
						}
					}
				}
			}
			else if (Time.time > warnEnd)
			{
				if(graphicsDiagnostics != null)
				{
					graphicsDiagnostics.Unload();
					graphicsDiagnostics = null;
				}

				DisableOrKillyourself();
			}
		}
	}

	public void OnDestroy()
	{
		if(graphicsDiagnostics != null && !graphicsDiagnostics.Finished)
		{
			UnityEngine.Debug.LogFormat("Killing component {0} while it is still waiting the result of DxDiag", GetType());
		}

		if(graphicsDiagnostics != null)
		{
			graphicsDiagnostics.Unload();
			graphicsDiagnostics = null;
		}

		// addLockFile is only set when an output directory was found, so an early-returning Load
		// never deletes a lock.
		if(addLockFile && outputDirectory != string.Empty)
		{
			RemoveLockFile(outputDirectory);
			addLockFile = false;
		}
	}

	/// <summary>
	/// Sends a formated list of error to be printed on screen
	/// </summary>
	private void OnGuiReportingList(List<GraphicsDiagnostics.ReportingElement> reportingList, Color textColor, Color buttonColor, bool isIssue)
	{
		// A null list draws nothing.
		int reportingCount = (reportingList != null) ? reportingList.Count : 0;

		// The caller's GUI.color is restored after the rows.
		Color guiColor = GUI.color;
		for(int i = 0; i < reportingCount; i++)
		{
			GUILayout.BeginHorizontal();
			GraphicsDiagnostics.ReportingElement elem = reportingList[i];
			GUI.color = textColor;
			if(isIssue && WarningTexture != null)
			{
				GUILayout.Label(WarningTexture, GUILayout.MaxWidth(WarningTexture.width), GUILayout.ExpandHeight(true));
			}
			GUILayout.Label(reportingList[i].Label);
			GUI.color = buttonColor;
			if(isIssue && ShowCopyToClipboardButton && GUILayout.Button("Copy", GUILayout.MaxWidth(50), GUILayout.ExpandHeight(true)))
			{
				GUIUtility.systemCopyBuffer = elem.Label;
			}
			if(elem.Url != string.Empty && GUILayout.Button(elem.UrlButtonLabel, GUILayout.MaxWidth(250), GUILayout.ExpandHeight(true)))
			{
				UnityEngine.Application.OpenURL(elem.Url);
			}
			GUILayout.EndHorizontal();
		}
		GUI.color = guiColor;
	}
	private void OnGraphicsDiagnosticsFinished()
	{
		// o Show compatibility issue/no compatibility issue detected
		LogCompatibilityIssue();
		if(ShowPassedTest)
		{
			LogCompatibilityPassedTest();
		}

		int fatalErrorCount = graphicsDiagnostics.FatalErrorCount;
		// "No issue" needs zero fatal errors and both issue lists null or empty. Anything else
		// keeps the box up longer, the fatal delay winning.
		if(fatalErrorCount == 0 && (graphicsDiagnostics.CompatibilityIssueList == null || graphicsDiagnostics.CompatibilityIssueList.Count == 0) && (additionalCompatibilityIssue == null || additionalCompatibilityIssue.Count == 0))
		{
			// o Keep no compatibility issue detected on screen only a very short amount of time
			warnEnd = Time.time + this.InformAboutNoCompatibilityIssueTime;
		}
		else
		{
			// o Keep it on screen at least this amount of seconds
			warnEnd = Time.time + ((fatalErrorCount > 0) ? this.WarnAboutFatalCompatibilityIssueTime : this.WarnAboutCompatibilityIssueTime);
		}
	}
	private string GetOutputDirectory()
	{
		EndlessSpace2Application.Touch();
		string path = string.Format("{0}/DxDiag", Cyrotor.Unity.Framework.Application.GameDirectory);
		path = path.Replace('/', '\\');
		bool gameDirectoryExists = true;
		if(!System.IO.Directory.Exists(path))
		{
			try
			{
				System.IO.Directory.CreateDirectory(path);
			}
			catch(System.Exception e)
			{
				gameDirectoryExists = false;
				UnityEngine.Debug.LogWarningFormat("[DxDiag] Exception caught while trying to create game dx diag directory \"{0}\": {1}", path, e.ToString());
			}
		}
		// An empty string signals failure; Load checks for it.
		return gameDirectoryExists ? path : string.Empty;
	}
	private void DisableOrKillyourself()
	{
		// o Blow up ourselves
		enabled = false;
	}
	private void LogCompatibilityIssue()
	{
		// A null list is logged as no issue detected.
		if(graphicsDiagnostics != null && graphicsDiagnostics.CompatibilityIssueList != null)
		{
			for(int i = 0, iCount = graphicsDiagnostics.CompatibilityIssueList.Count; i < iCount; i++)
			{
				UnityEngine.Debug.LogWarning(graphicsDiagnostics.CompatibilityIssueList[i].Label);
			}
		}
		else
		{
			UnityEngine.Debug.Log(GraphicsDiagnostics.NoCompatibilityIssueDetected);
		}
	}
	private void LogCompatibilityPassedTest()
	{
		if(graphicsDiagnostics != null && graphicsDiagnostics.CompatibilityTestOkList != null)
		{
			for(int i = 0, iCount = graphicsDiagnostics.CompatibilityTestOkList.Count; i < iCount; i++)
			{
				UnityEngine.Debug.Log(graphicsDiagnostics.CompatibilityTestOkList[i].Label);
			}
		}
	}
}
