/*
 * Splits a grid's cursor colour by one or two planes. applyToGrid builds each plane from a local
 * 2D normal turned into world space and passing through this object's position, then hands the
 * planes and their colour presets to ObstacleGrid.setColorPlanes: two presets for one plane, four
 * with useBothPlanes. The editor gizmos draw the matching regions as translucent squares so the
 * split can be seen in the scene.
 */
using UnityEngine;
using Tether;

public class ObstacleGridColorPlane : MonoBehaviour
{
    private Transform mTransform;

    /// <summary>
    /// Given in local space with z taken as zero, so the object's rotation decides the plane's
    /// world direction.
    /// </summary>
    public Vector2 normal;
    public ColorModel.Preset color1;
    public ColorModel.Preset color2;

    /// <summary>
    /// When false, normal2, color3 and color4 are ignored by both applyToGrid and the gizmos.
    /// </summary>
    public bool useBothPlanes = false;
    public Vector2 normal2;
    public ColorModel.Preset color3;
    public ColorModel.Preset color4;

    private void Awake()
    {
        mTransform = transform;
    }

    public void applyToGrid(ObstacleGrid grid)
    {
        Vector3 wNormal = mTransform.TransformDirection(normal);
        Plane plane1 = new Plane(wNormal, mTransform.position);

        if (useBothPlanes)
        {
            Vector3 wNormal2 = mTransform.TransformDirection(normal2);
            Plane plane2 = new Plane(wNormal2, mTransform.position);

            grid.setColorPlanes(plane1, color1, color2, plane2, color3, color4);
        }
        else
        {
            grid.setColorPlanes(plane1, color1, color2);
        }
    }

    private void OnDrawGizmosSelected()
    {
        drawGizmosWithAlpha(0.3f);
    }

    private void OnDrawGizmos()
    {
        drawGizmosWithAlpha(0.1f);
    }

    private void drawGizmosWithAlpha(float alpha)
    {
        // The gizmo matrix is switched to local space so the normals can be used directly, then
        // restored at the end so later gizmo drawing is unaffected; transform is read directly
        // because mTransform is only set in Awake.
        Matrix4x4 existingMatrix = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        float worldSize = 4f;

        float halfSize = worldSize * 0.5f;

        if (useBothPlanes)
        {
            Color c1 = Colors.alpha(ColorModel.getColor(color1), alpha);
            Color c2 = Colors.alpha(ColorModel.getColor(color2), alpha);
            Color c3 = Colors.alpha(ColorModel.getColor(color3), alpha);
            Color c4 = Colors.alpha(ColorModel.getColor(color4), alpha);

            Gizmos.color = c1;
            // Each square sits half its 4-unit size along the signed normals; e.g. unit normals
            // (1,0) and (0,1) centre color1's square at (2,2) and color4's at (-2,-2).
            Gizmos.DrawCube(normal * halfSize + normal2 * halfSize, new Vector3(worldSize, worldSize, 0.2f));

            Gizmos.color = c2;
            Gizmos.DrawCube(normal * halfSize - normal2 * halfSize, new Vector3(worldSize, worldSize, 0.2f));

            Gizmos.color = c3;
            Gizmos.DrawCube(normal * -halfSize + normal2 * halfSize, new Vector3(worldSize, worldSize, 0.2f));

            Gizmos.color = c4;
            Gizmos.DrawCube(normal * -halfSize - normal2 * halfSize, new Vector3(worldSize, worldSize, 0.2f));
        }
        else
        {
            Color c1 = Colors.alpha(ColorModel.getColor(color1), alpha);
            Color c2 = Colors.alpha(ColorModel.getColor(color2), alpha);

            Gizmos.color = c1;
            // color1 is shown on the side the normal points to, color2 on the opposite side.
            Gizmos.DrawCube(normal * halfSize, new Vector3(worldSize, worldSize, 0.2f));

            Gizmos.color = c2;
            Gizmos.DrawCube(normal * -halfSize, new Vector3(worldSize, worldSize, 0.2f));
        }

        Gizmos.matrix = existingMatrix;
    }
}
