/*
 * Creates one game at a time from GamePrefab, tears it down, and registers itself as IGameService.
 * CreateGame checks state and starts CreateGameAsync as a Unity coroutine. OnCreateGameAsync
 * instantiates the prefab under this manager, finds its Game component and awaits Game.Ignite;
 * after that, CreateGameComplete and GameChange(Created) are raised. A failure in that coroutine
 * reaches the exception handler, which records the error, reports it through CreateGameComplete
 * and releases whatever was built. ReleaseGame raises Releasing, releases the game, destroys its
 * object, raises Released and clears both references.
 */
namespace Cyrotor.Unity.Game
{
    using System;
    using System.Collections;

    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation;

    using UnityEngine;

    public class GameManager : Manager, IGameService
    {
        #region Public Fields

        public GameObject GamePrefab;

        #endregion

        #region Private Fields

        /// <summary>
        /// The instantiated prefab root. It is set before the Game component is found, so it can be
        /// non-null while game is still null.
        /// </summary>
        private GameObject currentGame;

        private Game game;

        private bool isReleasing;

        #endregion
        
        #region Constructor

        public GameManager()
        {
        }

        #endregion

        #region Public events

        public event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

        public event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

        public event EventHandler<GameChangeEventArgs> GameChange;

        #endregion

        #region Public properties

        public IGame Game
        {
            get { return this.game; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Binds this manager as the game service.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            Services.AddService<IGameService>(this);
        }

        public void CreateGame()
        {
            // Either field counts, so a creation still in progress also blocks a second one.
            if (this.Game != null || this.currentGame != null)
            {
                throw new System.InvalidOperationException("The game has already been created; consider releasing the current game first.");
            }

            if (this.GamePrefab == null)
            {
                throw new System.InvalidOperationException("The game prefab has not been set; the game cannot be created nor loaded.");
            }

            UnityCoroutine.StartCoroutine(this, this.CreateGameAsync(), this.CreateGameAsync_CoroutineExceptionHandler);
        }

        public void ReleaseGame()
        {
            // Reentrancy guard: a GameChange handler or the error handler that calls ReleaseGame
            // during a release returns here at once.
            if (this.isReleasing)
            {
                return;
            }

            this.isReleasing = true;

            if (this.game != null || this.currentGame != null)
            {
                Diagnostics.Log(Diagnostics.Flags.Gameplay, "Releasing game");

                this.OnGameChange(new GameChangeEventArgs(GameChangeAction.Releasing, this.game));

                if (this.game != null)
                {
                    this.game.Release();
                }

                if (this.currentGame != null)
                {
                    // DestroyImmediate runs Game.OnDestroy immediately, which disposes the game
                    // after it has been released above.
                    UnityEngine.Object.DestroyImmediate(this.currentGame);
                }

                // Released handlers still receive the game reference; the fields are cleared only
                // afterwards.
                this.OnGameChange(new GameChangeEventArgs(GameChangeAction.Released, this.game));

                this.game = null;
                this.currentGame = null;
            }

            this.isReleasing = false;
        }

        #endregion

        #region Protected methods

        protected virtual IEnumerator OnCreateGameAsync()
        {
            // Clears the last error before the attempt; the exception handler sets it to -1 on
            // failure.
            this.SetLastError(0);

            if (this.GamePrefab == null)
            {
                throw new System.Exception("Invalid null game prefab, please set a game prefab on the game manager.");
            }

            this.currentGame = GameObject.Instantiate(this.GamePrefab);

            if (this.currentGame == null)
            {
                throw new System.Exception("Error while instantiating the game prefab; the game object is null.");
            }

            // Parents the game object to the manager in the hierarchy.
            this.currentGame.transform.parent = this.transform;

            // Waits one frame after instantiation before looking up the Game component.
            yield return null;

            Game game = this.currentGame.GetComponentInChildren<Game>();

            if (game == null)
            {
                throw new System.Exception("Invalid null game behavior. The game prefab does not contain a game behavior.");
            }

            this.game = game;

            yield return this.game.Ignite();
        }

        protected virtual void OnGameChange(GameChangeEventArgs e)
        {
            if (this.GameChange != null)
            {
                this.GameChange(this, e);
            }
        }

        #endregion
        
        #region Private Methods

        private IEnumerator CreateGameAsync()
        {
            yield return this.OnCreateGameAsync();

            // ReleaseGame may have run while creation was pending; in that case no completion or
            // Created event is raised.
            if (this.Game == null)
            {
                Diagnostics.LogWarning("Game is null (probably being released), exiting CreateGameAsync...");
                yield break;
            }

            this.OnCreateGameComplete(new CreateGameCompleteEventArgs(this.game, null));
            this.OnGameChange(new GameChangeEventArgs(GameChangeAction.Created, this.game));
        }

        private void CreateGameAsync_CoroutineExceptionHandler(object sender, CoroutineExceptionEventArgs args)
        {
            // Failure path: the event args carry only the exception, so Game in the event is null.
            // ReleaseGame then removes any partially created object.
            this.SetLastError(-1, args.Exception.ToString());
            this.OnCreateGameComplete(new CreateGameCompleteEventArgs(args.Exception));
            this.ReleaseGame();
            return;
        }

        private void OnCreateGameComplete(CreateGameCompleteEventArgs e)
        {
            if (this.CreateGameComplete != null)
            {
                this.CreateGameComplete(this, e);
            }
        }

        private void OnCreateGameProgress(CreateGameProgressChangeEventArgs e)
        {
            if (this.CreateGameProgressChange != null)
            {
                this.CreateGameProgressChange(this, e);
            }
        }

        #endregion
    }
}
