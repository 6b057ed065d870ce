/*
 * Turns a game object's transform into an audio listener. Start waits for the audio management
 * service, registers this object and gets a listener id. Update sends position and orientation to
 * the service only when the transform has changed. LateUpdate keeps the previous position so Speed
 * can be derived, and OnDestroy unregisters only if registration succeeded.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;
using Behaviour = Cyrotor.Unity.Framework.Behaviour;

namespace Cyrotor.Unity.Audio
{
	using Time = UnityEngine.Time;
	[AddComponentMenu("Cyrotor/AudioReceiver")]
	public class AudioReceiver : Cyrotor.Unity.Framework.Behaviour
	{
		[SerializeField]
		private Listeners listenerFlag = Listeners.Listener0;
		private IAudioManagmentService audioManagmentService;
		private Vector3 lastPosition;
		public Listeners Listener
		{
			get
			{
				return this.listenerFlag;
			}
		}
		public uint ListenerId
		{
			get;
			private set;
		}
		public bool Initialized
		{
			get;
			private set;
		}
		public Vector3 Position
		{
			get;
			private set;
		}
		public Vector3 Speed
		{
			get
			{
				// Per-frame velocity: moving from (0,0,0) to (0,0,1) with a deltaTime of 0.02
				// gives (0,0,50). LateUpdate copies Position into lastPosition, so this is nonzero
				// only when read after Update and before LateUpdate in the same frame.
				return (this.Position - this.lastPosition) / Time.deltaTime;
			}
		}
		public Vector3 Up
		{
			get;
			private set;
		}
		public Vector3 Forward
		{
			get;
			private set;
		}
		protected override IEnumerator Start()
		{
			yield return base.StartCoroutine(base.Start());
			this.audioManagmentService = Services.GetService<IAudioManagmentService>();
			// The service may not be registered yet, so the lookup is retried once per frame until
			// it succeeds.
			while (this.audioManagmentService == null)
			{
				yield return null;
				this.audioManagmentService = Services.GetService<IAudioManagmentService>();
			}
			this.ListenerId = this.audioManagmentService.RegisterListener(this);
			// uint.MaxValue marks a refused registration, and it is what the null manager returns.
			// The receiver then stays uninitialized, and OnDestroy will not unregister it.
			if (this.ListenerId == 4294967295u)
			{
				yield break;
			}
			this.Initialized = true;
			Audio.Log("Audio receiver #{0} has been initialized.", new object[]
			{
				this.ListenerId
			});
			yield break;
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (this.Initialized)
			{
				this.audioManagmentService.UnRegisterListener(this);
			}
			this.Initialized = false;
		}
		private void Update()
		{
			if (this.audioManagmentService == null)
			{
				return;
			}
			Transform transform = base.transform;
			if (this.Position == transform.position && this.Forward == transform.forward && this.Up == transform.up)
			{
				return;
			}
			this.Position = transform.position;
			this.Forward = transform.forward;
			this.Up = transform.up;
			this.audioManagmentService.SetListenerPosition(this.ListenerId, this.Position, this.Forward, this.Up);
		}
		private void LateUpdate()
		{
			this.lastPosition = this.Position;
		}
	}
}
