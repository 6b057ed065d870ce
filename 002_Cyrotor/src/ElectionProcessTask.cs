/*
 * Base class for election tasks. Execute checks the definition's prerequisites against the
 * process's simulation context and, when they fail, marks the run as failed through SetError.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class ElectionProcessTask : IDisposable
{
    public ElectionProcessTask(ElectionProcessTaskDefinition taskDefinition)
    {
        this.TaskDefinition = taskDefinition;
    }

    public ElectionProcessTaskDefinition TaskDefinition { get; private set; }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Subclasses yield this first and then test Succeed before doing their own work.
    /// </summary>
    public virtual IEnumerator Execute(ElectionProcess electionContext)
    {
        if (!PrerequisiteHelper.CheckPrerequisites(electionContext.SimulationContext, this.TaskDefinition))
        {
            Diagnostics.LogWarning("The task {0} cannot be executed because the given context does not match its prerequisites", new object[]
            {
                this.GetType()
            });
            electionContext.SetError();
        }
        yield break;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposed && disposing)
        {
            this.TaskDefinition = null;
        }
    }

    protected bool disposed;
}
