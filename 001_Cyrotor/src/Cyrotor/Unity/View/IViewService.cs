namespace Cyrotor.Unity.View
{
	using System;

	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Switches between the registered views, one change a frame, with a history to go back.
	/// </summary>
	public interface IViewService : IService
	{
		IView CurrentView { get; }

		IView LastView { get; }

		IView PendingView { get; }

		void BackupView();

		IView FindByType(Type type);

		void Flush();

		void PostViewChange(Type viewType, params object[] parameters);

		bool PostViewChangeBack();

		bool PostViewChangeBack(Type viewType, params object[] parameters);
	}
}
