/*
 * Ear-clipping triangulation of a simple polygon given as 2D points. Triangulate uses the signed
 * Area to list vertex indices counterclockwise. It then walks three consecutive vertices at a
 * time, and whenever Snip confirms they form an ear (convex, with no other vertex inside per
 * InsideTriangle), it emits them as a triangle and removes the middle vertex. The result holds
 * indices into the original array, three per triangle, reversed before return.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class Triangulator
{
    private List<Vector2> m_points = new List<Vector2>();
 
    public Triangulator(Vector2[] points)
    {
        m_points = new List<Vector2>(points);
    }
 
    public int[] Triangulate()
    {
        List<int> indices = new List<int>();
 
        int n = m_points.Count;
        // Fewer than three points yield an empty index array.
        if (n < 3)
            return indices.ToArray();
 
        int[] V = new int[n];
        // Positive signed area means counterclockwise order with y up; otherwise the index order
        // is reversed so V is always counterclockwise.
        if (Area() > 0)
        {
            for (int v = 0; v < n; v++)
                V[v] = v;
        }
        else
        {
            for (int v = 0; v < n; v++)
                V[v] = (n - 1) - v;
        }
 
        int nv = n;
        // count bounds the search for an ear. It resets to twice the remaining vertices after each
        // clip, and if it runs out, only the triangles found so far are returned.
        int count = 2*nv;
        int v1 = 0;
        int v2 = nv - 1;
        while (nv > 2)
        {
            if ((count--) <= 0)
                //Error : adding points on a line didn’t work... :(
                return indices.ToArray();
            
            // u, v2 and w are consecutive positions in V, wrapping to 0. With nv 4 and v2 at 3,
            // this gives u 3, v2 0 and w 1.
            int u = v2;
            if (nv <= u)
                u = 0;
            v2 = u + 1;
            if (nv <= v2)
                v2 = 0;
            int w = v2 + 1;
            if (nv <= w)
                w = 0;
 
            if (Snip(u, v2, w, nv, V))
            {
                int a, b, c;
                a = V[u];
                b = V[v2];
                c = V[w];
                indices.Add(a);
                indices.Add(b);
                indices.Add(c);
                v1++;
                // The clipped middle vertex is removed by shifting the later entries left one
                // place.
                int s = v2;
                for (int t = v2 + 1; t < nv; t++)
                {
                    V[s] = V[t];
                    s++;
                }
                nv--;
                count = 2 * nv;
            }
        }
        // Reversing the whole list also reverses each triple, turning (a, b, c) into (c, b, a) and
        // flipping every triangle's winding.
        indices.Reverse();
        return indices.ToArray();
    }
 
    private float Area()
    {
        int n = m_points.Count;
 
        float A = 0.0f;
 
        // This is the shoelace sum over each edge from p to q. The square (0,0), (1,0), (1,1),
        // (0,1) gives 2, halved to an area of 1.
        for (int p = n - 1, q = 0; q < n; p = q++)
        {
            Vector2 pval = m_points[p];
            Vector2 qval = m_points[q];
 
            A += pval.x * qval.y - qval.x * pval.y;
        }
 
        return (A * 0.5f);
    }
 
    private bool Snip(int u, int v, int w, int n, int[] V)
    {
        int p;
 
        Vector2 A = m_points[V[u]];
        Vector2 B = m_points[V[v]];
        Vector2 C = m_points[V[w]];
 
        // A cross product of AB and AC below epsilon means a reflex or degenerate corner, so the
        // corner is not an ear.
        if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
            return false;
 
        for (p = 0; p < n; p++)
        {
            // The triangle's own three corners are not tested against it.
            if ((p == u) || (p == v) || (p == w))
                continue;
 
            Vector2 P = m_points[V[p]];
 
            if (InsideTriangle(A, B, C, P))
                return false;
        }
 
        return true;
    }
 
    private bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {

        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = C.x - B.x; ay = C.y - B.y;
        bx = A.x - C.x; by = A.y - C.y;
        cx = B.x - A.x; cy = B.y - A.y;
        apx = P.x - A.x; apy = P.y - A.y;
        bpx = P.x - B.x; bpy = P.y - B.y;
        cpx = P.x - C.x; cpy = P.y - C.y;

        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;

        // The edges count as inside, so a vertex lying on the candidate triangle's border also
        // blocks the ear.
        return ((aCROSSbp >= 0f) && (bCROSScp >= 0f) && (cCROSSap >= 0f));
    }
}
