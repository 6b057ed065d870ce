/*
 * Holds an empire for a GUI object and, whenever it is set to a different value, sends
 * "OnPlayerEmpireChanged" with the new empire to its game object. Once the base start has
 * finished, it registers itself with the notifier repository service, if one is available, and
 * unregisters from it on destroy, so that service can reach every live notifier.
 */
using System.Collections;

using Cyrotor.Unity.Framework;
using Cyrotor.Extensions;

/// <summary>
/// Notifies its game object when the PlayerEmpire property changes.
/// </summary>
public class GuiPlayerEmpireChangeNotifier : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Private member of the PlayerEmpire property.
    /// </summary>
    private Empire privatePlayerEmpire;



    #region public properties

    /// <summary>
    /// Gets or sets the PlayerEmpire property.
    /// </summary>
    public Empire PlayerEmpire
    {
        get
        {
            return this.privatePlayerEmpire;
        }

        set
        {
            // Assigning the empire it already holds sends nothing; only a real change, including
            // to or from null, triggers the message.
            if (this.privatePlayerEmpire != value)
            {
                this.privatePlayerEmpire = value;
                gameObject.SendMessageNullable<Empire>("OnPlayerEmpireChanged", this.privatePlayerEmpire);
            }
        }
    }

    #endregion

    #region protected methods

    protected override IEnumerator Start()
    {
        yield return base.Start();

        IGuiPlayerEmpireChangeNotifierRepositoryService empireBindableRepositoryService = Services.GetService<IGuiPlayerEmpireChangeNotifierRepositoryService>();
        if (empireBindableRepositoryService != null)
        {
            empireBindableRepositoryService.Register(this);
        }
    }

    protected override void OnDestroy()
    {
        IGuiPlayerEmpireChangeNotifierRepositoryService guiPlayerEmpireChangeNotifierRepositoryService = Services.GetService<IGuiPlayerEmpireChangeNotifierRepositoryService>();
        if (guiPlayerEmpireChangeNotifierRepositoryService != null)
        {
            guiPlayerEmpireChangeNotifierRepositoryService.Unregister(this);
        }
    }

    #endregion
}
