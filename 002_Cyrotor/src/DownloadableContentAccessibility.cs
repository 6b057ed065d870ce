/*
 * Bit flags for downloadable content access; Available (7) combines Installed, Subscribed and
 * Activated.
 */
using System;

[Flags]
public enum DownloadableContentAccessibility
{
	None = 0, 
	Installed = 1, 
	Subscribed = 2, 
	Activated = 4, 
	Available = 7, 
	Shared = 8
}
