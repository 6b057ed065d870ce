/*
 * Holds the names of the composition shader's properties, keywords and shader asset, each paired
 * with an integer ID from Shader.PropertyToID, so callers can set shader values by ID instead of
 * by string. The IDs are computed once, during static initialization of the class. The class also
 * maps render data types to the shader's integer draw modes and tests whether a set of clean flags
 * contains another. Nothing here holds per-frame state; every member is static and fixed after
 * initialization.
 */
using UnityEngine;

/// <summary>
/// 
/// Defines tools to build the composition API.
/// 
/// </summary>
public class AgeRenderingUtils
{
	public static readonly string StandardShaderName													= "Cyrotor/AgeStandard";

	/// <summary>
	/// Returns the standard shader name, so debug and regular materials resolve to the same shader
	/// asset. Only the keyword enabled on the material tells them apart.
	/// </summary>
	public static string DebugShaderName																{
																											get
																											{
																												return StandardShaderName;
																											}
	}
	// Huge hack : we are using the AGE_DEBUG keyword to switch from a regular ghost standard shader to a debug one.
	// Here instead of creating a new shader asset we use shader features toggles (ifndef keyword).   
	public static readonly string UseAge4ShaderKeyword													= "USE_AGE_4";
	public static readonly string DebugShaderKeyword													= "AGE_DEBUG";

	public static readonly string MainTexShaderParam													= "_MainTex";
	/// <summary>
	/// Static initializers run in textual order, so each name string must stay declared above its
	/// hash. If a hash came first, its initializer would read the string field while it is still
	/// null. The private setters keep callers from replacing an ID after initialization.
	/// </summary>
	public static int MainTexShaderParamHash { get; private set; }										= Shader.PropertyToID(MainTexShaderParam);
	public static readonly string TexelOffsetShaderParam												= "_MainTex_TexelOffset";
	public static int TexelOffsetShaderParamHash { get; private set; }									= Shader.PropertyToID(TexelOffsetShaderParam);
	public static readonly string MainTexUVShaderParam													= "_MainTex_uv";
	public static int MainTexUVShaderParamHash { get; private set; }									= Shader.PropertyToID(MainTexUVShaderParam);
	public static readonly string CompositionShaderParam												= "_Composition";
	public static int CompositionShaderParamHash { get; private set; }									= Shader.PropertyToID(CompositionShaderParam);
	public static readonly string ColorContextShaderParam												= "_MainColor";
	public static int ColorContextShaderParamHash { get; private set; }									= Shader.PropertyToID(ColorContextShaderParam);
	public static readonly string ClippingContextShaderParam											= "_Clipping0";
	public static int ClippingContextShaderParamHash { get; private set; }								= Shader.PropertyToID(ClippingContextShaderParam);
	public static readonly string DebugModeShaderParam													= "_DebugMode";
	public static int DebugModeShaderParamHash { get; private set; }									= Shader.PropertyToID(DebugModeShaderParam);
	public static readonly string DrawModeShaderParam													= "_DrawMode";
	public static int DrawModeShaderParamHash { get; private set; }										= Shader.PropertyToID(DrawModeShaderParam);
	public static readonly string ProjectionShaderParam													= "_Age_Projection";
	public static int ProjectionShaderParamHash { get; private set; }									= Shader.PropertyToID(ProjectionShaderParam);
	public static readonly string MatrixContextShaderParam												= "_Age_Object2World";
	public static int MatrixContextShaderParamHash { get; private set; }								= Shader.PropertyToID(MatrixContextShaderParam);
	public static readonly string DepthContextShaderParam												= "_Depth";
	public static int DepthContextShaderParamHash { get; private set; }									= Shader.PropertyToID(DepthContextShaderParam);
	public static readonly string RenderAreaContextShaderParam											= "_RenderArea";
	public static int RenderAreaContextShaderParamHash { get; private set; }							= Shader.PropertyToID(RenderAreaContextShaderParam);
	public static readonly string PropertyContextFloat0ShaderParam										= "_SmallPropertyBlock_Float0";
	/// <summary>
	/// The small property block has four slots: two floats and two unsigned integers, each with its
	/// own name and ID.
	/// </summary>
	public static int PropertyContextShaderFloat0ParamHash { get; private set; }						= Shader.PropertyToID(PropertyContextFloat0ShaderParam);
	public static readonly string PropertyContextFloat1ShaderParam										= "_SmallPropertyBlock_Float1";
	public static int PropertyContextShaderFloat1ParamHash { get; private set; }						= Shader.PropertyToID(PropertyContextFloat1ShaderParam);
	public static readonly string PropertyContextUInt0ShaderParam										= "_SmallPropertyBlock_UInt0";
	public static int PropertyContextShaderUInt0ParamHash { get; private set; }							= Shader.PropertyToID(PropertyContextUInt0ShaderParam);
	public static readonly string PropertyContextUInt1ShaderParam										= "_SmallPropertyBlock_UInt1";
	public static int PropertyContextShaderUInt1ParamHash { get; private set; }							= Shader.PropertyToID(PropertyContextUInt1ShaderParam);
	public static readonly string CompositionContextShaderParam											= "_CompositionContext";
	public static int CompositionContextShaderParamHash { get; private set; }							= Shader.PropertyToID(CompositionContextShaderParam);
	/// <summary>
	/// Property name under which the composition property block buffer is bound, paired with its
	/// precomputed ID.
	/// </summary>
	public static readonly string CompositionPropertyBlockBufferShaderParam								= "_CompositionProperties";
	public static int CompositionPropertyBlockBufferShaderParamHash { get; private set; }				= Shader.PropertyToID(CompositionPropertyBlockBufferShaderParam);
	public static readonly string MaskContextIndexShaderParam											= "_MaskContextIndex";
	public static int MaskContextIndexShaderParamHash { get; private set; }								= Shader.PropertyToID(MaskContextIndexShaderParam);
	public static readonly string MaskAtlasTextureShaderParam											= "_AgeMaskAtlasTex";
	public static int MaskAtlasTextureShaderParamHash { get; private set; }								= Shader.PropertyToID(MaskAtlasTextureShaderParam);

	/// <summary>
	/// Spans the full 0 to 1 range in both axes, so a texture is sampled whole unless a caller
	/// provides other UVs.
	/// </summary>
	public static readonly Vector4 DefaultUV															= new Vector4(0.0f, 0.0f, 1.0f, 1.0f);

	// <summary>
	// Supported draw mode for the shader program.
	// </summary>
	public enum DrawMode : int
	{
		/// <summary>
		/// Invalid is the fallback returned by RenderDataTypeToDrawMode for any render data type it
		/// does not map.
		/// </summary>
		Invalid															= -1,
		Clear															= 0,
		Quad															= 1,
		Mesh															= 2,
		/// <summary>
		/// CommandBuffer and PropertyBlock have no case in RenderDataTypeToDrawMode, so they never
		/// come out of that conversion. Any code that uses them must pick them explicitly.
		/// </summary>
		CommandBuffer													= 3,
		PropertyBlock													= 4
	}

	// <summary>
	// Conversion function between a render data type and a shader draw mode.
	// </summary>
	public static DrawMode RenderDataTypeToDrawMode(AgeRenderData.RenderDataType renderDataType)
	{
		// Each mapped case keeps the same name on both sides. For example, RenderDataType.Quad
		// yields DrawMode.Quad, which is 1.
		switch (renderDataType)
		{
			case AgeRenderData.RenderDataType.Clear:
				return DrawMode.Clear;
			case AgeRenderData.RenderDataType.Quad:
				return DrawMode.Quad;
			case AgeRenderData.RenderDataType.Mesh:
				return DrawMode.Mesh;
			// Every render data type without a case, including any added to the enum later, ends
			// up here. Callers should check for Invalid before passing the result on as a draw
			// mode.
			default:
				return DrawMode.Invalid;
		}
	}

	// <summary>
	// Tool function to test that all correct flags are set for a type of composition.
	// </summary>
	public static bool HasCleanFlag(AgeCleanFlags inputFlags, AgeCleanFlags constFlags)					{ return (inputFlags & constFlags) == constFlags; }
}
