/*
 * Snaps world positions to a square grid, either to cell centres for blocks or to cell corners for
 * walls.
 */
using UnityEngine;

public class Snap : MonoBehaviour
{
    /// <summary>
    /// Cell side of 0.32 world units; 0.16 is half a cell.
    /// </summary>
    public const float GRID_SIZE = (2f * 0.16f);
    
    /// <summary>
    /// Floors each axis to its cell's corner, then adds half a cell. Example: x = 0.5 gives 0.5 /
    /// 0.32 = 1.5625, floored to 1, times 0.32 = 0.32, plus 0.16 = 0.48. For x = -0.1, the floor is
    /// -1, giving -0.16. The z axis is left unchanged.
    /// </summary>
    public static Vector3 SnapBlock(Vector3 position)
    {
        //make sure this is a multiple of the support block width

        //block allignment if support is width 0.32
		position.x = position.x / GRID_SIZE;
        position.x = Mathf.Floor(position.x);
		position.x = position.x * GRID_SIZE;
        position.x = position.x + 0.16f;

        position.y = position.y / GRID_SIZE;
        position.y = Mathf.Floor(position.y);
        position.y = position.y * GRID_SIZE;
        position.y = position.y + 0.16f;

        return position;
    }

    /// <summary>
    /// Same flooring as SnapBlock without the half-cell offset, so x = 0.5 snaps to 0.32.
    /// </summary>
    public static Vector3 GridSnapWall(Vector3 position)
    {
        position.x = position.x / GRID_SIZE;
        position.x = Mathf.Floor(position.x);
        position.x = position.x * GRID_SIZE;

        position.y = position.y / GRID_SIZE;
        position.y = Mathf.Floor(position.y);
        position.y = position.y * GRID_SIZE;

        return position;
    }
}
