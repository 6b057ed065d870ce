/*
 * Holds one mutable static counter, IncrementalValue, starting at 0.
 */
namespace Cyrotor.Unity.Graphics
{
    using System.Xml.Serialization;

    public class AssetPostProcessorToDetectShaderChange
    {
        public static int IncrementalValue = 0;
    }
}
