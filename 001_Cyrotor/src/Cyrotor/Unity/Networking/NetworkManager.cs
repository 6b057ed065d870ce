using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

using UnityEngine;

namespace Cyrotor.Unity.Networking
{

	public class NetworkManager : Manager, ITimeSynchronizationService
	{

		#region Fields

		/// <summary>
		/// The float literal widens to double, so the stored value is about 0.2000000030 rather
		/// than exactly 0.2.
		/// </summary>
		public static readonly double TimeSynchronisationInterval = 0.20f; // (seconds)
		/// <summary>
		/// Synchronize loops until the list holds this many samples. Filtering can remove samples,
		/// so it may need more responses than this.
		/// </summary>
		public static readonly int NumberOfTimeSynchronisationSamplesRequired = 10;
		/// <summary>
		/// Before this many samples exist, only the first response changes DeltaTime.
		/// </summary>
		public static readonly int MinimumNumberOfTimeSynchronisationSamplesRequired = 5;

		private UnityCoroutine coroutine;

		private double lastTimeSynchronisationRequestTime;

		private List<TimeSynchronizationSample> timeSynchronizationSamples = new List<TimeSynchronizationSample>();

		private double timeSynchronisationInterval = TimeSynchronisationInterval;

		/// <summary>
		/// Counts every response since Synchronize started, including samples later discarded.
		/// </summary>
		private int totalSamples;

		#endregion

		#region Constructors

		public NetworkManager()
		{
			this.DeltaTime = 0.0d;
			this.FullySynchronized = false;
			this.PartiallySynchronized = false;
		}

		#endregion

		#region Properties defined by ITimeSynchonizationService

		public double DeltaTime
		{
			get;
			private set;
		}

		public bool FullySynchronized
		{
			get;
			private set;
		}

		public bool PartiallySynchronized
		{
			get;
			private set;
		}

		public double SystemTime
		{
			get
			{
				// Ticks are 100-nanosecond units, so dividing by 10,000,000 gives seconds as a
				// double.
				return System.DateTime.Now.Ticks / 10000000.0d;
			}
		}

		public double Time
		{
			get
			{
				// For example, with DeltaTime set to SystemTime at session creation, Time reads 0
				// then and counts seconds from that moment.
				return this.SystemTime - this.DeltaTime;
			}
		}

		#endregion Properties defined by ITimeSynchonizationService

		#region Properties

		protected Cyrotor.Unity.Session.ISessionService SessionService
		{
			get;
			private set;
		}

		protected SteamNetworkingProxy SteamNetworkingProxy
		{
			get;
			private set;
		}

		protected ISteamNetworkingService SteamNetworkingService
		{
			get;
			private set;
		}

		#endregion

		#region Methods to override from Manager

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();

			var steamService = Cyrotor.Unity.Framework.Services.GetService<ISteamService>();
			// Polls once per frame until another component has registered the Steam service.
			while (steamService == null)
			{
				yield return null;
				steamService = Cyrotor.Unity.Framework.Services.GetService<ISteamService>();
			}

			if (steamService.IsSteamRunning == true)
			{
				this.SetLastError(0, "Waiting for service dependencies...");

				// The properties are filled through the callbacks passed to BindService.
				yield return this.BindService<Cyrotor.Unity.Session.ISessionService>((Cyrotor.Unity.Session.ISessionService service) => this.SessionService = service);
				yield return this.BindService<ISteamNetworkingService>((ISteamNetworkingService service) => this.SteamNetworkingService = service);

				this.SteamNetworkingService.RegisterMessageClass<TimeSynchronizationRequestMessage>();
				this.SteamNetworkingService.RegisterMessageClass<TimeSynchronizationResponseMessage>();
				// This proxy is used both to answer requests and to send them from Synchronize.
				this.SteamNetworkingProxy = new SteamNetworkingProxy(SteamAPI.SteamNetworking, false);

				this.SessionService.SessionChange += this.SessionService_SessionChange;

				var steamClientService = Framework.Services.GetService<ISteamClientService>();
				steamClientService.ClientP2PSessionRequest += this.ISteamclientService_P2PSessionRequest;
			}

			// Registered even when Steam is not running; in that case no session handler is
			// attached and the Steam properties stay null.
			Cyrotor.Unity.Framework.Services.AddService<ITimeSynchronizationService>(this);
		}

		#endregion

		private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
		{
			switch (e.Action)
			{
				case SessionChangeAction.Created:
					{
						// A new session zeroes Time at its creation moment.
						this.DeltaTime = this.SystemTime;
						break;
					}
				// A reopened session keeps the current offset and sync state.
				case SessionChangeAction.Reopened:
					break;
				case SessionChangeAction.Opened:
				case SessionChangeAction.OwnerChanged:
					{
						if (e.Action == SessionChangeAction.OwnerChanged)
						{
							Diagnostics.Log(Diagnostics.Flags.Network, "[TimeSyn] OwnerChanged");
						}
						// Stops an earlier run so that two Synchronize loops never feed the same
						// sample list.
						if (this.coroutine != null)
						{
							this.StopAllCoroutines();
							this.coroutine = null;
						}
						this.FullySynchronized = false;
						this.PartiallySynchronized = false;
						switch (e.Session.SessionMode)
						{
							case SessionMode.Single:
								{
									// With no peer to ask, the local clock is the reference, so
									// the session counts as fully synchronized immediately.
									this.DeltaTime = this.SystemTime;
									this.FullySynchronized = true;
									this.PartiallySynchronized = true;
									break;
								}
							case SessionMode.Private:
							case SessionMode.Protected:
							case SessionMode.Public:
								{
									// The subscription is removed again in the Releasing, Released
									// and Closed branch below.
									this.SteamNetworkingService.MessageReceived += this.SteamNetworkingService_MessageReceived;
									this.coroutine = UnityCoroutine.StartCoroutine(this, this.Synchronize(e.Session));
									break;
								}
						}
						break;
					}
				case SessionChangeAction.Releasing:
				case SessionChangeAction.Released:
				case SessionChangeAction.Closed:
					{
						// Stops request handling and any running synchronization, so no more
						// samples arrive after the session ends.
						this.SteamNetworkingService.MessageReceived -= this.SteamNetworkingService_MessageReceived;
						if (this.coroutine != null)
						{
							this.StopAllCoroutines();
							this.coroutine = null;
						}
						this.FullySynchronized = false;
						this.PartiallySynchronized = false;
						break;
					}
			}
		}

		private void SteamNetworkingService_MessageReceived(object sender, SteamNetworkingMessageReceivedEventArgs e)
		{
			switch (e.Message.ID)
			{
				case (short)MessageID.TimeSynchronizationRequest:
					{
						var request = e.Message as TimeSynchronizationRequestMessage;
						if (request != null)
						{
							// Echoes the requester's own send time, so the requester measures the
							// round trip on its own clock while receiving this side's Time.
							var response = new TimeSynchronizationResponseMessage(request.SendTime, this.Time);
							this.SteamNetworkingProxy.SendP2PMessage(e.SteamIDRemote, response, SteamNetworking.EP2PSend.k_EP2PSendUnreliableNoDelay);
						}
						break;
					}
				case (short)MessageID.TimeSynchronizationResponse:
					{
						var response = e.Message as TimeSynchronizationResponseMessage;
						if (response != null)
						{
							// For example, a request sent at local 100.0 whose response arrives at
							// 100.4 gives a latency of 0.2. If ReplyTime was 50.0, then deltaTime
							// = 100.4 - 50.0 - 0.2 = 50.2, and Time at 100.4 reads 50.2, the
							// host's reply time plus the one-way delay.
							double latency = (this.SystemTime - response.SendTime) * 0.5;
							double deltaTime = this.SystemTime - response.ReplyTime - latency;
							this.timeSynchronizationSamples.Add(new TimeSynchronizationSample(latency, deltaTime));
							this.totalSamples++;
							// The first response sets DeltaTime directly. The second to fourth
							// only add samples, leaving that estimate in place until the count
							// reaches the minimum.
							if (this.timeSynchronizationSamples.Count == 1)
							{
								this.DeltaTime = deltaTime;
								this.PartiallySynchronized = true;
								Diagnostics.Log(Diagnostics.Flags.Network, "[TimeSyn] Network time now PARTIALLY synchronized.");
							}
							else if (this.timeSynchronizationSamples.Count >= MinimumNumberOfTimeSynchronisationSamplesRequired)
							{
								// sort based on latency
								this.timeSynchronizationSamples.Sort((TimeSynchronizationSample a, TimeSynchronizationSample b) =>
								{
									return a.Latency.CompareTo(b.Latency);
								});

								// median
								double M = 0.0d;
								if (this.timeSynchronizationSamples.Count % 2 == 0)
								{
									// For example, sorted latencies 0.1, 0.1, 0.2, 0.3, 0.4, 0.9
									// give (0.2 + 0.3) * 0.5 = 0.25.
									M = (this.timeSynchronizationSamples[this.timeSynchronizationSamples.Count / 2 - 1].Latency + this.timeSynchronizationSamples[this.timeSynchronizationSamples.Count / 2].Latency) * 0.5f;
								}
								else
								{
									M = this.timeSynchronizationSamples[this.timeSynchronizationSamples.Count / 2].Latency;
								}

								// standard deviation
								double SD = 0.0d;
								for (int i = 0; i < this.timeSynchronizationSamples.Count; i++)
								{
									double D = (M - this.timeSynchronizationSamples[i].Latency);
									SD += (D * D);
								}
								// Deviations are measured from the median and divided by n - 1.
								// With at least 5 samples this never divides by zero. In the
								// example the squares sum to 0.495, divided by 5 that is 0.099,
								// and the square root gives about 0.315.
								SD /= (this.timeSynchronizationSamples.Count - 1);
								SD = System.Math.Sqrt(SD);

								// discard samples with latency greater than (median + standard deviation)
								deltaTime = 0.0d;
								// i advances only when a sample is kept; RemoveAt shifts the next
								// sample into slot i. In the example the cutoff is 0.25 + 0.315 =
								// 0.565, so the 0.9 sample is removed permanently.
								for (int i = 0; i < this.timeSynchronizationSamples.Count; )
								{
									if (this.timeSynchronizationSamples[i].Latency <= M + SD)
									{
										deltaTime += this.timeSynchronizationSamples[i++].DeltaTime;
									}
									else
									{
										this.timeSynchronizationSamples.RemoveAt(i);
									}
								}

								if (this.timeSynchronizationSamples.Count > 0)
								{
									// DeltaTime becomes the mean offset of the samples that passed
									// the latency cutoff.
									this.DeltaTime = deltaTime / this.timeSynchronizationSamples.Count;
								}
								else
								{
									Diagnostics.LogWarning(Diagnostics.Flags.Network, "[TimeSyn] All samples were discarded.");
								}
							}
						}
						break;
					}
			}
		}

		/// <summary>
		/// This is an iterator, so the null check throws only when the coroutine first advances,
		/// not when Synchronize is called.
		/// </summary>
		private IEnumerator Synchronize(Session.Session session)
		{
			Diagnostics.Log(Diagnostics.Flags.Network, "[TimeSyn] Synchronize.");

			if (session == null)
			{
				throw new ArgumentNullException("session");
			}

			// Until the first response arrives, Time counts seconds from the start of
			// synchronization.
			this.DeltaTime = this.SystemTime;
			this.FullySynchronized = false;
			this.PartiallySynchronized = false;
			this.totalSamples = 0;

			if (session.IsHosting == true)
			{
				this.FullySynchronized = true;
				this.PartiallySynchronized = true;
			}
			else
			{
				var steamMatchMaking = SteamAPI.SteamMatchMaking;
				if (steamMatchMaking != null)
				{
					if (session.SteamIDLobby.IsValid == true)
					{
						var lobbySteamIDOwner = steamMatchMaking.GetLobbyOwner(session.SteamIDLobby);
						if (lobbySteamIDOwner.IsValid == true)
						{
							// Zeroing the interval makes the first loop iteration send a request
							// immediately.
							this.timeSynchronizationSamples.Clear();
							this.lastTimeSynchronisationRequestTime = 0.0d;
							this.timeSynchronisationInterval = 0.0d;

							// try to get enough samples that the network time will be settled
							while (this.timeSynchronizationSamples.Count < NumberOfTimeSynchronisationSamplesRequired)
							{
								if (this.SystemTime - this.lastTimeSynchronisationRequestTime >= this.timeSynchronisationInterval)
								{
									this.lastTimeSynchronisationRequestTime = this.SystemTime;
									// The int overload of Random.Range excludes its maximum, so
									// the next gap is 0.2, 0.4, 0.6 or 0.8 seconds.
									this.timeSynchronisationInterval = NetworkManager.TimeSynchronisationInterval * UnityEngine.Random.Range(1, 5);
									var request = new TimeSynchronizationRequestMessage(this.SystemTime);
									this.SteamNetworkingProxy.SendP2PMessage(lobbySteamIDOwner, request, SteamNetworking.EP2PSend.k_EP2PSendUnreliableNoDelay);
								}
								// Waits one frame. Responses are added to the list by the message
								// handler, which is what ends this loop.
								yield return null;
							}

							this.FullySynchronized = true;
							Diagnostics.Log(Diagnostics.Flags.Network, "[TimeSyn] Network time now FULLY synchronized.");
						}
						else
						{
							Diagnostics.LogError(Diagnostics.Flags.Network, "[TimeSyn] Invalid lobby owner (steamIDLobby: {0}, steamIDLobbyOwner: {1}).", session.SteamIDLobby.ToString(), lobbySteamIDOwner.ToString());
						}
					}
					else
					{
						Diagnostics.LogError(Diagnostics.Flags.Network, "[TimeSyn] Invalid lobby identifier (steamIDLobby: {0}).", session.SteamIDLobby.ToString());
					}
				}
				else
				{
					Diagnostics.LogError(Diagnostics.Flags.Network, "[TimeSyn] Steam matchmaking is null.");
				}
			}

			// Cleared on every exit path, so a later session change has nothing to stop.
			this.coroutine = null;
		}

		#region IP2PSessionRequest Members

		private void ISteamclientService_P2PSessionRequest(object sender, P2PSessionRequestEventArgs e)
		{
			// Accepts every incoming P2P session request without checking the remote ID.
			this.SteamNetworkingProxy.SteamNetworking.AcceptP2PSessionWithUser(e.Message.m_steamIDRemote);
		}

		#endregion

	}
}
