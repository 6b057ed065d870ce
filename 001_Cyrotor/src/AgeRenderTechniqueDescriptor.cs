#define ENABLE_DIAGNOSTICS

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents the preferred runtime version of the rendering technique.
/// </summary>
/// <remarks>
/// Basically it supports the original implementation of each technology that is based on
/// raw GL textures, while more hardware-neutral, and API independent rendering technologies
/// can use Unity Textures that allows to use platform dependent optimized texture formats.
/// </remarks>
public class AgeRenderTechniqueDescriptor : ScriptableObject
{
    /// <summary>
    /// Indexed by the OptionType value, so the order must match the enum values.
    /// </summary>
    private static readonly string[] OptionNames
        = { "AGE_NO_CLIPPING", "AGE_SUPPORT_BUFFER" };

    [System.Serializable]
    public struct Option
    {
        public OptionType OptionType;

        public bool Enable;

        /// <summary>
        /// Converts an OptionType valueto it's string representation.
        /// </summary>
        public string Name
        {
            get
            {
                // An OptionType without a matching name fails the assert and then the array
                // access.
                int index = (int)OptionType;
                Age.Assert(index >= 0 && index < OptionNames.Length);
                return OptionNames[(int)OptionType];
            }
        }
    }

    /// <summary>
    /// The complete list of available options for a technique.
    /// </summary>
    public enum OptionType
    {
        /// <summary>
        /// If set, no clipping or masking(stencil) is supported in the shaders.
        /// </summary>
        NoClipping = 0,

        /// <summary>
        /// If set, the engine will make `_MainBuffer` and `_AgeBackBuffer` textures shader properties available.
        /// </summary>
        SupportBuffer = 1,
        
    }

    public enum ShaderProgram
    {
        Vertex,
        Fragment,
        Geometry
    }

    /// <summary>
    /// The filename of the generated shader.
    /// </summary>
    public string TechniqueName;

    /// <summary>
    /// Specifies the target unity shader language version for shader generation.
    /// </summary>
    /// <remarks>
    /// Some examples: "gl3.0", "d3d11", "d3d9"
    /// </remarks>
    public string Target;

    /// <summary>
    /// The list of associated Unity CG include files that should be injected.
    /// </summary>
    /// <remarks>
    /// These files will be accessible for the shader script, but also they are automatically
    /// include in generated shader files.
    /// This is handy because Unity Shader script files are typed differently,
    /// and depending on their type CG support is also varying.
    /// </remarks>
    public List<Object> CGIncludeFiles;

    /// <summary>
    /// What shader programs to generate.
    /// </summary>
    public List<ShaderProgram> SupportedPrograms;

    /// <summary>
    /// Compilation flags to use on shader compile step.
    /// </summary>
    public List<Option> Options;

    /// <summary>
    /// Returns an empty string for any value outside the three enum members.
    /// </summary>
    public static string ShaderProgramToString(ShaderProgram shaderProgram)
    {
        switch (shaderProgram)
        {
            case (ShaderProgram.Vertex):        return "vertex";
            case (ShaderProgram.Geometry):      return "geometry";
            case (ShaderProgram.Fragment):      return "fragment";
        }

        return string.Empty;
    }

    /// <summary>
    /// Two-letter stage prefix; empty for values outside the enum.
    /// </summary>
    public static string ShaderProgramPrefix(ShaderProgram shaderProgram)
    {
        switch (shaderProgram)
        {
            case (ShaderProgram.Vertex):    return "VS";
            case (ShaderProgram.Geometry):  return "GS";
            case (ShaderProgram.Fragment):  return "FS";
        }

        return string.Empty;
    }
}
