using System.Collections.Generic;
using System.Linq;
using Cyrotor.AI.Common.Http;
using Cyrotor.AI.Common.Routing;
using Cyrotor.Unity.Framework;

/// <summary>
/// The routes the URI service answers (UriManager fills its root segment from this class): the
/// running game, and the datatable elements of an element type the AI names.
/// </summary>
public static class RestSegmentMethods
{
	[Rest("/game", HttpMethod.GET)]
	public static IEnumerable<object> GetGame()
	{
		Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			yield return gameService.Game;
		}
	}

	/// <summary>
	/// The element types the AI asks for: "law", "technology" and "constructibles"; any other
	/// type has no elements.
	/// </summary>
	[Rest("/datatable/{elementType}", HttpMethod.GET)]
	public static IEnumerable<object> GetElements(string elementType)
	{
		switch (elementType)
		{
			case "law":
				return RestSegmentMethods.GetElements<LawDefinition>();
			case "technology":
				return RestSegmentMethods.GetElements<TechnologyDefinition>();
			case "constructibles":
				return RestSegmentMethods.GetElements<ConstructibleElement>();
		}

		Cyrotor.Diagnostics.LogWarning("No datatable holds the element type '{0}'.", elementType);
		return Enumerable.Empty<object>();
	}

	private static IEnumerable<object> GetElements<T>() where T : Cyrotor.Unity.Framework.IDatatableElement
	{
		IDatabase<T> database = Databases.GetDatabase<T>(false);
		return (database == null) ? Enumerable.Empty<object>() : database.GetValues().Cast<object>();
	}
}
