/*
 * Runs a query against an Engine and hands back the results as a list of objects.
 */
using System.Collections.Generic;

namespace Cyrotor.Query
{
	public interface IQuery
	{
		List<object> Execute(Engine engine);
	}
}
