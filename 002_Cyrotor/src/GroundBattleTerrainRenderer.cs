/*
 * Draws a battle terrain as a grid of tiles and feeds explosion and point-light data to shaders
 * through global GPU buffers. Start creates the two buffers, subscribes to Camera.onPreCull and
 * builds the tile layout. On each pre-cull of the viewer's camera, the current explosions and
 * lights are uploaded, then every tile is drawn three times from one shared mesh pair: terrain
 * surface, raised grid and dots. Per-tile placement and UV range go through a
 * MaterialPropertyBlock. The three materials are assigned only by PickTerrainMaterialGroup, and
 * Clean, called from OnDestroy, releases the buffers and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class GroundBattleTerrainRenderer : MonoBehaviour
{
    /// <summary>
    /// Maximum number of explosions uploaded per frame; registered explosions past the 32nd list
    /// entry are not sent.
    /// </summary>
    private static readonly int ExplositionVFXBufferSize = 32;
    private static readonly int LightVFXBufferSize = 32;

    private VFXBuffer<GPUExplosionVFX> explosionBuffer;
    private VFXBuffer<GPUPointLightVFX> lightBuffer;
    /// <summary>
    /// Global shader property names that the buffers and their element counts are bound to.
    /// </summary>
    private static readonly string ExplosionVFXBufferPropertyName = "_GroundBattleExplosionBuffer";
    private static readonly string ExplosionVFXCountPropertyName = "_GroundBattleExplosionCount";
    private static readonly string LightVFXBufferPropertyName = "_GroundBattleLightBuffer";
    private static readonly string LightVFXCountPropertyName = "_GroundBattleLightCount";


    /// <summary>
    /// Sequential layout keeps the field order when the array is copied to the GPU: 12 bytes of
    /// position plus three 4-byte floats gives 24 bytes per element.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct GPUExplosionVFX
    {
        public Vector3 WorldPosition;
        public float  Radius;
        public float  Intensity;
        public float  Width;
    }

    /// <summary>
    /// Color32 takes 4 bytes, so each element is 12 + 4 + 4 + 4 = 24 bytes in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct GPUPointLightVFX
    {
        public Vector3 WorldPosition;
        public Color32 Color;
        public float  Radius;
        public float  Intensity;
    }

    /// <summary>
    /// Pairs a CPU array with a GPU buffer of the same length. Callers fill the leading entries of
    /// Buffer and then call Update with how many of them are current.
    /// </summary>
    private class VFXBuffer<T> where T : struct
    {
        public                          T[]           Buffer;
        public HxFxRWBuffer<T>          ComputeBuffer;

        public VFXBuffer( string bufferName, int capacity )
        {
            this.Buffer = new T[ capacity ];
            this.ComputeBuffer = new HxFxRWBuffer<T>( bufferName, this.Buffer.Length, default(T), HxFxRwBufferOption.SupportsIndirectArguments | HxFxRwBufferOption.AllocateCounterBuffer | HxFxRwBufferOption.Structured | HxFxRwBufferOption.Default | HxFxRwBufferOption.Dynamic, 64 );
            this.ComputeBuffer.Create( true );
        }

        /// <summary>
        /// The finalizer only drops references; the GPU buffer and its global binding are released
        /// only through Release.
        /// </summary>
        ~VFXBuffer()
        {
            this.Buffer = null;
            this.ComputeBuffer = null;
        }

        private string          bufferPropertyName = string.Empty;
        /// <summary>
        /// The setter resolves the shader ID on the first non-empty assignment, while the hash
        /// still holds the -1 sentinel; once set, the hash is not recomputed here.
        /// </summary>
        public string           BufferPropertyName
        {
            get { return bufferPropertyName; }
            set
            {
                if ( this.bufferPropertyName != value )
                {
                    this.bufferPropertyName = value;
                    if ( false == string.IsNullOrEmpty( this.bufferPropertyName ) && -1 == this.bufferPropertyHash )
                    {
                        this.bufferPropertyHash = HxGlobalShaderState.PropertyToId( this.bufferPropertyName );
                    }
                }
            }
        }

        private int             bufferPropertyHash = -1;
        /// <summary>
        /// -1 marks an ID not yet resolved, so the lookup runs at most once after it succeeds.
        /// </summary>
        public int              BufferPropertyHash
        {
            get
            {
                if ( -1 == this.bufferPropertyHash )
                {
                    this.bufferPropertyHash = HxGlobalShaderState.PropertyToId( this.bufferPropertyName );
                }
                return this.bufferPropertyHash;
            }
        }

        private string          countPropertyName = string.Empty;
        public string           CountPropertyName
        {
            get { return countPropertyName; }
            set
            {
                if ( this.countPropertyName != value )
                {
                    this.countPropertyName = value;
                    if ( false == string.IsNullOrEmpty( this.countPropertyName ) && -1 == this.countPropertyHash )
                    {
                        this.countPropertyHash = HxGlobalShaderState.PropertyToId( this.countPropertyName );
                    }
                }
            }
        }

        private int             countPropertyHash = -1;
        public int              CountPropertyHash
        {
            get
            {
                if ( -1 == this.countPropertyHash )
                {
                    this.countPropertyHash = HxGlobalShaderState.PropertyToId( this.countPropertyName );
                }
                return this.countPropertyHash;
            }
        }

        /// <summary>
        /// Set by BindBufferToShader, so the buffer is bound to its global name once, on the first
        /// Update, rather than every frame.
        /// </summary>
        private bool            isBufferBinded = false;

        /// <summary>
        /// Uploads the whole array every call, including stale entries past activeElementCount; the
        /// count global tells shader readers how many leading entries are current.
        /// </summary>
        public void Update( int activeElementCount )
        {
            this.ComputeBuffer.SetData( this.Buffer );
            HxGlobalShaderState.SetGlobalInt( this.CountPropertyHash, activeElementCount );
            if ( false == this.isBufferBinded )
            {
                this.BindBufferToShader();
            }
        }

        public void BindBufferToShader()
        {
            // Binds by name, not by the cached hash.
            this.ComputeBuffer.SetGlobalShaderState( this.bufferPropertyName );
            this.isBufferBinded = true;
        }

        /// <summary>
        /// Nulling ComputeBuffer makes a second call skip the unbind and release. The count global
        /// is zeroed in every case.
        /// </summary>
        public void Release()
        {
            if ( null != this.ComputeBuffer )
            {
                if ( false == string.IsNullOrEmpty( this.bufferPropertyName ) )
                {
                    this.ComputeBuffer.ResetGlobalShaderState( this.bufferPropertyName );
                }
                this.ComputeBuffer.Release();
                this.ComputeBuffer = null;
            }
            HxGlobalShaderState.SetGlobalInt( this.CountPropertyHash, 0 );
        }
    }

    /// <summary>
    /// List order decides which entries land in the fixed-size buffers when more are registered
    /// than fit.
    /// </summary>
    private List<BombardmentExplosion>  activeExplosions = new List<BombardmentExplosion>();
    private List<GroundBattleLight>     lights = new List<GroundBattleLight>();

    public void RegisterExplosion( BombardmentExplosion explosion )
    {
        // No duplicate check: registering the same explosion twice fills two slots. Unregistering
        // removes one occurrence.
        this.activeExplosions.Add( explosion );
    }

    public void UnregisterExplosion( BombardmentExplosion explosion )
    {
        this.activeExplosions.Remove( explosion );
    }

    public void RegisterLight( GroundBattleLight light )
    {
        this.lights.Add( light );
    }

    public void UnregisterLight( GroundBattleLight light )
    {
        this.lights.Remove( light );
    }

    /// <summary>
    /// Assigning the property names through the setters also resolves their shader IDs.
    /// </summary>
    private void InitVFXBuffers()
    {
        this.explosionBuffer = new VFXBuffer<GPUExplosionVFX>( "GroundBattle.ExplosionBuffer", GroundBattleTerrainRenderer.ExplositionVFXBufferSize );
        this.lightBuffer = new VFXBuffer<GPUPointLightVFX>( "GroundBattle.LightBuffer", GroundBattleTerrainRenderer.LightVFXBufferSize );
        this.explosionBuffer.BufferPropertyName = GroundBattleTerrainRenderer.ExplosionVFXBufferPropertyName;
        this.explosionBuffer.CountPropertyName = GroundBattleTerrainRenderer.ExplosionVFXCountPropertyName;
        this.lightBuffer.BufferPropertyName = GroundBattleTerrainRenderer.LightVFXBufferPropertyName;
        this.lightBuffer.CountPropertyName = GroundBattleTerrainRenderer.LightVFXCountPropertyName;
    }

    /// <summary>
    /// Requires InitVFXBuffers to have run, since both fields are dereferenced without a check.
    /// </summary>
    private void CleanVFXBuffers()
    {
        this.explosionBuffer.Release();
        this.lightBuffer.Release();
        this.explosionBuffer = null;
        this.lightBuffer = null;
    }

    /// <summary>
    /// Explosions are copied slot-for-slot by list index. Lights with intensity of zero or less are
    /// skipped, and the rest are packed densely by lightCount. For example, intensities [1, 0, 2]
    /// fill slots 0 and 1 and give a count of 2. Both loops stop at the buffer length by list
    /// index, so lights beyond the 32nd list entry are ignored even when earlier ones were skipped.
    /// </summary>
    private void UpdateVFXBuffers()
    {
        int explosionBufferLength = this.explosionBuffer.Buffer.Length;
        for ( int i = 0; i < this.activeExplosions.Count; i++)
        {
            if ( i >= explosionBufferLength )
                break;

            this.explosionBuffer.Buffer[i].WorldPosition = this.activeExplosions[i].transform.position;

            float radius = this.activeExplosions[i].FXRadius;
            // Clamped to 0..1, so an FXIntensity of 1.5 uploads as 1.
            float intensity = Mathf.Clamp01( this.activeExplosions[i].FXIntensity * 1.0f );
            float width = this.activeExplosions[i].FXWidth;

            this.explosionBuffer.Buffer[i].Radius = radius;
            this.explosionBuffer.Buffer[i].Intensity = intensity;
            this.explosionBuffer.Buffer[i].Width = width;
        }
        int lightBufferLength = this.lightBuffer.Buffer.Length;
        int lightCount = 0;
        for ( int i = 0; i < this.lights.Count; i++)
        {
            if ( i >= lightBufferLength )
                break;
            if ( 0.0f >= this.lights[i].Intensity )
                continue;

            this.lightBuffer.Buffer[lightCount].WorldPosition = this.lights[i].transform.position;
            this.lightBuffer.Buffer[lightCount].Color = this.lights[i].Color;
            this.lightBuffer.Buffer[lightCount].Radius = this.lights[i].Radius;
            this.lightBuffer.Buffer[lightCount].Intensity = this.lights[i].Intensity;
            lightCount += 1;
        }

        // Caps the reported count at the buffer length, matching the copy loop's break.
        this.explosionBuffer.Update( Math.Min( this.activeExplosions.Count, explosionBufferLength ) );
        this.lightBuffer.Update( Math.Min( lightCount, lightBufferLength ) );
    }

    /// <summary>
    /// Render layer passed to every DrawMesh call.
    /// </summary>
    public int                  Layer  = 0;

    /// <summary>
    /// One mesh pair shared by all tiles. CellCount records the resolution it was built with, so
    /// IsTileMeshValid can detect a changed Settings.TileCellCount.
    /// </summary>
    public class                TileMesh
    {
        public Mesh             GridMesh;
        public Mesh             PointMesh;
        public Vector2          CellCount;
    }

    [Serializable]
    public struct               MaterialSettings
    {
        public Vector2          UVScale;
    }

    [Serializable]
    public struct               TileSettings
    {
        /// <summary>
        /// TileCount is the number of tiles along x and y, and TileCellCount the cells per tile.
        /// The components are truncated to int where used, and TerrainWorldRect is split evenly
        /// among the tiles.
        /// </summary>
        public Vector2          TileCount;
        public Vector2          TileCellCount;
        public Rect             TerrainWorldRect;
    }

    /// <summary>
    /// UVRange holds u offset, v offset, u size and v size of the tile's share of the whole
    /// terrain.
    /// </summary>
    public struct               TileInfo
    {
        public int              IndexX;
        public int              IndexY;
        public Vector4          UVRange;        
    }

    [Serializable]
    public struct               FactionMaterialGroup
    {
        public string             Faction;
        public MaterialGroup      MaterialGroup;
    }

    /// <summary>
    /// Searched by PickTerrainMaterialGroup. Each matching MaterialGroup needs at least three
    /// destinations, in the order dot, grid, terrain.
    /// </summary>
    public FactionMaterialGroup[]      FactionMaterialGroups;

    public TileSettings         Settings; 

    public MaterialSettings     SharedSettings;

    /// <summary>
    /// Scales the grid's z offset and both elevations; at 0 all three are zero.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float                Animation;

    public float                GridZOffset;
    public float                GridElevation;
    public float                TerrainElevation;

    private TileInfo[]          tiles;
    private TileMesh            tileMesh;

    private Camera              camera;
    private GroundBattleViewer  viewer;
    private MaterialPropertyBlock propertyBlock;
    private Material            terrainMaterial;
    private Material            gridMaterial;
    private Material            dotMaterial;

    /// <summary>
    /// Lazily found on a parent and cached; Clean clears the cache.
    /// </summary>
    public GroundBattleViewer   Viewer
    {
        get
        {
            if (this.viewer == null)
                this.viewer = this.GetComponentInParent<GroundBattleViewer>();

            return this.viewer;
        }
    }

    /// <summary>
    /// Found among the viewer's children and compared in OnCameraPreCull to ignore other cameras.
    /// </summary>
    public Camera               Camera
    {
        get
        {
            if ( null == this.camera )
                this.camera = this.Viewer.GetComponentInChildren<Camera>();

            return this.camera;
        }
    }

    /// <summary>
    /// Builds a unit square in the XY plane with (cx+1)*(cy+1) vertices whose positions equal their
    /// UVs, a triangle mesh with two triangles per cell, and a point mesh over every vertex. For
    /// cellCount 2x1: 3*2 = 6 vertices, 4 triangles and 12 indices.
    /// </summary>
    public static void GenerateTile( Vector2 cellCount, out TileMesh tileMesh )
    {
        int vertexCountPerRow = (int)cellCount.x + 1;
        int vertexCount = (int)((cellCount.x + 1.0f) * (cellCount.y + 1.0f));

        // Counts triangles, two per cell; the triangles array holds three indices for each.
        int pointCount = (int)(2 * (cellCount.x * cellCount.y));
        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];
        int[] triangles = new int[3 * pointCount];
        int[] pointsIndices = new int[vertexCount];

        Vector2 uvstep = new Vector2(1.0f / cellCount.x, 1.0f / cellCount.y);

        for (int i = 0; i < vertexCountPerRow; i++)
        {
            for (int j = 0; j < (int)cellCount.y + 1; j++)
            {
                // Row-major indexing: row j times vertices per row plus column i. With cellCount
                // 2x1, vertex (i=1, j=1) is 3*1 + 1 = 4.
                int index = vertexCountPerRow * j + i;
                vertices[index] = new Vector3(i * uvstep.x, j * uvstep.y, 0.0f);
                uv[index] = new Vector2(i * uvstep.x, j * uvstep.y);
                pointsIndices[index] = index;
            }
        }

        for (int i = 0; i < cellCount.x; i++)
        {
            for (int j = 0; j < cellCount.y; j++)
            {
                // Each cell owns six consecutive index slots, starting at 6 times its row-major
                // cell index.
                int index = 6 * (int)(cellCount.x * j + i);

                // Two triangles per cell: bottom-left, bottom-right, top-left, then bottom-right,
                // top-right, top-left.
                triangles[index] = vertexCountPerRow * j + i;
                triangles[index + 1] = vertexCountPerRow * j + i + 1;
                triangles[index + 2] = vertexCountPerRow * (j + 1) + i;
                triangles[index + 3] = vertexCountPerRow * j + i + 1;
                triangles[index + 4] = vertexCountPerRow * (j + 1) + i + 1;
                triangles[index + 5] = vertexCountPerRow * (j + 1) + i;
            }
        }

        var gridMesh = new Mesh();

        gridMesh.vertices = vertices;
        gridMesh.uv = uv;
        gridMesh.SetIndices( triangles, MeshTopology.Triangles, 0 );
        // Fixed 1000-unit bounds instead of the unit square the vertices span, since each tile's
        // placement is passed through the property block rather than baked into vertices.
        gridMesh.bounds = new Bounds( Vector3.zero, new Vector3( 1000.0f, 1000.0f, 1000.0f ) );

        var pointMesh = new Mesh();

        pointMesh.vertices = vertices;
        pointMesh.uv = uv;
        pointMesh.SetIndices( pointsIndices, MeshTopology.Points, 0 );
        pointMesh.bounds = new Bounds( Vector3.zero, new Vector3( 1000.0f, 1000.0f, 1000.0f ) );

        tileMesh = new TileMesh { GridMesh = gridMesh, PointMesh = pointMesh, CellCount = cellCount };
    }

    /// <summary>
    /// Rebuilds the tile layout; the mesh is regenerated only if the cell count changed.
    /// </summary>
    [ContextMenu("Refresh")]
    public void Refresh()
    {
        this.GenerateAllTiles();
    }

    public void Clean()
    {
        this.CleanVFXBuffers();
        this.UnbindRendering();
        this.viewer = null;
        this.camera = null;
    }

    [ContextMenu("Bind")]
    public virtual void BindRendering()
    {
        // Camera.onPreCull fires for every camera, so the handler filters by camera. Each call
        // adds another subscription.
        Camera.onPreCull += this.OnCameraPreCull;
    }

    public virtual void UnbindRendering()
    {
        Camera.onPreCull -= this.OnCameraPreCull;
    }

    /// <summary>
    /// Linear search for the faction entry. A match with fewer than three destinations logs an
    /// error and the search continues. If nothing usable matches and the affinity is non-empty, the
    /// search is retried once with StaticString.Empty as the fallback key; that call cannot recurse
    /// again. With no usable match, the current materials stay unchanged.
    /// </summary>
    public void PickTerrainMaterialGroup( StaticString defenderAffinity )
    {
        for(int i = 0; i < this.FactionMaterialGroups.Length; i++)
        {
            if(this.FactionMaterialGroups[i].Faction == defenderAffinity)
            {
                var matGrp = this.FactionMaterialGroups[i].MaterialGroup;
                if(matGrp.Destinations.Count < 3)
                {
                    Diagnostics.LogError("Ground Battle Material Group '{0}' is incomplete");
                    continue;
                }

                // Destination order is fixed: 0 dots, 1 grid, 2 terrain.
                this.dotMaterial     = matGrp.Destinations[0];
                this.gridMaterial    = matGrp.Destinations[1];
                this.terrainMaterial = matGrp.Destinations[2];

                return;
            }
        }

        if ( defenderAffinity != StaticString.Empty )
            this.PickTerrainMaterialGroup( StaticString.Empty );
    }

    /// <summary>
    /// Buffers exist before the pre-cull handler can run, and Refresh builds the tiles and shader
    /// IDs that the handler reads.
    /// </summary>
    protected virtual void Start()
    {
        this.InitVFXBuffers();
        this.BindRendering();
        this.Refresh();
    }

    protected virtual void OnDestroy()
    {
        this.Clean();
    }

    /// <summary>
    /// Static and shared by all instances; -1 marks IDs not yet resolved by HashShaderProperties.
    /// </summary>
    private static int meshResolutionShaderPropertyHash = -1;
    private static int worldPositionShaderPropertyHash = -1;
    private static int worldSizeShaderPropertyHash = -1;
    private static int uvrangeShaderPropertyHash = -1;
    private static int uvscaleShaderPropertyHash = -1;
    private static int heightParamsShaderPropertyHash = -1;
    private static int animationShaderPropertyHash = -1;

    private static readonly string MeshResolutionShaderProperty = "_MeshResolution";
    private static readonly string WorldPositionShaderProperty = "_WorldPosition";
    private static readonly string WorldSizeShaderProperty = "_WorldSize";
    private static readonly string UVRangeShaderProperty = "_UVRange";
    private static readonly string UVScaleShaderProperty = "_UVScale";
    private static readonly string HeightParamsShaderProperty = "_HeightParams";
    private static readonly string AnimationShaderProperty = "_Animation";

    /// <summary>
    /// Skips any camera other than the viewer's. Uploads the VFX buffers, sets the values shared by
    /// all tiles, then draws terrain, grid and dots for each tile, overwriting the per-tile
    /// properties before each draw.
    /// </summary>
    protected void OnCameraPreCull( Camera camera )
    {
        if(this.Camera != camera)
            return;

        this.UpdateVFXBuffers();

        if(this.propertyBlock == null)
            this.propertyBlock = new MaterialPropertyBlock();

        // A 100x60 rect with TileCount 4x3 gives 25x20-unit tiles.
        Vector2 worldTileSize = new Vector2(this.Settings.TerrainWorldRect.size.x / this.Settings.TileCount.x, this.Settings.TerrainWorldRect.size.y / this.Settings.TileCount.y);

        this.propertyBlock.SetVector(meshResolutionShaderPropertyHash, this.tileMesh.CellCount.XY00());
        this.propertyBlock.SetVector(worldSizeShaderPropertyHash, worldTileSize);
        this.propertyBlock.SetFloat( animationShaderPropertyHash, this.Animation );
        this.propertyBlock.SetVector(uvscaleShaderPropertyHash, this.SharedSettings.UVScale);

        // At Animation 0 the grid sits on the terrain. At 1 it is shifted by GridZOffset along
        // forward and raised by GridElevation.
        Vector3 gridZOffset = Vector3.forward * this.Animation * this.GridZOffset;
        Vector4 terrainHeightParams = new Vector4( 0.0f, this.Animation * this.TerrainElevation, 0.0f, 0.0f);
        Vector4 gridHeightParams = new Vector4( 0.0f, this.Animation * this.GridElevation, 0.0f, 0.0f);

        for ( int tileIndex = 0; tileIndex < this.tiles.Length; tileIndex++ )
        {
            // The Vector2 sum becomes a Vector3 with z = 0. For tile (2, 1), rect origin (-50,
            // -30) and 25x20 tiles, this gives (0, -10, 0).
            Vector3 terrainPosition = this.Settings.TerrainWorldRect.position + new Vector2( this.tiles[ tileIndex ].IndexX  * worldTileSize.x, this.tiles[ tileIndex ].IndexY * worldTileSize.y );

            this.propertyBlock.SetVector( uvrangeShaderPropertyHash, this.tiles[ tileIndex ].UVRange );
            // Reset every tile because the grid draw below overwrites height and position in the
            // shared block.
            this.propertyBlock.SetVector( heightParamsShaderPropertyHash, terrainHeightParams );
            this.propertyBlock.SetVector( worldPositionShaderPropertyHash, terrainPosition );

            Graphics.DrawMesh(
                this.tileMesh.GridMesh,
                this.transform.localToWorldMatrix,
                this.terrainMaterial,
                this.Layer,
                camera,
                0, 
                this.propertyBlock);

            this.propertyBlock.SetVector( heightParamsShaderPropertyHash, gridHeightParams );
            this.propertyBlock.SetVector( worldPositionShaderPropertyHash, terrainPosition + gridZOffset );

            Graphics.DrawMesh(
                this.tileMesh.GridMesh,
                this.transform.localToWorldMatrix,
                this.gridMaterial,
                this.Layer,
                camera,
                0, 
                this.propertyBlock);

            // The dot draw reuses the grid's height and offset position set just above.
            Graphics.DrawMesh(
                this.tileMesh.PointMesh,
                this.transform.localToWorldMatrix,
                this.dotMaterial,
                this.Layer,
                camera,
                0, 
                this.propertyBlock);
        }
    }

    /// <summary>
    /// Resolves every property ID at once; GenerateAllTiles triggers it when the world-position ID
    /// is still -1.
    /// </summary>
    private static void HashShaderProperties()
    {
        GroundBattleTerrainRenderer.meshResolutionShaderPropertyHash = Shader.PropertyToID( GroundBattleTerrainRenderer.MeshResolutionShaderProperty );
        GroundBattleTerrainRenderer.uvrangeShaderPropertyHash = Shader.PropertyToID( GroundBattleTerrainRenderer.UVRangeShaderProperty );
        GroundBattleTerrainRenderer.worldPositionShaderPropertyHash = Shader.PropertyToID( GroundBattleTerrainRenderer.WorldPositionShaderProperty );
        GroundBattleTerrainRenderer.worldSizeShaderPropertyHash = Shader.PropertyToID( GroundBattleTerrainRenderer.WorldSizeShaderProperty );
        GroundBattleTerrainRenderer.uvscaleShaderPropertyHash = Shader.PropertyToID( GroundBattleTerrainRenderer.UVScaleShaderProperty );
        GroundBattleTerrainRenderer.heightParamsShaderPropertyHash = Shader.PropertyToID( GroundBattleTerrainRenderer.HeightParamsShaderProperty );
        GroundBattleTerrainRenderer.animationShaderPropertyHash = Shader.PropertyToID( GroundBattleTerrainRenderer.AnimationShaderProperty );
    }

    /// <summary>
    /// For TileCount 2x2, tile (1, 0) gets index 1 and UVRange (0.5, 0, 0.5, 0.5). Tiles is
    /// reallocated on every call.
    /// </summary>
    private void GenerateAllTiles()
    {
        if ( worldPositionShaderPropertyHash == -1 )
            GroundBattleTerrainRenderer.HashShaderProperties();

        if(false == this.IsTileMeshValid())
            GroundBattleTerrainRenderer.GenerateTile( Settings.TileCellCount, out this.tileMesh );

        int tileCountX = (int)this.Settings.TileCount.x;
        int tileCountY = (int)this.Settings.TileCount.y;
        int tileCount = tileCountY * tileCountX;
        float uvStepX = 1.0f/ tileCountX;
        float uvStepY = 1.0f/ tileCountY;


        this.tiles = new TileInfo[tileCount];
        for ( int i = 0; i < tileCountX; i++ )
        {
            for (int j = 0; j < tileCountY; j++)
            {
                int index = j * tileCountX + i;
                this.tiles[ index ] = new TileInfo { IndexX = i, IndexY = j, UVRange = new Vector4( i * uvStepX, j * uvStepY, uvStepX, uvStepY ) };
            }
        }
    }

    /// <summary>
    /// Valid when the grid mesh exists and was built with the current TileCellCount.
    /// </summary>
    private bool IsTileMeshValid( )
    {
        return null != this.tileMesh && null != this.tileMesh.GridMesh && this.tileMesh.CellCount == this.Settings.TileCellCount;
    }
}
