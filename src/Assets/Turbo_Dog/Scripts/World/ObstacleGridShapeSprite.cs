/*
 * Stamps a sprite's opaque pixels into the grid, one pixel per cell, centred on the cell under the
 * object shifted by offset. init reads the texture's size and pixels once; renderFlat walks them
 * on each render. The gizmos outline the covered area and read the texture directly when init has
 * not run.
 */
using UnityEngine;
using Tether;

public class ObstacleGridShapeSprite : ObstacleGridShape
{
    public Vector2 offset;
    private Vector2 cachedOffset;

    [Header("Image to render")]
    public Sprite sprite;
    public float alphaCutoff = 0.1f;
    private Color[] spriteColors;
    private int spriteW;
    private int spriteH;

    public override void init()
    {
        base.init();

        // Size and pixels come from the whole texture, not the sprite's rectangle within it;
        // GetPixels requires the texture to be readable.
        spriteH = sprite.texture.height;
        spriteW = sprite.texture.width;
        spriteColors = sprite.texture.GetPixels();
    }

    public override void render()
    {
        prepareCursorColor();

        renderFlat();

        clearCursorColor();
    }

    private void renderFlat()
    {
        Vector3 pos = grid.inverseTransformPoint(mTransform.position);
        Vector2Int gridOffset = grid.getGridPos(pos);

        // Here offset counts grid cells and is rounded to whole cells.
        gridOffset.x += Mathf.RoundToInt(offset.x);
        gridOffset.y += Mathf.RoundToInt(offset.y);

        // Centers the image on the offset
        gridOffset.x -= spriteW >> 1;
        gridOffset.y -= spriteH >> 1;

        // GetPixels lists rows from the bottom up, so row s lands s cells above the shifted
        // origin; e.g. a 5×3 texture moves the origin left 2 and down 1.
        for (int s = 0; s < spriteH; s++)
        {
            int yIndex = s * spriteW;
            for (int n = 0; n < spriteW; n++)
            {
                int index = yIndex + n;
                // Only alpha strictly above alphaCutoff sets a cell; the pixel's colour channels
                // are not used.
                if (spriteColors[index].a > alphaCutoff)
                {
                    grid.setGridPoint(n + gridOffset.x, s + gridOffset.y);
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Matrix4x4 existingMatrix = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;

        // 0.4 units per cell stands in when no grid is set; the cube spans one cell per texture
        // pixel.
        float size = 0.4f;
        if (grid != null)
        {
            size = grid.worldSize;
        }

        int width = spriteW;
        int height = spriteH;
        if (width <= 0 && sprite != null)
        {
            // If play mode, sprite dimensions will already
            //   have been set.
            height = sprite.texture.height;
            width = sprite.texture.width;
        }

        Gizmos.color = Colors.alpha(ColorModel.getColor(colorType), 0.5f);
        Gizmos.DrawCube(offset, new Vector3(size * width, size * height, 0f));
        Gizmos.matrix = existingMatrix;
    }

    private void OnDrawGizmos()
    {
        Matrix4x4 existingMatrix = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;

        float size = 0.4f;
        if (grid != null)
        {
            size = grid.worldSize;
        }

        int width = spriteW;
        int height = spriteH;
        if (width <= 0 && sprite != null)
        {
            // If play mode, sprite dimensions will already
            //   have been set.
            height = sprite.texture.height;
            width = sprite.texture.width;
        }

        Gizmos.color = ColorModel.getColor(colorType);
        Gizmos.DrawWireCube(offset, new Vector3(size * width, size * height, 0f));
        Gizmos.matrix = existingMatrix;
    }
}
