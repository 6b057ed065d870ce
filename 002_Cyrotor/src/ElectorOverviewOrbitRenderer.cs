using UnityEngine;
using System.Collections.Generic;


public class ElectorOverviewOrbitRenderer
{
    public ElectorOverviewSystemsView View { get; private set; }
    private Mesh halfCircleMesh;
    private List<ElectionCarouselStarSystem.OrbitRenderingData> orbits;
    private ElectionCarouselStarSystem.OrbitRenderingData carouselOrbit;
    private Material backOrbitMaterial;
    private Material frontOrbitMaterial;
    private Material carouselOrbitMaterial;

    public Material OrbitMat { get; set; }

    public int OrbitCount
    {
        get
        {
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

    public static Mesh CreateCircleMesh()
    {
        Mesh mesh = new Mesh();
        mesh = new Mesh();
        int num = 8;
        float f = 6.28318548f / (float)num;
        float num2 = Mathf.Sin(f);
        float num3 = Mathf.Cos(f);
        int num4 = 2 * num;
        Vector3[] array = new Vector3[num4];
        Vector2[] array2 = new Vector2[num4];
        int[] array3 = new int[3 * num4];
        Vector3 right = Vector3.right;
        for (int i = 0; i < num; i++)
        {
            // Each pair shares one unit-circle position and differs only in uv.x (0 or 1). Ring
            // width therefore does not come from vertex positions.
            array[2 * i] = right;
            array[2 * i + 1] = right;
            array2[2 * i] = new Vector2(0f, (float)i / (float)num);
            array2[2 * i + 1] = new Vector2(1f, (float)i / (float)num);
            // The modulo wraps the last quad back to vertices 0 and 1, which closes the ring. For
            // i = 7, 2*7+2 becomes 0.
            array3[6 * i] = 2 * i % num4;
            array3[6 * i + 1] = (2 * i + 1) % num4;
            array3[6 * i + 2] = (2 * i + 2) % num4;
            array3[6 * i + 3] = (2 * i + 1) % num4;
            array3[6 * i + 4] = (2 * i + 3) % num4;
            array3[6 * i + 5] = (2 * i + 2) % num4;
            // Rotates the point counterclockwise by 45° in the XY plane.
            right = new Vector3(right.x * num3 - right.y * num2, right.x * num2 + right.y * num3, 0f);
        }
        mesh.vertices = array;
        mesh.uv = array2;
        mesh.triangles = array3;
        return mesh;
    }

    public static Mesh CreateHalfCircleMesh()
    {
        Mesh mesh = new Mesh();
        mesh = new Mesh();
        int num = 8;
        float f = 6.28318548f / (float)num;
        float num2 = Mathf.Sin(f);
        float num3 = Mathf.Cos(f);
        int num4 = num + 4;
        Vector3[] array = new Vector3[num4];
        Vector2[] array2 = new Vector2[num4];
        // 12 vertices give 30 indices (10 triangles). The loop writes entries 0..23, and the caps
        // below write entries 18..29.
        int[] array3 = new int[3 * (num4 - 2)];
        float f2 = 3.14159274f / (float)num;
        // The strip starts at 22.5° (half a 45° step). Vertices land at 22.5°, 67.5°, 112.5° and
        // 157.5°, and the end caps fill in 0° and 180°.
        Vector3 vector = new Vector3(Mathf.Cos(f2), Mathf.Sin(f2));
        Vector3 vector2 = vector;
        int num5 = num / 2;
        for (int i = 0; i < num5; i++)
        {
            array[2 * i] = vector2;
            array[2 * i + 1] = vector2;
            array2[2 * i] = new Vector2(0f, (float)i / (float)num);
            array2[2 * i + 1] = new Vector2(1f, (float)i / (float)num);
            array3[6 * i] = 2 * i % num4;
            array3[6 * i + 1] = (2 * i + 1) % num4;
            array3[6 * i + 2] = (2 * i + 2) % num4;
            array3[6 * i + 3] = (2 * i + 1) % num4;
            array3[6 * i + 4] = (2 * i + 3) % num4;
            array3[6 * i + 5] = (2 * i + 2) % num4;
            vector2 = new Vector3(vector2.x * num3 - vector2.y * num2, vector2.x * num2 + vector2.y * num3, 0f);
        }
        int num6 = num;
        array[num6] = Vector3.right;
        array[num6 + 1] = Vector3.right;
        array[num6 + 2] = -Vector3.right;
        array[num6 + 3] = -Vector3.right;
        float num7 = (float)num5;
        array2[num6] = new Vector2(0f, 0.5f);
        array2[num6 + 1] = new Vector2(1f, 0.5f);
        array2[num6 + 2] = new Vector2(0f, (num7 - 0.5f) / (float)num);
        array2[num6 + 3] = new Vector2(1f, (num7 - 0.5f) / (float)num);
        // Cap triangles start at index entry 18. That overwrites the six entries from the last
        // loop pass, so the final mesh is three 45° quads plus two 22.5° end quads, spanning 0° to
        // 180°.
        int num8 = num5 + 2;
        array3[3 * num8] = 0;
        array3[3 * num8 + 1] = num6;
        array3[3 * num8 + 2] = 1;
        array3[3 * num8 + 3] = num6 + 1;
        array3[3 * num8 + 4] = num6;
        array3[3 * num8 + 5] = 1;
        array3[3 * num8 + 6] = num6 - 2;
        array3[3 * num8 + 7] = num6 - 1;
        array3[3 * num8 + 8] = num6 + 3;
        array3[3 * num8 + 9] = num6 + 2;
        array3[3 * num8 + 10] = num6 + 3;
        array3[3 * num8 + 11] = num6 - 2;
        mesh.vertices = array;
        mesh.uv = array2;
        mesh.triangles = array3;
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
        this.orbits.Remove(orbit);
    }

    public ElectionCarouselStarSystem.OrbitRenderingData GetOrbit(int idx)
    {
        if (idx < 0 || idx >= this.orbits.Count)
        {
            // An out-of-range index returns a freshly constructed value instead of throwing.
            return new ElectionCarouselStarSystem.OrbitRenderingData();
        }
        return this.orbits[idx];
    }

    public void Render()
    {
        CheckMaterial();
        Transform transform = this.View.Camera.transform;
        for (int i = 0; i < this.orbits.Count; i++)
        {
            Matrix4x4 matrix = OrbitLocalToWorldMatrix(this.orbits[i].Transform, transform, -1f);
            DrawOrbit(matrix, this.orbits[i].MaterialProperties, this.backOrbitMaterial);
        }
        // The carousel orbit uses its own transform unchanged. It is not turned toward the camera.
        DrawOrbit(this.carouselOrbit.Transform.localToWorldMatrix, this.carouselOrbit.MaterialProperties, this.carouselOrbitMaterial);
        for (int j = 0; j < this.orbits.Count; j++)
        {
            Matrix4x4 matrix2 = OrbitLocalToWorldMatrix(this.orbits[j].Transform, transform, 1f);
            DrawOrbit(matrix2, this.orbits[j].MaterialProperties, this.frontOrbitMaterial);
        }
    }

    private void DrawOrbit(Matrix4x4 matrix, MaterialPropertyBlock properties, Material mat)
    {
        Graphics.DrawMesh(this.halfCircleMesh, matrix, mat, this.View.RenderingParams.Layer, this.View.Camera, 0, properties);
    }

    private void CheckMaterial()
    {
        // Only a null material or a shader change rebuilds the copies. Property edits on OrbitMat
        // under the same shader are not picked up here.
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
        // Graphics.DrawMesh only queues draws, so the call order in Render does not set layering.
        // These queue offsets do: back halves sort before the carousel and front halves after it.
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
        // Mathf.Sign(0) is 1, so a zero direction draws the front half.
        direction = Mathf.Sign(direction);
        Vector3 to = cameraTransform.position - orbitTransform.position;
        // The implicit Vector3-to-Vector4 conversion sets w to 0, so only the rotation and scale
        // apply, not the translation.
        Vector4 v = orbitTransform.worldToLocalMatrix * to;
        // Projects the camera direction onto the orbit's local XY plane, the plane the mesh lies
        // in.
        v.z = 0f;
        // Turns the mesh's +y (the middle of the half circle) toward that projected camera direction.
        Quaternion quaternion = Quaternion.FromToRotation(Vector3.up, v);
        Quaternion rotation = orbitTransform.rotation;
        Quaternion q2 = rotation * quaternion;
        if (direction < 0f)
        {
            // A 180° turn about z puts the mesh on the opposite half for the back pass.
            q2 *= Quaternion.AngleAxis(180f, Vector3.forward);
        }
        return Matrix4x4.TRS(orbitTransform.position, q2, orbitTransform.localScale);
    }
}
