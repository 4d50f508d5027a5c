/*
 * Defines a paint request holding the dirt type, placement, source position and room names. It
 * also adds an extension that tells whether a sequence already holds a request at nearly the same
 * spot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public struct PaintRequest
{
    public DirtType dirtType;
    public Vector3 position;
    public Vector3 sourcePosition;
    public string[] rooms;
    public float angle;
    public float scale;
    public bool priority;

    public PaintRequest(DirtType dirtType, Vector3 position, float angle, float scale, bool priority, Vector3 source, string[] rooms)
    {
        this.dirtType = dirtType;
        this.position = position;
        this.angle = angle;
        this.scale = scale;
        this.priority = priority;

        this.sourcePosition = source;
        this.rooms = rooms;
    }
}

public static class QueueComplement
{
    public static bool HasSimilar(this IEnumerable<PaintRequest> requests, PaintRequest request)
    {
        foreach(var r in requests)
        {
            // Vector2.Distance turns both Vector3 positions into Vector2 and drops z, so points
            // 0.03 apart in x match, a gap in z alone is ignored, and an empty sequence gives
            // false.
            if (Vector2.Distance(request.position, r.position) < 0.05f)
            {
                return true;
            }
        }
        return false;
    }
}
