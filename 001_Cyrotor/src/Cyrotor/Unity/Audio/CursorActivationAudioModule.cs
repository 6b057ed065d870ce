/*
 * Plays 2D sounds when the active cursor changes. Load keeps the audio service, waits frame by
 * frame for the cursor service and subscribes to CursorChanged. Release unsubscribes if that
 * service can still be found. On each change, the handler matches the old cursor's type name
 * against the configured entries and posts its deactivate sound, then does the same with the new
 * cursor's activate sound.
 */
using System;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
    public class CursorActivationAudioModule : AudioModule
    {
        /// <summary>
        /// One configured cursor. CursorName is compared with the cursor's short type name, without
        /// a namespace.
        /// </summary>
        [Serializable]
        public class CursorAudioInfo
        {
            [SerializeField]
            public string CursorName;

            [SerializeField]
            public AudioMaterial OnActivateMaterial;

            [SerializeField]
            public AudioMaterial OnDeactivateMaterial;
        }

        [SerializeField]
        private CursorAudioInfo[] cursorAudioInfos = new CursorAudioInfo[0];

        private IAudioService audioService;

        #region AudioModule Members

        public override System.Collections.IEnumerator Load(IAudioService audioService)
        {
            this.audioService = audioService;
            ICursorService cursorService = Services.GetService<ICursorService>();
            // Subscribing needs the cursor service, so IsLoaded stays false until that service
            // exists.
            while (cursorService == null)
            {
                cursorService = Services.GetService<ICursorService>();
                yield return null;
            }
            cursorService.CursorChanged += CursorService_CursorChanged;
            this.IsLoaded = true;
        }

        public override void Release()
        {
            // The CursorChanged subscription is removed before the audio service is cleared.
            ICursorService cursorService = Services.GetService<ICursorService>();
            if (cursorService != null)
            {
                cursorService.CursorChanged -= CursorService_CursorChanged;
            }
            this.audioService = null;
            this.IsLoaded = false;
        }

        #endregion

        #region ICursorService callback

        private void CursorService_CursorChanged(object sender, CursorChangeEventArgs args)
        {
            if (this.cursorAudioInfos == null || this.cursorAudioInfos.Length == 0)
            {
                return;
            }

            // Deactivate runs before activate, so a change from cursor A to cursor B posts A's
            // deactivate sound and then B's activate sound. Either cursor may be null when there
            // is no previous or next cursor.
            if (args.LastCursor != null)
            {
                string lastCursorName = args.LastCursor.GetType().Name;
                for (int i = 0; i < this.cursorAudioInfos.Length; i++)
                {
                    CursorAudioInfo info = this.cursorAudioInfos[i];
                    // Entries with no material for this side are skipped, so a later entry with
                    // the same name can supply it. Only the first match posts.
                    if (info.OnDeactivateMaterial != null && info.CursorName == lastCursorName)
                    {
                        this.audioService.Post2DEvent(info.OnDeactivateMaterial);
                        break;
                    }
                }
            }

            if (args.CurrentCursor != null)
            {
                string currentCursorName = args.CurrentCursor.GetType().Name;
                for (int i = 0; i < this.cursorAudioInfos.Length; i++)
                {
                    CursorAudioInfo info = this.cursorAudioInfos[i];
                    if (info.OnActivateMaterial != null && info.CursorName == currentCursorName)
                    {
                        this.audioService.Post2DEvent(info.OnActivateMaterial);
                        break ;
                    }
                }
            }
        }

        #endregion
    }
}
