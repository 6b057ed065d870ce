/*
 * A debug login form for G2GAuth. Before any attempt, or after one that ended in Error or
 * BadPassword, it shows username and password fields with a Login button, plus a red message
 * naming the failure. In any other state it shows only the state's name. Login uses the shared
 * G2GAuth.Instance, starts authentication with the entered credentials and then clears the
 * password, and Update hides the window once the state reaches OK.
 */
using UnityEngine;

public class DebugUIWindow_G2GAuth : DebugUIWindow_Draggable
{
    private G2GAuth auth;

    /// <summary>
    /// The username is kept between attempts; ResetForm clears only the password.
    /// </summary>
    private string username = string.Empty;

    private string password = string.Empty;

    protected override void Awake()
    {
        base.Awake();
        this.ResetForm();
        this.size = new Vector2(300f, 85f);
    }

    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;
        // While authentication is in progress or has succeeded, the form is replaced by the name
        // of the state.
        if (this.auth != null && this.auth.State != G2GAuth.AuthState.Error && this.auth.State != G2GAuth.AuthState.BadPassword)
        {
            GUILayout.Label(this.auth.State.ToString());
        }
        else
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Username", new GUILayoutOption[]
            {
                GUILayout.Width(100f)
            });
            this.username = GUILayout.TextField(this.username, new GUILayoutOption[0]);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("Password", new GUILayoutOption[]
            {
                GUILayout.Width(100f)
            });
            this.password = GUILayout.PasswordField(this.password, '*', new GUILayoutOption[0]);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            if (this.auth != null)
            {
                if (this.auth.State == G2GAuth.AuthState.BadPassword)
                {
                    Color previousColor = GUI.color;
                    GUI.color = Color.red;
                    // The message includes the numeric value of the auth state.
                    GUILayout.Label(string.Format("Wrong username or password ({0}).", (int)this.auth.State));
                    GUI.color = previousColor;
                }
                else if (this.auth.State == G2GAuth.AuthState.Error)
                {
                    Color previousColor = GUI.color;
                    GUI.color = Color.red;
                    GUILayout.Label(string.Format("An error occurred ({0}).", (int)this.auth.State));
                    GUI.color = previousColor;
                }
            }
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Login"))
            {
                GUI.FocusControl(null);
                this.Login();
            }
            GUILayout.EndHorizontal();
        }

        GUI.skin = null;
    }

    private void Login()
    {
        // Without an instance nothing happens, and any earlier auth result stays on display.
        if (G2GAuth.Instance != null)
        {
            this.auth = G2GAuth.Instance;
            if (this.auth != null)
            {
                this.auth.StartAuth(this.username, this.password);
                // The password is cleared as soon as authentication starts, so the field is empty
                // if the form appears again.
                this.ResetForm();
            }
        }
    }

    /// <summary>
    /// Runs every frame but acts only while the window is visible. The auth object is kept, so
    /// reopening the window after success shows just the OK state.
    /// </summary>
    private void Update()
    {
        if (this.IsVisible && this.auth != null && this.auth.State == G2GAuth.AuthState.OK)
        {
            DebugUIController.WindowManager.HideWindow<DebugUIWindow_G2GAuth>();
        }
    }

    private void ResetForm()
    {
        this.password = string.Empty;
    }
}
