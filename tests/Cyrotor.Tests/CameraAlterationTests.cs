/*
 * A damping alteration that starts at 0 with its window ending at 10 makes the camera trail its
 * shot when the shot jumps from x 0 to 10 at time 1; once finished alterations are removed after
 * the window, the shot's own position comes through.
 */
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The camera alterations of the encounter shots: an alteration acts while its window runs.
	public class CameraAlterationTests
	{
		[Fact]
		public void ADampingAlterationMakesTheCameraLagBehindItsShotOnlyWhileItRuns()
		{
			var damping = new CameraAlterationDefinition_Damping { DampingDuration = 1f, AmplificationEndTimeRatio = 0f, ReductionStartTimeRatio = 1f };
			var controller = new CameraAlterationController();
			var atOrigin = new CameraParameters(60f, Vector3.zero, Quaternion.identity);
			controller.StartAlteration(damping, 0.0, 10.0, atOrigin);
			controller.Update(0.5, atOrigin);

			var moved = new CameraParameters(60f, new Vector3(10f, 0f, 0f), Quaternion.identity);
			CameraParameters during = controller.Update(1.0, moved);
			// Between 0.001 and 9: the camera has moved toward the shot but still lags behind it.
			Assert.InRange(during.Position.x, 0.001f, 9f);

			CameraParameters after = moved;
			for (int frame = 0; frame < 5; frame++)
			{
				controller.RemoveFinishedAlterations();
				after = controller.Update(11.0 + frame, moved);
			}

			Assert.Equal(10f, after.Position.x, 3);
		}
	}
}
