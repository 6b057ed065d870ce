/*
 * A debug window showing the G2G user profile. BuildContext copies G2GAuth.Instance.Info the first
 * time it is available, and RenderWindowBody prints the name, role, level, score, post counts,
 * e-mail and account dates. Once cached, the profile is not read again.
 */
using UnityEngine;

public class DebugUIWindow_G2GProfile : DebugUIWindow_Draggable
{
    private G2GAuth.UserInfo profile;

    public override bool BuildContext()
    {
        if (!base.BuildContext())
        {
            return false;
        }

        if (this.profile == null && G2GAuth.Instance != null)
        {
            this.profile = G2GAuth.Instance.Info;
        }

        // The context fails while no profile has been obtained, and succeeds from then on because
        // the cached profile is kept.
        return this.profile != null;
    }

    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(350f, 175f);
    }

    protected override void RenderWindowBody()
    {
        if (this.profile == null)
        {
            return;
        }

        GUI.skin = DebugUIController.ContentSkin;
        GUILayout.Label(this.profile.Username, "ProfileName");
        GUILayout.Label(string.Format("{0} | Level {1} | {2} Points", this.profile.Role, this.profile.Level, this.profile.G2GScore));
        GUILayout.Label(string.Format("{0} Threads| {1} Ideas | {2} Bugs", this.profile.ThreadCount, this.profile.IdeaCount, this.profile.BugCount));
        this.PrintKeyValuePair("E-Mail", this.profile.EMail);
        this.PrintKeyValuePair("Creation", this.profile.CreatedAt.ToLongDateString());
        this.PrintKeyValuePair("Last Update", this.profile.UpdatedAt.ToLongDateString());
        GUI.skin = null;
    }

    /// <summary>
    /// Draws a 100-wide key label with the value next to it on one row.
    /// </summary>
    private void PrintKeyValuePair(string key, string value)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(key, new GUILayoutOption[]
        {
            GUILayout.Width(100f)
        });
        GUILayout.Label(value);
        GUILayout.EndHorizontal();
    }
}
