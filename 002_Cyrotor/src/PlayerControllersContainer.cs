/*
 * Holds the client and server player controllers; reading AI returns the server controller.
 */
using Cyrotor.Unity.Framework;

public class PlayerControllersContainer
{
    public PlayerControllersContainer()
    {
    }

    public PlayerController Client { get; set; }

    public PlayerController Server { get; set; }

    public PlayerController AI
    {
        get
        {
            return this.Server;
        }
    }
}
