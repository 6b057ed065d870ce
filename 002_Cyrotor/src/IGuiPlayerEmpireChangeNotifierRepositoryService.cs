using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// The GUI's player-empire notifiers as a repository: each registered notifier is handed the active
/// player's empire when a game starts, when the active player changes, and null when the game is released.
/// </summary>
public interface IGuiPlayerEmpireChangeNotifierRepositoryService : IService, IRepositoryService<GuiPlayerEmpireChangeNotifier>, IEnumerable<GuiPlayerEmpireChangeNotifier>, IEnumerable
{
}
