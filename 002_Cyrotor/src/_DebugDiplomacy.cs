/*
 * Posts a debug war order from the first empire's server controller, setting empires 0 and 1 as
 * attackers and 2 and 3 as defenders.
 */
using Cyrotor.Unity.Game.Orders;
using System;

public class _DebugDiplomacy
{
    #region WAR SECTION

    public static void CreateWar(Empire[] empires)
    {
        // Needs at least four entries in empires; the collection initializers add to the order's
        // existing descriptor lists.
        empires[0].PlayerControllers.Server.PostOrder(
            new OrderCreateWarInstance
            {
                AttackerEmpireDescriptors =
                {
                    new WarEmpireDescriptor(empires[0].Index),
                    new WarEmpireDescriptor(empires[1].Index)
                },
                DefenderEmpireDescriptors =
                {
                    new WarEmpireDescriptor(empires[2].Index),
                    new WarEmpireDescriptor(empires[3].Index)
                }
            });
    }

    #endregion
}
