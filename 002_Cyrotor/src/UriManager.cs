/*
 * Serves object lookups by URI path and holds unit tests for the routing. BindServices builds a
 * RootSegment from the Rest-attributed methods of RestSegmentMethods and registers this manager as
 * IUriService. GetObjects splits a URI string into segments and yields whatever the segment tree
 * returns. The Rest-attributed static methods in this class are fixtures only. The
 * Application-scope tests build their own RootSegment from this class's type, so these routes
 * never reach the registered service.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.AI.Common.Http;
using Cyrotor.AI.Common.Routing;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Test;

public class UriManager : global::Cyrotor.Unity.Framework.Manager, IUriService, IService
{
	/// <summary>
	/// Needs a running game: it checks that "/game", resolved through the registered service,
	/// yields exactly the game service's Game object.
	/// </summary>
	[UnitTestMethod("Application/Uri", TestMethodAttribute.Scope.Game)]
	private static void UnitTest_GetGame()
	{
		WeakReference<IUriService> uriServiceReference = Services.GetServiceWeakRef<IUriService>();
		IEnumerable<object> objects = uriServiceReference.Target.GetObjects("/game");
		Assert.AreEqual(1, objects.Count<object>());

		WeakReference<global::Cyrotor.Unity.Game.IGameService> gameServiceReference = Services.GetServiceWeakRef<global::Cyrotor.Unity.Game.IGameService>();
		Assert.AreEqual(gameServiceReference.Target.Game, objects.FirstOrDefault<object>());
	}

	[UnitTestMethod("Application/Uri", TestMethodAttribute.Scope.Application)]
	private static void UnitTest_RestCaptureSegment()
	{
		RootSegment rootSegment = new RootSegment();
		rootSegment.Populate(typeof(global::UriManager));
		// "/game/empire/major/1" fits both the int-index route and the name route; the test
		// expects the index route's result first.
		IEnumerable<object> enumerable = rootSegment.Get(Uri.ComputeSegments("/game/empire/major/1"));
		Assert.AreEqual("Empire type: major index: 1", enumerable.FirstOrDefault<object>());

		// "marcel" cannot be an int index, so only the string-name route can produce this result.
		enumerable = rootSegment.Get(Uri.ComputeSegments("/game/empire/major/marcel"));
		Assert.AreEqual("Empire type: major name: marcel", enumerable.FirstOrDefault<object>());
	}

	[UnitTestMethod("Application/Uri", TestMethodAttribute.Scope.Application)]
	private static void UnitTest_RestMultipleCaptureSegment()
	{
		RootSegment rootSegment = new RootSegment();
		rootSegment.Populate(typeof(global::UriManager));
		// The last segment "major-empire-toto" is split by the pattern "{type}-empire-{name}" into
		// type "major" and name "toto". A count of 1 confirms that no other route matches.
		IEnumerable<object> enumerable = rootSegment.Get(Uri.ComputeSegments("/game/empire/2/full-name/major-empire-toto"));
		Assert.AreEqual(1, enumerable.Count<object>());
		Assert.AreEqual("Empire type: major index: 2 name: toto", enumerable.FirstOrDefault<object>());
	}
	
	[UnitTestMethod("Application/Uri", TestMethodAttribute.Scope.Application)]
	private static void UnitTest_RestSegmentPriority()
	{
		RootSegment rootSegment = new RootSegment();
		rootSegment.Populate(typeof(global::UriManager));
		// "/test/1" fits both the literal route and the {index} capture; the literal route's
		// result is expected first. "/test/2" fits only the capture.
		IEnumerable<object> enumerable = rootSegment.Get(Uri.ComputeSegments("/test/1"));
		Assert.AreEqual("First one", enumerable.FirstOrDefault<object>());
		enumerable = rootSegment.Get(Uri.ComputeSegments("/test/2"));
		Assert.AreEqual("Index: 2", enumerable.FirstOrDefault<object>());
		// This path also fits "/game/empire/{type}/{index}" with type "game-entity" and index 0,
		// yet the route "/game/{type}/game-entity/0" is expected first.
		enumerable = rootSegment.Get(Uri.ComputeSegments("/game/empire/game-entity/0"));
		Assert.AreEqual("Empire type: empire game entity 0", enumerable.FirstOrDefault<object>());
		// With two segments, only "/game/{property}" applies, with property "empire".
		enumerable = rootSegment.Get(Uri.ComputeSegments("/game/empire"));
		Assert.AreEqual("Game property: empire", enumerable.FirstOrDefault<object>());
	}

	[UnitTestMethod("Application/Uri", TestMethodAttribute.Scope.Application)]
	private static void UnitTest_RestPostSegment()
	{
		RootSegment rootSegment = new RootSegment();
		rootSegment.Populate(typeof(global::UriManager));

		IEnumerable<object> analyzeRequest = null;

		// ContinueAction returns void, so a matched POST can still yield zero results.
		analyzeRequest = rootSegment.Post(Uri.ComputeSegments("/ai-control/continue"), null);
		Assert.AreEqual(0, analyzeRequest.Count<object>());

		// The EditModel passed to Post reaches SetEmpireName as its model argument, next to the
		// index captured from the path.
		analyzeRequest = rootSegment.Post(Uri.ComputeSegments("/game/empire/0/edit"), new EditModel("Toto"));
		Assert.AreEqual(1, analyzeRequest.Count<object>());
		Assert.AreEqual("The name Toto has been set for empire 0.", analyzeRequest.FirstOrDefault<object>());
	}

	/// <summary>
	/// Capture names bind to parameters by name, not by position: {type} fills type and {index}
	/// fills index, although the parameters are declared in reverse order.
	/// </summary>
	[Rest("/game/empire/{type}/{index}", HttpMethod.GET)]
	private static IEnumerable<string> UnitTest_GetEmpireTest(int index, string type)
	{
		yield return string.Format("Empire type: {0} index: {1}", type, index);
		yield break;
	}

	[Rest("/game/{type}/game-entity/0", HttpMethod.GET)]
	private static IEnumerable<string> UnitTest_GetEntity0(string type)
	{
		yield return string.Format("Empire type: {0} game entity 0", type);
		yield break;
	}

	[Rest("/game/empire/{type}/{name}", HttpMethod.GET)]
	private static IEnumerable<string> UnitTest_GetEmpireTest(string type, string name)
	{
		yield return string.Format("Empire type: {0} name: {1}", type, name);
		yield break;
	}

	[Rest("/game/empire/{index}/full-name/{type}-empire-{name}", HttpMethod.GET)]
	private static IEnumerable<string> UnitTest_GetEmpire(int index, string type, string name)
	{
		yield return string.Format("Empire type: {0} index: {1} name: {2}", type, index, name);
		yield break;
	}

	[Rest("/game/{property}", HttpMethod.GET)]
	private static IEnumerable<string> UnitTest_GameProperty(string property)
	{
		yield return string.Format("Game property: {0}", property);
		yield break;
	}

	[Rest("/test/{index}", HttpMethod.GET)]
	private static IEnumerable<string> UnitTest_Test(int index)
	{
		yield return string.Format("Index: {0}", index);
		yield break;
	}

	[Rest("/test/1", HttpMethod.GET)]
	private static IEnumerable<string> UnitTest_Test()
	{
		yield return string.Format("First one");
		yield break;
	}

	[Rest("/ai-control/continue", HttpMethod.POST)]
	private static void ContinueAction()
	{
	}

	[Rest("/game/empire/{index}/edit", HttpMethod.POST)]
	private static IEnumerable<string> SetEmpireName(int index, EditModel model)
	{
		Assert.IsNotNull(model);
		string name = model.Name;
		yield return string.Format("The name {0} has been set for empire {1}.", name, index);
		yield break;
	}

	/// <summary>
	/// Base services are bound first; the tree is built before the registration, so anything
	/// resolving IUriService afterwards finds rootSegment set.
	/// </summary>
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		this.rootSegment = new RootSegment();
		this.rootSegment.Populate(typeof(RestSegmentMethods));
        Services.AddService<IUriService>(this);
	}

	public IEnumerable<object> GetObjects(string uri)
	{
        string[] segments = null;
        // Splits the URI string into path segments before the segment-array overload walks the
        // tree.
        segments = Cyrotor.AI.Common.Routing.Uri.ComputeSegments(uri);
        return GetObjects(segments);
    }

	/// <summary>
	/// This is a lazy iterator, so nothing is resolved until enumeration. An empty segment array
	/// yields nothing, and segments must not be null.
	/// </summary>
	public IEnumerable<object> GetObjects(string[] segments)
	{
		if (segments.Length == 0)
			yield break;

        foreach(var objectFound in this.rootSegment.Get(segments))
        {
            yield return objectFound;
        }
	}

    /// <summary>
    /// The POST body type; routes receive it as an IDataModel parameter, as SetEmpireName does.
    /// </summary>
    private class EditModel : IDataModel
    {
        public EditModel(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }
    }

    private RootSegment rootSegment;
}
