/*
 * Ties an ancillary component to a Game. Ignite runs the base ignition once, then keeps the
 * service container as the Game and records an InvalidCast error if the container is not one. The
 * load, galaxy, save and serialization hooks are empty virtuals that subclasses can override.
 * Releasing clears the Game reference after the base release.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class GameAncillary : Ancillary
{
  public Game Game { get; private set; }

  public override System.Collections.IEnumerator Ignite(IServiceContainer serviceContainer)
  {    
    // A second Ignite call becomes a no-op.
    if(HasBeenIgnited)
    {
      yield break;
    }

    yield return base.Ignite(serviceContainer);
    // Checked again so Game is set only when base ignition left the ancillary ignited.
    if(HasBeenIgnited)
    {
      // The as cast yields null instead of throwing when the container is not a Game.
      Game = serviceContainer as Game;
      if(Game == null)
      {
        SetLastError(Error.InvalidCast, "Cannot cast the service container into a game interface.");
      }
    }
  }

  public virtual System.Collections.IEnumerator Load(Archive archive)
  {
    yield break;
  }

  public virtual System.Collections.IEnumerator LoadGame(Game game)
  {
    yield break;
  }

  public virtual System.Collections.IEnumerator OnGalaxyLoaded(Galaxy galaxy)
  {
    yield break;
  }

  public virtual void Save(IArchiveJobData archiveJobData)
  {
  }

  public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
  }

  public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
  {
  }

  protected override void Releasing()
  {
    base.Releasing();
    Game = null;
  }
}
