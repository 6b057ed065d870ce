namespace Cyrotor.Unity.Graphics
{
	using System.Collections.Generic;

	using UnityEngine;

	/// <summary>
	/// Draws the particles of an HxFx system through its output layers; an evolver material may
	/// add its own output layer. The drawing goes to the engine, which draws nothing here.
	/// </summary>
	public class HxFxSystemComponentRenderer : HxFxSystemComponent
	{
		/// <summary>
		/// Vertex count, instance count, start vertex and start instance of one indirect draw.
		/// </summary>
		public const int IntCountPerDrawProceduralIndirect = 4;

		[SerializeField]
		private List<HxFxOutputLayer> outputLayers = new List<HxFxOutputLayer>();

		public enum RenderModeEnum
		{
			None,
			Pass1,
		}

		public enum DrawProceduralModeEnum
		{
			CommandBufferDrawProcedural,
			CommandBufferDrawProceduralIndirect,
		}

		/// <summary>
		/// The index of the output layer among the renderer's, the layer being added at the end when
		/// the renderer did not have it.
		/// </summary>
		public int GetLayerIndexAddItIFN(IHxFxSystem hxFxSystemManager, HxFxOutputLayer outputLayer)
		{
			int index = this.outputLayers.IndexOf(outputLayer);
			if (index < 0)
			{
				this.outputLayers.Add(outputLayer);
				index = this.outputLayers.Count - 1;
			}

			return index;
		}

		/// <summary>
		/// The layer index that the output layer at this position carries, or the position itself
		/// when there is no layer there.
		/// </summary>
		public int GetCameraLayerIndex(int layerIndex)
		{
			if (layerIndex >= 0 && layerIndex < this.outputLayers.Count && this.outputLayers[layerIndex] != null)
			{
				return this.outputLayers[layerIndex].LayerIndex;
			}

			return layerIndex;
		}
	}
}
