/*
 * Draws a UI Image as a six-cornered polygon. It places one center vertex and six corner vertices,
 * and scales each corner toward or away from the center by its own entry in value. The corners are
 * then joined as a fan of six triangles.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hexagonal : Image
{
    [SerializeField]
    private float defaultValue = 1f;

    public float[] value = new float[6];

    [SerializeField]
    public float height = 0.866025f;

    protected override void Awake()
    {
        base.Awake();
        // Overwrites every entry, including any set in the inspector, with defaultValue; value
        // needs at least six entries for OnPopulateMesh to read.
        for (int i = 0; i < value.Length; i++)
        {
            value[i] = defaultValue;
        }
    }

    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        Vector2 normUV = new Vector2(0.5f, 1f);
        Rect r = GetPixelAdjustedRect();
        // Half-extents of the rect centered on the local origin; for a 100×100 rect, v is
        // (-50,-50,50,50).
        Vector4 v = new Vector4(-0.5f, -0.5f, 0.5f, 0.5f);
        v.x *= r.width;
        v.y *= r.height;
        v.z *= r.width;
        v.w *= r.height;

        toFill.Clear();

        toFill.AddVert(new Vector3(Mathf.Lerp(v.x, v.z, 0.5f)
                       , Mathf.Lerp(v.y, v.w, 0.5f))
                       , color, new Vector2(0.5f, 0f));
        toFill.AddVert(value[0] * new Vector3(v.x, Mathf.Lerp(v.w, v.y, 0.5f)), color, normUV);
        // Top corners sit at v.w*height, e.g. 50*0.866 ≈ 43.3 with x at -25, which gives a regular
        // hexagon when width equals height; multiplying by value slides the corner along its ray
        // from the origin.
        toFill.AddVert(value[1] * new Vector3(Mathf.Lerp(v.x, v.z, 0.25f), v.w * height), color, normUV);
        toFill.AddVert(value[2] * new Vector3(Mathf.Lerp(v.x, v.z, 0.75f), v.w * height), color, normUV);
        toFill.AddVert(value[3] * new Vector3(v.z, Mathf.Lerp(v.w, v.y, 0.5f)), color, normUV);
        toFill.AddVert(value[4] * new Vector3(Mathf.Lerp(v.x, v.z, 0.75f), v.y * height), color, normUV);
        toFill.AddVert(value[5] * new Vector3(Mathf.Lerp(v.x, v.z, 0.25f), v.y * height), color, normUV);

        // Fan around vertex 0; the last triangle closes the ring from corner 6 back to corner 1.
        toFill.AddTriangle(0, 1, 2);
        toFill.AddTriangle(0, 2, 3);
        toFill.AddTriangle(0, 3, 4);
        toFill.AddTriangle(0, 4, 5);
        toFill.AddTriangle(0, 5, 6);
        toFill.AddTriangle(0, 6, 1);
    }
}
