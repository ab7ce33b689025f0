using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits a simple polygon into triangles by ear clipping. The points may wind either way. The
/// triangles come out clockwise in (x, y), so a mesh laid on the x/z plane with y as z faces up.
/// </summary>
public class Triangulator
{
    private const float Epsilon = 1e-6f;

    private List<int> polygon = new List<int>();
    private List<int> triangles = new List<int>();

    /// <summary>
    /// Returns three indices into points per triangle.
    /// </summary>
    public int[] Triangulate(Vector2[] points)
    {
        polygon.Clear();
        triangles.Clear();

        // The corners are walked counter-clockwise, so every ear is a left turn.
        bool isClockwise = SignedArea(points) < 0f;
        for (int i = 0; i < points.Length; i++)
        {
            polygon.Add(isClockwise ? points.Length - 1 - i : i);
        }

        int index = 0;
        int misses = 0;

        while (polygon.Count > 3)
        {
            int count = polygon.Count;
            index %= count;
            int previous = polygon[(index + count - 1) % count];
            int current = polygon[index];
            int next = polygon[(index + 1) % count];
            float turn = Cross(points[current] - points[previous], points[next] - points[current]);

            if (Mathf.Abs(turn) < Epsilon)
            {
                // A corner on a straight line, or a doubled point, encloses nothing.
                polygon.RemoveAt(index);
                misses = 0;
            }
            else if ((turn > 0f && (misses >= count || !HasPointInside(points, previous, current, next))) || misses >= 2 * count)
            {
                // After a full round without an ear (a loop that crosses itself) a convex corner is
                // cut anyway, and after two any corner, so every point ends up in a triangle.
                AddTriangle(previous, current, next);
                polygon.RemoveAt(index);
                misses = 0;
            }
            else
            {
                index++;
                misses++;
            }
        }

        if (polygon.Count == 3)
        {
            AddTriangle(polygon[0], polygon[1], polygon[2]);
        }

        return triangles.ToArray();
    }

    // Takes a counter-clockwise corner and stores it clockwise.
    private void AddTriangle(int a, int b, int c)
    {
        triangles.Add(a);
        triangles.Add(c);
        triangles.Add(b);
    }

    // True when another remaining corner lies inside the counter-clockwise triangle a, b, c or on
    // its edges. A point doubling one of its corners does not count.
    private bool HasPointInside(Vector2[] points, int a, int b, int c)
    {
        for (int i = 0; i < polygon.Count; i++)
        {
            int p = polygon[i];

            if (points[p] == points[a] || points[p] == points[b] || points[p] == points[c])
            {
                continue;
            }

            if (Cross(points[b] - points[a], points[p] - points[a]) >= 0f &&
                Cross(points[c] - points[b], points[p] - points[b]) >= 0f &&
                Cross(points[a] - points[c], points[p] - points[c]) >= 0f)
            {
                return true;
            }
        }

        return false;
    }

    private static float SignedArea(Vector2[] points)
    {
        float area = 0f;

        for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
        {
            area += points[j].x * points[i].y - points[i].x * points[j].y;
        }

        return area / 2f;
    }

    private static float Cross(Vector2 u, Vector2 v)
    {
        return u.x * v.y - u.y * v.x;
    }
}
