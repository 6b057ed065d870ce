/*
 * Callback that receives an event index and an integer parameter value.
 */
using System;

public delegate void DiscoveryRendererServiceOnEvent(Int32 eventIndex, Int32 paramValue);
