/*
 * Base class for a timed camera effect that the owner runs between a start and an end time. Start
 * resets the wanted offsets and sets Running, and each Update resets them to identity rotation and
 * zero position, then stops the alteration once the current time leaves the window; subclasses
 * override these to produce their own offsets. Alterations order by their definition's priority
 * through CompareTo.
 */
using UnityEngine;

public abstract class CameraAlteration : System.IDisposable, System.IComparable<CameraAlteration>
{
    public enum State
    {
        Running,
        Ending,
        Finished,
        // The damping, shake and controller code name the running state so.
        Initializing = Running,
    };

    protected bool disposed = false;

    protected double endTime;

    protected double startTime;

    public CameraAlteration(CameraAlterationDefinition definition)
    {
        // A new alteration is Finished until Start is called.
        this.StateCurrent = CameraAlteration.State.Finished;
        this.Definition = definition;
    }

    public CameraAlterationDefinition Definition { get; protected set; }

    public CameraAlteration.State StateCurrent { get; protected set; }

    public Vector3 CameraPositionTransformationWanted { get; protected set; }

    public Quaternion CameraRotationTransformationWanted { get; protected set; }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public virtual void Start(double startTime, double endTime, CameraParameters cameraParameters)
    {
        this.CameraRotationTransformationWanted = Quaternion.identity;
        this.CameraPositionTransformationWanted = Vector3.zero;
        this.SetStateCurrent(CameraAlteration.State.Running);
        this.endTime = endTime;
        this.startTime = startTime;
    }

    public virtual void Stop(bool instant)
    {
        this.SetStateCurrent(CameraAlteration.State.Finished);
    }

    public virtual void Update(double currentTime, CameraParameters cameraParameters)
    {
        this.CameraRotationTransformationWanted = Quaternion.identity;
        this.CameraPositionTransformationWanted = Vector3.zero;

        // The window is half-open: with startTime 10 and endTime 12, time 11.9 keeps it running
        // while 12 stops it, and so does any time before 10.
        if (this.StateCurrent == CameraAlteration.State.Running &&
            (currentTime < this.startTime || currentTime >= this.endTime))
        {
            this.Stop(false);
        }
    }

    /// <summary>
    /// Sorting a list of alterations with this comparison puts lower Priority values first.
    /// </summary>
    public int CompareTo(CameraAlteration other)
    {
        return this.Definition.Priority.CompareTo(other.Definition.Priority);
    }

    protected void SetStateCurrent(CameraAlteration.State state)
    {
        this.StateCurrent = state;
    }

    /// <summary>
    /// The first Dispose(true) sets disposed and later calls return early; a call with disposing
    /// false leaves the flag unset.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed == true)
        {
            return;
        }

        if (disposing == true)
        {
            this.disposed = true;
        }
    }
}
