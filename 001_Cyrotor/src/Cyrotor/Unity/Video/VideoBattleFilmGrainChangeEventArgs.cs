/*
 * Snapshots the battle film grain setting as a bool when the event args are created. The value is
 * read back from the application registry rather than passed in, so it reflects whatever was
 * stored at the moment the event is raised.
 */
using System;


namespace Cyrotor.Unity.Video
{
    public class VideoBattleFilmGrainChangeEventArgs : EventArgs
    {
        #region Constructors

        public VideoBattleFilmGrainChangeEventArgs()
        {
            string strBattleFilmGrain = Cyrotor.Unity.Framework.Application.Registry.GetValue(VideoManager.Registers.BattleFilmGrain);
            // Only the exact, case-sensitive string "True" enables the flag; a missing key, "true"
            // or any other text yields false.
            if (strBattleFilmGrain == "True")
            {
                this.BattleFilmGrainEnabled = true;
            }
            else // if BattleFilmGrain is equal to false or if the registry key is invalid
            {
                this.BattleFilmGrainEnabled = false;
            }
        }

        #endregion

        #region Public properties

        public bool BattleFilmGrainEnabled { get; private set; }

        #endregion
    }
}
