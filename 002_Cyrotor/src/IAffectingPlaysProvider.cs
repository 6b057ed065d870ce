/*
 * Exposes the names of the affecting plays as a mutable list of strings.
 */
using System.Collections.Generic;
public interface IAffectingPlaysProvider
{
	List<string> AffectingPlayNames { get; }
}
