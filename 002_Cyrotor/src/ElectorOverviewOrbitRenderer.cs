/*
 * Draws a set of orbit rings and one carousel ring with Unity's Graphics.DrawMesh, all from one
 * half-circle strip mesh built in code. Each ordinary orbit is drawn twice per Render call: once
 * as the half facing away from the camera and once as the half facing it, each turned within the
 * orbit's plane by OrbitLocalToWorldMatrix. The carousel orbit is drawn once with its transform as
 * it is. Three copies of the view's orbit material have render queues one below, equal to and one
 * above the copied queue, so the back halves draw before the carousel and the front halves after
 * it.
 */
using UnityEngine;
using System.Collections.Generic;


public class ElectorOverviewOrbitRenderer
{
    public ElectorOverviewSystemsView View { get; private set; }
    /// <summary>
    /// Built once in the constructor and shared by every draw, orbits and carousel alike.
    /// </summary>
    private Mesh halfCircleMesh;
    private List<ElectionCarouselStarSystem.OrbitRenderingData> orbits;
    /// <summary>
    /// Only one carousel orbit is kept, and AddCarouselOrbit replaces it. Render reads its
    /// Transform, so it must be set before the first Render.
    /// </summary>
    private ElectionCarouselStarSystem.OrbitRenderingData carouselOrbit;
    /// <summary>
    /// The three materials are created lazily by CheckMaterial from View.RenderingParams.OrbitMat
    /// and differ only in render queue.
    /// </summary>
    private Material backOrbitMaterial;
    private Material frontOrbitMaterial;
    private Material carouselOrbitMaterial;

    public Material OrbitMat { get; set; }

    public int OrbitCount
    {
        get
        {
            // -1 marks a null list, while an empty list reports 0.
            if (orbits == null)
            {
                return -1;
            }
            return orbits.Count;
        }
    }

    public ElectorOverviewOrbitRenderer(ElectorOverviewSystemsView view)
    {
        this.orbits = new List<ElectionCarouselStarSystem.OrbitRenderingData>();
        this.halfCircleMesh = CreateHalfCircleMesh();
        this.View = view;
    }

    /// <summary>
    /// Builds a closed ring of 8 segments with vertex pairs at 0°, 45°, ... 315° on the unit circle
    /// in the xy plane. Each pair shares one position and differs only in uv.x (0 and 1), so the
    /// strip has no width in object space.
    /// </summary>
    public static Mesh CreateCircleMesh()
    {
        Mesh mesh = new Mesh();
        mesh = new Mesh();
        int segmentCount = 8;
        float stepAngle = 6.28318548f / segmentCount;
        float stepSin = Mathf.Sin(stepAngle);
        float stepCos = Mathf.Cos(stepAngle);
        int vertexCount = 2 * segmentCount;
        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uvs = new Vector2[vertexCount];
        int[] triangles = new int[3 * vertexCount];
        Vector3 right = Vector3.right;
        for (int i = 0; i < segmentCount; i++)
        {
            vertices[2 * i] = right;
            vertices[2 * i + 1] = right;
            uvs[2 * i] = new Vector2(0f, i / (float)segmentCount);
            uvs[2 * i + 1] = new Vector2(1f, i / (float)segmentCount);
            // Two triangles per segment join pair i to pair i+1. The modulo makes segment 7 wrap
            // to vertices 0 and 1, which closes the ring.
            triangles[6 * i] = 2 * i % vertexCount;
            triangles[6 * i + 1] = (2 * i + 1) % vertexCount;
            triangles[6 * i + 2] = (2 * i + 2) % vertexCount;
            triangles[6 * i + 3] = (2 * i + 1) % vertexCount;
            triangles[6 * i + 4] = (2 * i + 3) % vertexCount;
            triangles[6 * i + 5] = (2 * i + 2) % vertexCount;
            // Rotates the point by stepAngle (45°) about z with the 2D rotation formula, using the
            // sine and cosine computed once above.
            right = new Vector3(right.x * stepCos - right.y * stepSin, right.x * stepSin + right.y * stepCos, 0f);
        }
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        return mesh;
    }

    /// <summary>
    /// Builds the same kind of zero-width strip over only the upper half of the unit circle, from
    /// +x (0°) to -x (180°), so its middle lies along +y.
    /// </summary>
    public static Mesh CreateHalfCircleMesh()
    {
        Mesh mesh = new Mesh();
        mesh = new Mesh();
        int segmentCount = 8;
        float stepAngle = 6.28318548f / segmentCount;
        float stepSin = Mathf.Sin(stepAngle);
        float stepCos = Mathf.Cos(stepAngle);
        int vertexCount = segmentCount + 4;
        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uvs = new Vector2[vertexCount];
        int[] triangles = new int[3 * (vertexCount - 2)];
        float halfStepAngle = Mathf.PI / segmentCount;
        // The loop starts half a step in, so its 4 pairs sit at 22.5°, 67.5°, 112.5° and 157.5°
        // (vertices 0 to 7). The end points 0° and 180° are added separately as cap pairs 8–9 and
        // 10–11.
        Vector3 startPoint = new Vector3(Mathf.Cos(halfStepAngle), Mathf.Sin(halfStepAngle));
        Vector3 point = startPoint;
        int halfSegmentCount = segmentCount / 2;
        for (int i = 0; i < halfSegmentCount; i++)
        {
            vertices[2 * i] = point;
            vertices[2 * i + 1] = point;
            uvs[2 * i] = new Vector2(0f, i / (float)segmentCount);
            uvs[2 * i + 1] = new Vector2(1f, i / (float)segmentCount);
            triangles[6 * i] = 2 * i % vertexCount;
            triangles[6 * i + 1] = (2 * i + 1) % vertexCount;
            triangles[6 * i + 2] = (2 * i + 2) % vertexCount;
            triangles[6 * i + 3] = (2 * i + 1) % vertexCount;
            triangles[6 * i + 4] = (2 * i + 3) % vertexCount;
            triangles[6 * i + 5] = (2 * i + 2) % vertexCount;
            point = new Vector3(point.x * stepCos - point.y * stepSin, point.x * stepSin + point.y * stepCos, 0f);
        }
        int capVertexStart = segmentCount;
        vertices[capVertexStart] = Vector3.right;
        vertices[capVertexStart + 1] = Vector3.right;
        vertices[capVertexStart + 2] = -Vector3.right;
        vertices[capVertexStart + 3] = -Vector3.right;
        float halfSegmentCountFloat = halfSegmentCount;
        uvs[capVertexStart] = new Vector2(0f, 0.5f);
        uvs[capVertexStart + 1] = new Vector2(1f, 0.5f);
        // uv.y is 0.5 at the 0° cap and (4 - 0.5) / 8 = 0.4375 at the 180° cap, while the loop
        // pairs run 0, 0.125, 0.25, 0.375.
        uvs[capVertexStart + 2] = new Vector2(0f, (halfSegmentCountFloat - 0.5f) / segmentCount);
        uvs[capVertexStart + 3] = new Vector2(1f, (halfSegmentCountFloat - 0.5f) / segmentCount);
        // capTriangleStart is 6, so the cap indices start at 18 and overwrite the six indices from
        // the loop's last pass, which pointed at vertices 8 and 9. The strip therefore keeps 3
        // quads between 22.5° and 157.5°, plus the 2 cap quads.
        int capTriangleStart = halfSegmentCount + 2;
        // The first cap quad joins the 22.5° pair (0, 1) to the 0° pair (8, 9).
        triangles[3 * capTriangleStart] = 0;
        triangles[3 * capTriangleStart + 1] = capVertexStart;
        triangles[3 * capTriangleStart + 2] = 1;
        triangles[3 * capTriangleStart + 3] = capVertexStart + 1;
        triangles[3 * capTriangleStart + 4] = capVertexStart;
        triangles[3 * capTriangleStart + 5] = 1;
        // The second cap quad joins the 157.5° pair (6, 7) to the 180° pair (10, 11).
        triangles[3 * capTriangleStart + 6] = capVertexStart - 2;
        triangles[3 * capTriangleStart + 7] = capVertexStart - 1;
        triangles[3 * capTriangleStart + 8] = capVertexStart + 3;
        triangles[3 * capTriangleStart + 9] = capVertexStart + 2;
        triangles[3 * capTriangleStart + 10] = capVertexStart + 3;
        triangles[3 * capTriangleStart + 11] = capVertexStart - 2;
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        return mesh;
    }

    public void AddOrbit(ElectionCarouselStarSystem.OrbitRenderingData orbit)
    {
        this.orbits.Add(orbit);
    }

    public void AddCarouselOrbit(ElectionCarouselStarSystem.OrbitRenderingData orbit)
    {
        this.carouselOrbit = orbit;
    }

    public void RemoveOrbit(ElectionCarouselStarSystem.OrbitRenderingData orbit)
    {
        // List.Remove drops only the first matching entry and does nothing when the orbit is not
        // in the list.
        this.orbits.Remove(orbit);
    }

    public ElectionCarouselStarSystem.OrbitRenderingData GetOrbit(int idx)
    {
        // Out-of-range indices get a newly constructed OrbitRenderingData instead of an exception.
        if (idx < 0 || idx >= this.orbits.Count)
        {
            return new ElectionCarouselStarSystem.OrbitRenderingData();
        }
        return this.orbits[idx];
    }

    public void Render()
    {
        // Materials are checked first, so a shader change on the view's orbit material takes
        // effect in this same call.
        CheckMaterial();
        Transform transform = this.View.Camera.transform;
        // Graphics.DrawMesh only queues each mesh for the current frame, so Render has to run
        // every frame. The back, carousel and front layering comes from the material render
        // queues, not from this call order.
        for (int i = 0; i < this.orbits.Count; i++)
        {
            Matrix4x4 backMatrix = OrbitLocalToWorldMatrix(this.orbits[i].Transform, transform, -1f);
            DrawOrbit(backMatrix, this.orbits[i].MaterialProperties, this.backOrbitMaterial);
        }
        // The carousel orbit uses its full localToWorldMatrix with no turn toward the camera.
        DrawOrbit(this.carouselOrbit.Transform.localToWorldMatrix, this.carouselOrbit.MaterialProperties, this.carouselOrbitMaterial);
        for (int j = 0; j < this.orbits.Count; j++)
        {
            Matrix4x4 frontMatrix = OrbitLocalToWorldMatrix(this.orbits[j].Transform, transform, 1f);
            DrawOrbit(frontMatrix, this.orbits[j].MaterialProperties, this.frontOrbitMaterial);
        }
    }

    private void DrawOrbit(Matrix4x4 matrix, MaterialPropertyBlock properties, Material mat)
    {
        // Draws submesh 0 on the view's layer for the view's camera only. The property block
        // carries each orbit's own values over the shared material.
        Graphics.DrawMesh(this.halfCircleMesh, matrix, mat, this.View.RenderingParams.Layer, this.View.Camera, 0, properties);
    }

    private void CheckMaterial()
    {
        // Only a missing copy or a shader that no longer matches the source triggers a rebuild.
        // New property values on the source material with the same shader are not recopied here.
        if (this.backOrbitMaterial == null ||
            this.frontOrbitMaterial == null ||
            this.carouselOrbitMaterial == null ||
            this.backOrbitMaterial.shader != this.View.RenderingParams.OrbitMat.shader ||
            this.frontOrbitMaterial.shader != this.View.RenderingParams.OrbitMat.shader ||
            this.carouselOrbitMaterial.shader != this.View.RenderingParams.OrbitMat.shader)
        {
            DuplicateMaterial();
            return;
        }
    }

    private void DuplicateMaterial()
    {
        this.backOrbitMaterial = new Material(this.View.RenderingParams.OrbitMat.shader);
        this.frontOrbitMaterial = new Material(this.View.RenderingParams.OrbitMat.shader);
        this.carouselOrbitMaterial = new Material(this.View.RenderingParams.OrbitMat.shader);
        this.backOrbitMaterial.CopyPropertiesFromMaterial(this.View.RenderingParams.OrbitMat);
        this.frontOrbitMaterial.CopyPropertiesFromMaterial(this.View.RenderingParams.OrbitMat);
        this.carouselOrbitMaterial.CopyPropertiesFromMaterial(this.View.RenderingParams.OrbitMat);
        // Offsets are relative to the copied queue. With 3000, for example, the back copy draws at
        // 2999, the carousel copy at 3000 and the front copy at 3001.
        this.backOrbitMaterial.renderQueue--;
        this.frontOrbitMaterial.renderQueue++;
    }

    private void CopyMaterialProperties()
    {
        this.backOrbitMaterial.CopyPropertiesFromMaterial(this.View.RenderingParams.OrbitMat);
        this.frontOrbitMaterial.CopyPropertiesFromMaterial(this.View.RenderingParams.OrbitMat);
        this.carouselOrbitMaterial.CopyPropertiesFromMaterial(this.View.RenderingParams.OrbitMat);
    }

    private Matrix4x4 OrbitLocalToWorldMatrix(Transform orbitTransform, Transform cameraTransform, float direction)
    {
        // Mathf.Sign returns 1 for 0, so only a negative direction gives the back half.
        direction = Mathf.Sign(direction);
        Vector3 toCamera = cameraTransform.position - orbitTransform.position;
        // Converting the Vector3 to a Vector4 sets w to 0, so the matrix applies rotation and
        // inverse scale but no translation. This gives the camera direction in orbit space, and
        // zeroing z then projects it onto the orbit plane.
        Vector4 localCameraDirection = orbitTransform.worldToLocalMatrix * toCamera;
        localCameraDirection.z = 0f;
        // Turns the mesh's +y (the middle of the half circle) toward that projected camera direction.
        Quaternion towardCamera = Quaternion.FromToRotation(Vector3.up, localCameraDirection);
        Quaternion orbitRotation = orbitTransform.rotation * towardCamera;
        if (direction < 0f)
        {
            // A 180° turn about local z moves the half circle to the opposite side. For example,
            // with the camera projected onto local +x, the front half's middle points at +x and
            // the back half's at -x.
            orbitRotation *= Quaternion.AngleAxis(180f, Vector3.forward);
        }
        // Uses localScale, so scale inherited from parent transforms is not applied, while
        // position and rotation are world values.
        return Matrix4x4.TRS(orbitTransform.position, orbitRotation, orbitTransform.localScale);
    }
}
