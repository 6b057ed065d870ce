/*
 * Callback that receives the previous and the new focused planet index.
 */
using System;

public delegate void DiscoveryRendererServiceOnFocusedPlanetIndexChange(Int32 previousIndex, Int32 newIndex);
