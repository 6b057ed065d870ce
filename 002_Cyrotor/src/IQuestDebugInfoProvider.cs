/*
 * Debug maps from subcategory name to arrays of eligibility flags and triggering probabilities.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IQuestDebugInfoProvider
{
	Dictionary<StaticString, bool[]> SubcategoriesEligibility { get; }

	Dictionary<StaticString, float[]> SubCategoryTriggeringProbabilities { get; }
}
