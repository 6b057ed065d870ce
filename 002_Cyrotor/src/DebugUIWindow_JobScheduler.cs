/*
 * Shows a debug window that monitors the job scheduler service. BuildContext only needs to find
 * IJobSchedulerService. Each GUI pass draws a header of thread counts, then one scrollable row for
 * each entry of JobStatus, reading the list again every frame. A row shows the job state and the
 * job's runtime type name, plus debug text when the job implements IJobDebugInfo.
 */
using Cyrotor.AI.Common.Threading;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DebugUIWindow_JobScheduler : DebugUIWindow_Draggable
{
    private IJobSchedulerService jobSchedulerService;
    /// <summary>
    /// Kept across frames so the scroll offset survives each redraw.
    /// </summary>
    private Vector2 scrollPosition;

    /// <summary>
    /// Constructor
    /// </summary>
    public DebugUIWindow_JobScheduler()
    {
    }

    #region DebugUIWindow_Data impl

    /// <summary>
    /// Attempt to build the context.
    /// </summary>
    /// <returns>True if the context was built, false otherwise.</returns>
    public override bool BuildContext()
    {
        if (!base.BuildContext()) return false;

        this.jobSchedulerService = Cyrotor.Unity.Framework.Services.GetService<IJobSchedulerService>();
        if (this.jobSchedulerService == null) return false;

        return true;
    }

    #endregion DebugUIWindow_Data impl

    #region DebugUIWindow impl

    /// <summary>
    /// Awake call from Unity
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(500f, 200f);
    }

    /// <summary>
    /// Render the window contents.
    /// </summary>
    protected override void RenderWindowBody()
    {
        RenderInfo();

        var jobStatus = this.jobSchedulerService.JobStatus;
        // BeginScrollView returns the offset after user scrolling; storing it back is what makes
        // scrolling stick.
        this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition);
        for (int i = 0; i < jobStatus.Count; i++)
        {
            this.RenderJob(jobStatus[i]);
        }
        GUILayout.EndScrollView();
    }

    #endregion DebugUIWindow impl

    #region Misc

    private void RenderInfo()
    {
        GUILayout.BeginHorizontal();
        // For example, 3 active threads with limits 1 and 8 render "Active Threads: <b>3</b> (1 -
        // 8)".
        GUILayout.Label(string.Format("Active Threads: <b>{0}</b> ({1} - {2})", this.jobSchedulerService.NumberOfActiveThreads, this.jobSchedulerService.MinimumNumberOfThread, this.jobSchedulerService.MaximumNumberOfThread));
        GUILayout.Label(string.Format("Waiting Threads: <b>{0}</b>", this.jobSchedulerService.NumberOfWaitingThread));
        GUILayout.EndHorizontal();
    }

    private void RenderJob(JobStatus jobStatus)
    {
        // An entry without a job shows "null" rather than throwing on GetType.
        string jobTypeInfo = (jobStatus.Job != null) ? jobStatus.Job.GetType().ToString() : "null";
        var jobDebugInfo = jobStatus.Job as IJobDebugInfo;
        // Only non-empty debug text is appended, giving for example "Some.Namespace.SomeJob (extra
        // info)"; jobs that do not implement the interface show the type name alone.
        if (jobDebugInfo != null && !string.IsNullOrEmpty(jobDebugInfo.DebugInfoString))
        {
            jobTypeInfo += " (" + jobDebugInfo.DebugInfoString + ")";
        }

        GUILayout.BeginHorizontal();
        // The fixed widths of 80 and 400 keep the state and type columns aligned across rows
        // inside the 500-wide window.
        GUILayout.Label(jobStatus.CurrentJobState.ToString(), GUILayout.Width(80));
        GUILayout.Label(jobTypeInfo, GUILayout.Width(400));
        GUILayout.EndHorizontal();
    }

    #endregion Misc
}
