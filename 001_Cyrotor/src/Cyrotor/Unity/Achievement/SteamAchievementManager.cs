/*
 * Connects the achievement manager to Steam user stats and achievements. BindServices runs in
 * order: it binds the Steam service, subscribes to its shutdown event, then registers a native
 * callback for received user stats. Load requests the current stats once; when the callback fires
 * it marks the data as received and calls Load again, so loading can pass through to the base
 * manager. A null steamUserStats field is the shared "Steam unavailable" state: every get, set,
 * clear and store call is skipped, and getters return false or -1.
 */
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Steam;
using UnityEngine;

namespace Cyrotor.Unity.Achievement
{
    public class SteamAchievementManager : NetworkAchievementManager
    {

        public delegate void LoadingFinishedHandler();

        #region Static Variables

        /// <summary>
        /// Holds the delegate given to the native registration call in a static field, so it stays
        /// referenced until the shutdown handler sets it to null.
        /// </summary>
        private static class SteamClientCallbacks
        {

            #region Static Variables

            public static UserStatsReceivedCallback UserStatsReceived;

            #endregion

        }

        #endregion

        #region Instance Variables

        private SteamUserStats steamUserStats;

        private ISteamService steamService;

        #endregion
        public SteamAchievementManager()
        {

        }

        #region Instance Properties

        private Callbacks SteamCallbacks { get; set; }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Registers only when a Steam service is bound and reports Steam as running; otherwise
        /// nothing fires the received callback and the load overrides keep deferring. Errors are
        /// recorded with code -1 and rethrown to whoever iterates this coroutine.
        /// </summary>
        private IEnumerator InitializeSteamCallbacks()
        {
            if (steamService != null && steamService.IsSteamRunning)
            {
                this.SetLastError(0, "Initializing the steam client callbacks...");
                this.SteamCallbacks = new Callbacks();
                SteamClientCallbacks.UserStatsReceived = this.SteamClientCallbacks_UserStatsReceivedCallback;
                try
                {
                    this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterUserStatsReceivedDelegate(SteamClientCallbacks.UserStatsReceived, false));
                }
                catch (DllNotFoundException exception)
                {
                    this.SetLastError(-1, "Exception caught! check with the console log for details.");
                    throw exception;
                }
                catch
                {
                    this.SetLastError(-1);
                    throw;
                }
            }

            yield break;
        }

        /// <summary>
        /// The flag is set before Load runs. Requested is already true at this point, so Load skips
        /// the request and goes straight to base.Load. The LoadAchievements and LoadStatistics
        /// overrides now pass through instead of logging that they are waiting.
        /// </summary>
        private void SteamClientCallbacks_UserStatsReceivedCallback(ref UserStatsReceived message)
        {
            Diagnostics.Log("SteamClientCallbacks_UserStatsReceivedCallback");
            this.SteamStatsAndAchievementsReceived = true;
            this.Load();
            if (this.OnLoadingFinished != null)
            {
                this.OnLoadingFinished();
            }
        }

        public event LoadingFinishedHandler OnLoadingFinished;
        public bool SteamStatsAndAchievementsReceived { get; private set; }

        public bool SteamStatsAndAchievementsRequested { get; private set; }

        #endregion
        /// <summary>
        /// The order matters: InitializeSteam uses steamService without a null check, so the
        /// service must be bound first. Both flags are reset so that binding again issues a fresh
        /// stats request.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            this.SteamStatsAndAchievementsRequested = false;
            this.SteamStatsAndAchievementsReceived = false;

            this.SetLastError(0, "Waiting for service dependencies...");

            yield return this.BindService<ISteamService>((ISteamService service) => this.steamService = service);
            yield return this.InitializeSteam();
            yield return this.InitializeSteamCallbacks();

            yield break;
        }
        /// <summary>
        /// Returns -1 when Steam is unavailable or the lookup fails. A warning is logged only when
        /// the lookup itself fails.
        /// </summary>
        public double GetNetworkGlobalStatisticFloat(StaticString statisticName)
        {
            double stat = -1;
            if (this.steamUserStats != null && !this.steamUserStats.GetGlobalStatF(statisticName, ref stat))
            {
                Diagnostics.LogWarning("Can't get global statistic {0} from Steam", statisticName);
            }

            return stat;
        }

        public long GetNetworkGlobalStatisticInteger(StaticString statisticName)
        {
            long statistic = -1L;
            if (this.steamUserStats != null && !this.steamUserStats.GetGlobalStat(statisticName, ref statistic))
            {
                Diagnostics.LogWarning("Can't get global statistic {0} from Steam", statisticName);
            }

            return statistic;
        }
        /// <summary>
        /// If SteamUserStats is null, the manager is disabled and returns before base.Load, with
        /// Requested still false, so a later call tries again. Example: the first call requests
        /// stats and runs base.Load while Received is false; the callback later calls Load again
        /// with Received true.
        /// </summary>
        public override void Load()
        {
            if (!this.SteamStatsAndAchievementsRequested)
            {
                this.steamUserStats = SteamAPI.SteamUserStats;
                if (this.steamUserStats == null)
                {
                    Diagnostics.LogWarning("Steam achievements are disabled in offline mode.");

                    this.IsDisabled = true;
                    return;
                }

                this.steamUserStats.RequestCurrentStats();
                this.SteamStatsAndAchievementsRequested = true;
            }

            base.Load();
        }
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Returns false both when Steam is unavailable and when the lookup fails, so "locked" and
        /// "unknown" cannot be told apart.
        /// </summary>
        protected override bool GetNetworkAchievement(string achievementName)
        {
            bool isAchievementUnlocked = false;
            if (this.steamUserStats != null && !this.steamUserStats.GetAchievement(achievementName, ref isAchievementUnlocked))
            {
                Diagnostics.LogWarning("Can't get achievement {0} from Steam", achievementName);
            }

            return isAchievementUnlocked;
        }

        /// <summary>
        /// Returns -1 on an unavailable or failed read, as the integer variant also does.
        /// </summary>
        protected override float GetNetworkStatisticFloat(StaticString statisticName)
        {
            float stat = -1;
            if (this.steamUserStats != null && !this.steamUserStats.GetStatF(statisticName, ref stat))
            {
                Diagnostics.LogWarning("Can't get statistic {0} from Steam", statisticName);
            }

            return stat;
        }

        protected override int GetNetworkStatisticInteger(StaticString statisticName)
        {
            int stat = -1;
            if (this.steamUserStats != null && !this.steamUserStats.GetStat(statisticName, ref stat))
            {
                Diagnostics.LogWarning("Can't get statistic {0} from Steam", statisticName);
            }

            return stat;
        }
        /// <summary>
        /// Three states: received data goes to the base loader, a pending request only logs that it
        /// is waiting, and a request never made logs a warning.
        /// </summary>
        protected override void LoadAchievements()
        {
            if (this.SteamStatsAndAchievementsReceived)
            {
                base.LoadAchievements();
            }
            else if (this.SteamStatsAndAchievementsRequested)
            {
                Diagnostics.Log("Waiting for Steam statistics and achievements reception callback...");
            }
            else
            {
                Diagnostics.LogWarning("Steam statistics and achievements haven't been requested yet.");
            }
        }

        protected override void LoadStatistics()
        {
            if (this.SteamStatsAndAchievementsReceived)
            {
                base.LoadStatistics();
            }
            else if (this.SteamStatsAndAchievementsRequested)
            {
                Diagnostics.Log("Waiting for Steam statistics and achievements reception callback...");
            }
            else
            {
                Diagnostics.LogWarning("Steam statistics and achievements haven't been requested yet.");
            }
        }

        /// <summary>
        /// Pushes stats to Steam with StoreStats; nothing is sent while steamUserStats is null.
        /// </summary>
        protected override void NetworkCommit()
        {
            Diagnostics.Log("StoreStats");
            if (this.steamUserStats != null)
            {
                this.steamUserStats.StoreStats();
            }
        }
        /// <summary>
        /// Calls the shutdown handler with itself as sender and null args, so callbacks are unbound
        /// without logging the shutdown message. It then unsubscribes from the real event.
        /// </summary>
        protected override void Releasing()
        {
            this.steamUserStats = null;
            base.Releasing();
            this.SteamService_SteamShutdown(this, null);
            if (this.steamService != null)
            {
                Diagnostics.Log("Steam achievement manager has been released.");
                this.steamService.SteamShutdown -= this.SteamService_SteamShutdown;
            }
        }

        protected override void ResetNetworkStatistics()
        {
            if (this.steamUserStats != null)
            {
                this.steamUserStats.ResetAllStatistics(true);
            }
        }

        protected override void SetNetworkAchievement(string achievementName)
        {
            if (this.steamUserStats != null && !this.steamUserStats.SetAchievement(achievementName))
            {
                Diagnostics.LogWarning("Couldn't set achievement {0} to Steam", achievementName);
            }
        }
        protected override void ClearNetworkAchievement(string achievementName)
        {
            if (this.steamUserStats != null && !this.steamUserStats.ClearAchievement(achievementName))
            {
                Diagnostics.LogWarning("Couldn't clear achievement {0} to Steam", achievementName);
            }
        }


        /// <summary>
        /// Returns false when Steam is unavailable, so callers see the same result as a rejected
        /// write.
        /// </summary>
        protected override bool SetNetworkStatisticFloat(StaticString statisticName, float value)
        {
            if (this.steamUserStats != null)
            {
                return this.steamUserStats.SetStatF(statisticName, value);
            }

            return false;
        }

        protected override bool SetNetworkStatisticInteger(StaticString statisticName, int value)
        {
            if (this.steamUserStats != null)
            {
                return this.steamUserStats.SetStat(statisticName, value);
            }

            return false;
        }

        /// <summary>
        /// Subscribes to shutdown, then yields once so the coroutine takes one frame.
        /// </summary>
        private IEnumerator InitializeSteam()
        {
            this.steamService.SteamShutdown += this.SteamService_SteamShutdown;
            yield return null;
        }

        /// <summary>
        /// Unbinds every native callback and drops both the static delegate and the stats handle,
        /// which turns the getters and setters into no-ops.
        /// </summary>
        private void SteamService_SteamShutdown(object sender, SteamShutdownEventArgs e)
        {
            if (this.SteamCallbacks != null)
            {
                this.SteamCallbacks.UnbindAll();
                this.SteamCallbacks = null;
            }

            SteamClientCallbacks.UserStatsReceived = null;
            this.steamUserStats = null;

            // Logs only for a real shutdown event raised by another sender, not for the call made
            // in Releasing.
            if (ReferenceEquals(sender, this) == false && e != null)
            {
                Diagnostics.Log("Achievements have been disabled due to a Steam shutdown.");
            }
        }
    }
}
