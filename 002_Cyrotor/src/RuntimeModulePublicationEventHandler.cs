/*
 * Delegate that receives a RuntimeModuleEx and returns a bool.
 */
using Cyrotor.Unity.Runtime;

public delegate bool RuntimeModulePublicationEventHandler(RuntimeModuleEx runtimeModule);
