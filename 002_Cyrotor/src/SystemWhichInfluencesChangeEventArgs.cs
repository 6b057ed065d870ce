/*
 * Event data naming two colonized star systems in an influence change: the one which influences
 * and the one which is influenced.
 */
using System;

public class SystemWhichInfluencesChangeEventArgs : EventArgs
{
	/// <summary>
	/// Parameters come influenced first, then influences; swapping the arguments swaps the roles
	/// without any error.
	/// </summary>
	public SystemWhichInfluencesChangeEventArgs(ColonizedStarSystem systemWhichInfluenced, ColonizedStarSystem systemWhichInfluences)
	{
      SystemWhichInfluences = systemWhichInfluences;
      SystemWhichInfluenced = systemWhichInfluenced;
	}

	public ColonizedStarSystem SystemWhichInfluenced { get; private set; }
	public ColonizedStarSystem SystemWhichInfluences { get; private set; }
}
