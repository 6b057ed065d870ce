/*
 * Parameterless delegate that returns a StaticString.
 */
using Cyrotor;

public delegate StaticString TargetingSortingValue();
