/*
 * Records Unity profiler data to binary .uprof files in a Profiling folder under the application
 * temp directory, with each file covering up to 300 frames. Only one instance stays enabled, and a
 * static field holds it. Ctrl plus DebugKey starts a single-file capture, and Ctrl plus
 * DebugKeyToggle starts or stops a multi-file sequence; the -profileStart command-line flag or
 * AutoCaptureAtStart starts a sequence in Start. Each capture is a coroutine that points
 * Profiler.logFile at a fresh path, turns on binary logging, waits out the frames and then
 * switches profiling off. Starting a capture stops running coroutines first, and does nothing
 * while Profiler.enabled is already true.
 */
#define ENABLE_DIAGNOSTICS

namespace Cyrotor.Debug
{
	using Unity.Graphics;

	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.IO;
	using UnityEngine;
	using UnityEngine.Profiling;

	public class UnityProfilerDataSaver : HxFxBehaviour
	{
		public bool AutoCaptureAtStart = false;

		public KeyCode DebugKey = KeyCode.G;
		public KeyCode DebugKeyToggle = KeyCode.Y;

		/// <summary>
		/// When not empty, this is added to every file name after an underscore, so "Boss" gives
		/// names ending in _Boss.uprof.
		/// </summary>
		public string SampleName = string.Empty;

		const uint MaxProfilerFrameCount = 300; // Reminder: the current implementation of the profiler crashes if you profile more than 300 frames.

		/// <summary>
		/// The multi-file loop reads this on every test, so a change made during a capture applies
		/// when the next file begins.
		/// </summary>
		[Tooltip("Maximum number of files (300 frames each) to save when using toggle capture mode.\n" +
				 "0 : will continue until the user stops the capture.")]
		public uint MaxProfilerSequenceFileCount = 10;

		/// <summary>
		/// The first instance takes the static slot and stays enabled, and later ones disable
		/// themselves; the last assignment gives the same result as the branches.
		/// </summary>
		protected void Awake()
		{
			if (instance == null)
			{
				instance = this;
				this.enabled = true;
			}
			else
			{
				this.enabled = false;
			}

			this.enabled = instance == this;
		}

		/// <summary>
		/// Start sets logDirectory before any capture can build a path, and clears profiler state
		/// left on before it looks at arguments.
		/// </summary>
		protected void Start()
		{
			// Get log directory
			this.logDirectory = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.TempDirectory, "Profiling");

			// Make sure we're not profiling left-overs from the Editor
			this.StopProfiling();

			// Auto-capture ?
			var cmdsArgs = Environment.GetCommandLineArgs();
			if (cmdsArgs != null && cmdsArgs.Length > 1)
			{
				// Index 0 is skipped because it holds the program path; the match ignores case, so
				// -PROFILESTART works too.
				for (int i = 1; i < cmdsArgs.Length; ++i)
				{
					if (cmdsArgs[i].Equals("-profileStart", StringComparison.InvariantCultureIgnoreCase))
					{
						this.AutoCaptureAtStart = true;
					}
				}
			}

			if (this.AutoCaptureAtStart)
			{
				this.StartCaptureMultipleFiles();
				this.EditorSetDirty();
			}
		}

		/// <summary>
		/// Only the registered instance switches the profiler off and frees the slot, so destroying
		/// a disabled duplicate leaves a running capture alone.
		/// </summary>
		protected void OnDestroy()
		{
			if (instance == this)
			{
				this.StopProfiling();
				instance = null;
			}
		}

		/// <summary>
		/// Only LeftControl counts. The single-file key is checked first, so if both keys go down
		/// in the same frame only a single-file capture is tried.
		/// </summary>
		protected void Update()
		{
			// CTRL + DebugKey
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(this.DebugKey))
			{
				this.StartCaptureSingleFile();
			}
			// CTRL + DebugKeyToggle
			else if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(this.DebugKeyToggle))
			{
				this.ToggleCapture();
			}
		}
		

		/// <summary>
		/// Profiler.enabled serves as the capturing flag, so a press during any capture does
		/// nothing.
		/// </summary>
		private void StartCaptureSingleFile()
		{
			if (!Profiler.enabled)
			{
				this.StopAllCoroutines();
				this.StartCoroutine(this.SaveProfilerDataCoroutine_SingleFile(this.SampleName, MaxProfilerFrameCount));

				this.infoMessage = "Capture started (single file)";
				this.EditorSetDirty();
			}
		}

		private void ToggleCapture()
		{
			if (!Profiler.enabled)
			{
				this.StartCaptureMultipleFiles();
			}
			else
			{
				this.StopCapture();
			}
		}

		private void StartCaptureMultipleFiles()
		{
			if (!Profiler.enabled)
			{
				this.StopAllCoroutines();
				this.StartCoroutine(this.SaveProfilerDataCoroutine_MultipleFiles(this.SampleName));

				this.infoMessage = "Capture started (multiple files)";
				this.EditorSetDirty();
			}
		}

		/// <summary>
		/// Coroutines stop before profiling does; a still-running capture coroutine would otherwise
		/// switch Profiler.enabled back on at its next frame.
		/// </summary>
		private void StopCapture()
		{
			this.StopAllCoroutines();
			this.StopProfiling();

			this.infoMessage = "Capture stopped";
			this.EditorSetDirty();
		}

		IEnumerator SaveProfilerDataCoroutine_SingleFile(string sampleName = "", uint frameCount = 300)
		{
			// A profiler file can track up to 300 Frames (about 5 sec at 60 fps, 10 sec at 30 fps).
			// The current implementation of the profiler crashes if you profile more than 300 frames
			frameCount = (frameCount > MaxProfilerFrameCount) ? MaxProfilerFrameCount : frameCount;
			
			// An empty name adds nothing; "Boss" becomes "_Boss".
			sampleName = (sampleName == string.Empty) ? string.Empty : "_" + sampleName;

			var currentDate = System.DateTime.Now;

			if (!Directory.Exists(this.logDirectory))
			{
				Directory.CreateDirectory(this.logDirectory);
			}

			// Date parts are not zero-padded, so month 3 gives "_3_" and not "_03_".
			var filepath = this.logDirectory + "/" + "profilerLog_" +
								currentDate.Year + "_" + currentDate.Month + "_" + currentDate.Day +
								"_" + currentDate.Hour + "_" + currentDate.Minute + "_" + currentDate.Second + "_" + currentDate.Millisecond +
								sampleName + ".uprof";
			
			// "_1" is appended until the name is free, so repeated clashes give "_1_1", "_1_1_1"
			// and so on.
			while (File.Exists(filepath))
			{
				filepath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filepath), System.IO.Path.GetFileNameWithoutExtension(filepath) + "_1" + System.IO.Path.GetExtension(filepath));
			}
			
			this.StartProfiling(filepath);
			
			for (uint i = 0; i < frameCount; ++i)
			{
				yield return new WaitForEndOfFrame();

				// Because of this, something outside that turns the profiler off does not end the
				// capture; only StopCapture or destroying the object does.
				if (!Profiler.enabled)
				{
					Profiler.enabled = true; // reset profiler (just in case of Out of memory exception)
				}
			}
			
			this.StopProfiling();

			this.infoMessage = "Capture finished (single file)";
			this.EditorSetDirty();
		}

		IEnumerator SaveProfilerDataCoroutine_MultipleFiles(string sampleName = "")
		{
			sampleName = (sampleName == string.Empty) ? string.Empty : "_" + sampleName;
			
			// The timestamp is taken once, so all files in a sequence share it and differ only by
			// their "#index".
			var currentDate = System.DateTime.Now;

			if (!Directory.Exists(this.logDirectory))
			{
				Directory.CreateDirectory(this.logDirectory);
			}

			var filepath = string.Empty;
			
			// Loop until user toggle capture off or max file count (if max count > 0)
			for (uint fileCount = 0; (fileCount < this.MaxProfilerSequenceFileCount) || (this.MaxProfilerSequenceFileCount == 0); ++fileCount)
			{
				// Names run "..._Boss#0.uprof", "..._Boss#1.uprof" and so on, and each gets the
				// same "_1" clash handling.
				filepath = this.logDirectory + "/" + "profilerLog_" +
								currentDate.Year + "_" + currentDate.Month + "_" + currentDate.Day +
								"_" + currentDate.Hour + "_" + currentDate.Minute + "_" + currentDate.Second + "_" + currentDate.Millisecond +
								sampleName + "#" + fileCount +
								".uprof";

				while (File.Exists(filepath))
				{
					filepath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filepath), System.IO.Path.GetFileNameWithoutExtension(filepath) + "_1" + System.IO.Path.GetExtension(filepath));
				}

				// Profiling stays on between files; this call only redirects logFile to the next
				// path.
				this.StartProfiling(filepath);

				// A profiler file can track up to 300 Frames (about 5 sec at 60 fps, 10 sec at 30 fps).
				// The current implementation of the profiler crashes if you profile more than 300 frames
				for (uint i = 0; i < MaxProfilerFrameCount; ++i)
				{
					yield return new WaitForEndOfFrame();

					if (!Profiler.enabled)
					{
						Profiler.enabled = true; // reset profiler (just in case of Out of memory exception)
					}
				}
			}
			
			// This is reached only when the file limit is above 0 and has been hit. With a limit
			// of 0 the loop ends only through StopCapture or destruction of the object.
			this.StopProfiling();

			this.infoMessage = "Capture finished (multiple file)";
			this.EditorSetDirty();
		}

		/// <summary>
		/// StopProfiling undoes all three settings.
		/// </summary>
		private void StartProfiling(string filepath)
		{
			Profiler.logFile = filepath;
			Profiler.enableBinaryLog = true;
			Profiler.enabled = true;
		}

		private void StopProfiling()
		{
			Profiler.logFile = string.Empty;
			Profiler.enableBinaryLog = false;
			Profiler.enabled = false;
		}

		private void EditorSetDirty()
		{
		}

		// --------------------------------------------------------
		private static UnityProfilerDataSaver instance = null;

		/// <summary>
		/// Holds a status text that is set at every start, stop and finish.
		/// </summary>
		string infoMessage = string.Empty;
		/// <summary>
		/// Stays empty until Start runs.
		/// </summary>
		string logDirectory = string.Empty;
	}
}
