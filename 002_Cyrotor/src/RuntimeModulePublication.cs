/*
 * Event argument types for publishing runtime modules. The progress and submitted args each carry
 * the publication task. The submission-failed args extend the submitted args and add the
 * Steamworks result code.
 */
using System;

public class RuntimeModulePublicationProgressEventArgs : EventArgs
{
	public RuntimeModulePublicationProgressEventArgs(IRuntimeModulePublicationTask runtimeModulePublicationTask)
	{
		RuntimeModulePublicationTask = runtimeModulePublicationTask;
	}

	public IRuntimeModulePublicationTask RuntimeModulePublicationTask { get; private set; }
}

public class RuntimeModulePublicationSubmitedEventArgs : EventArgs
{
	public RuntimeModulePublicationSubmitedEventArgs(IRuntimeModulePublicationTask runtimeModulePublicationTask)
	{
		RuntimeModulePublicationTask = runtimeModulePublicationTask;
	}

	public IRuntimeModulePublicationTask RuntimeModulePublicationTask { get; private set; }
}

/// <summary>
/// Because this derives from the submitted args, a handler typed for submissions can also be given
/// a failure; it must test for this subtype to read Result.
/// </summary>
public class RuntimeModulePublicationSubmitionFailedEventArgs : RuntimeModulePublicationSubmitedEventArgs
{
	public RuntimeModulePublicationSubmitionFailedEventArgs(Cyrotor.Interop.Steamworks.EResult result, IRuntimeModulePublicationTask runtimeModulePublicationTask) : base(runtimeModulePublicationTask)
	{
		Result = result;
	}

	public Cyrotor.Interop.Steamworks.EResult Result { get; private set; }
}
