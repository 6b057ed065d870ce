namespace Cyrotor.Unity.View
{
	using System.Collections;

	/// <summary>
	/// A view that the view service activates, focuses and switches between.
	/// </summary>
	public interface IView
	{
		ICameraController CameraController { get; }

		int CullingMask { get; }

		bool HasBeenLoaded { get; }

		bool IsActive { get; }

		bool IsFocused { get; }

		StaticString LayerMaskName { get; }

		object[] Parameters { get; }

		bool Static { get; }

		IEnumerator ActivateAsync(bool active, params object[] parameters);

		void Focus(bool focused);

		IEnumerator ReactivateAsync(params object[] parameters);
	}
}
