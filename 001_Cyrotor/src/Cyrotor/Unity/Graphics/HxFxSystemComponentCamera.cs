namespace Cyrotor.Unity.Graphics
{
	using System;

	using UnityEngine;

	/// <summary>
	/// Writes, once a frame, the camera of each renderer context that draws its system into the
	/// system's global float buffer, GFCameraInfoSize floats a camera from GFCameraStartIndex:
	/// position (x, y, z), forward (x, y, z), the tangent of half the vertical field of view and
	/// the far clip distance. A context without camera gets zeros.
	/// </summary>
	public class HxFxSystemComponentCamera : HxFxSystemComponent
	{
		public static readonly int GFCameraStartIndex = 0;
		public static readonly int GFCameraInfoSize = 8;
		public static readonly int GFCameraMaxInfoCount = 4;

		public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
		{
			base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);
			for (int contextIndex = 0; contextIndex < GFCameraMaxInfoCount; contextIndex++)
			{
				int start = GFCameraStartIndex + contextIndex * GFCameraInfoSize;
				if (start + GFCameraInfoSize > globalFloatBuffer.Length)
				{
					Diagnostics.LogError("In {0} the global float buffer holds {1} floats, too few for camera {2}.", this.name, globalFloatBuffer.Length, contextIndex);
					return;
				}

				Camera camera = hxFxSystemManager.GetUsedCamera(contextIndex);
				if (camera == null)
				{
					Array.Clear(globalFloatBuffer, start, GFCameraInfoSize);
					continue;
				}

				Vector3 position = camera.transform.position;
				Vector3 forward = camera.transform.forward;
				globalFloatBuffer[start] = position.x;
				globalFloatBuffer[start + 1] = position.y;
				globalFloatBuffer[start + 2] = position.z;
				globalFloatBuffer[start + 3] = forward.x;
				globalFloatBuffer[start + 4] = forward.y;
				globalFloatBuffer[start + 5] = forward.z;
				globalFloatBuffer[start + 6] = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
				globalFloatBuffer[start + 7] = camera.farClipPlane;
			}
		}
	}
}
