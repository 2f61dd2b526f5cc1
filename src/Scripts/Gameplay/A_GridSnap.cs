/*
 * Keeps a rectangular play area aligned to the grid. Whenever size changes, Update snaps the
 * transform's position and scale and copies them into bounds, which the controller uses for its
 * in-bounds checks. It also lists the centers of the cells.
 */
using UnityEngine;

public class A_GridSnap : MonoBehaviour
{
    public static A_GridSnap instance;

    public Vector2 size;
    private Vector2 sizeHist;
    public Bounds bounds;

    private void Awake()
    {
        instance = this;
    }
    void Update()
    {
        if (size != sizeHist)
        {
            buildSize();
            sizeHist = size;
        }
    }
    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }

    /// <summary>
    /// For example, a size of (7.3, 4.2) rounds to (8, 4), then 1 is added, giving a scale of (9,
    /// 5, 1) and one texture tile per unit.
    /// </summary>
    void buildSize()
    {
        transform.position = (Vector3)roundPos(transform.position, 1) + new Vector3(0, 0, 0.1f);
        transform.localScale = (Vector3)roundPos(size, 0.5f) + Vector3.one;
        bounds.center = transform.position;
        bounds.size = transform.localScale;
        GetComponent<MeshRenderer>().material.mainTextureScale = transform.localScale;
    }

    /// <summary>
    /// Fills cells column by column from the lower-left corner, with no shuffling. It returns null
    /// for zero. If more spaces are asked for than there are cells, the extra entries are left at
    /// zero.
    /// </summary>
    public Vector3[] findSpacesWithinGridRandom( int totalSpaces)
    {
        if (totalSpaces == 0)
        {
            return null;
        }
        Vector3[] spaces = new Vector3[totalSpaces];
        var dimensions = new Vector2((int)transform.localScale.x, (int)transform.localScale.y);
        int u = 0;
        for (int i = 0; i < (int)dimensions.x; i++)
        {
            for (int j = 0; j < (int)dimensions.y; j++)
            {
                spaces[u] = transform.position + (new Vector3(i - dimensions.x / 2 + 0.5f, j - dimensions.y / 2 + 0.5f, 0));
                u += 1;
                if (u >= totalSpaces){break;}
            }
            if (u >= totalSpaces) { break; }
        }
        return spaces;
    }

    /// <summary>
    /// Rounds to the nearest multiple of 1/factor. With a factor of 0.5, 3.65 becomes 4.
    /// </summary>
    private Vector2 roundPos(Vector2 posIn, float factor)
    {
        posIn.x = Mathf.Round(posIn.x * factor) / factor;
        posIn.y = Mathf.Round(posIn.y * factor) / factor;
        return posIn;
    }
}
