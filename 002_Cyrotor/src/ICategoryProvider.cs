/*
 * Exposes a category and a subcategory as StaticStrings.
 */
using Cyrotor;
public interface ICategoryProvider
{
	StaticString Category { get; }

	StaticString SubCategory { get; }
}
