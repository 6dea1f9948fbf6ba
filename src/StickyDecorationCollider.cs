/*
 * Marks zones where decorations may be placed and snaps positions into them. Each zone has a
 * Collider2D for its shape and a child MeshRenderer that shows the zone. Start hides that
 * renderer, and ShowAllStickyDecorationColliders turns it back on. The static queries search the
 * whole scene on every call. Both nearest-zone searches rank zones by the distance from the target
 * to the point GetClosestPointInsideCollider returns, so a zone that already contains the target
 * scores zero and wins.
 */
using UnityEngine;

/// <summary>
/// Component that displays Collider for placing decorations precisely
/// </summary>
public class StickyDecorationCollider : MonoBehaviour
{
    /// <summary>
    /// returns true if there's at least one sticky decoration collider
    /// </summary>
    /// <returns></returns>
    public static bool HasAnyStickyDecorationCollider()
    {
        StickyDecorationCollider[] stickyDecorationColliders = GameObject.FindObjectsByType<StickyDecorationCollider>();
        return !(stickyDecorationColliders == null || stickyDecorationColliders.Length == 0);
    }
    /// <summary>
    /// Display all colliders in the scene, so that player places decorations inside precisely on there
    /// </summary>
    /// <param name="isShown"></param>
    public static void ShowAllStickyDecorationColliders(bool isShown=true)
    {
        foreach(var item in GameObject.FindObjectsByType<StickyDecorationCollider>())
        { 
            // Only the first child MeshRenderer is toggled and the Collider2D is left alone, so
            // snapping works whether or not the zone is displayed.
            item.gameObject.GetComponentInChildren<MeshRenderer>().enabled = isShown; 
        }

    }

    /// <summary>
    /// Get the sticky decoration collider that is the closest to the given position
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public static StickyDecorationCollider GetStickyDecorationColliderCloserTo(float x,float y)
    {
        Vector2 targetPos = new Vector2(x, y);
        StickyDecorationCollider[] allColliders = GameObject.FindObjectsByType<StickyDecorationCollider>();
        StickyDecorationCollider bestCollider = null;
        // Starting at float.MaxValue lets the first zone always win. With no zones the loop never
        // runs and null is returned.
        float shortestDistance = float.MaxValue;

        foreach (var collider in allColliders)
        {
            Vector2 closestPoint = GetClosestPointInsideCollider(collider, targetPos);
            float distance = Vector2.Distance(targetPos, closestPoint);

            // The strict less-than keeps the earliest zone in scan order on ties. For example,
            // when two overlapping zones both contain the point, both score 0 and the first one
            // stays.
            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                bestCollider = collider;
            }
        }

        return bestCollider;
    }
    /// <summary>
    /// Get the closes point inside any of the sticky decoration colliders, which will be used to fix the decoration position for the user while placing
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public static Vector2 GetClosestPointInsideAnyCollider(Vector2 position)
    {
        StickyDecorationCollider[] allColliders = GameObject.FindObjectsByType<StickyDecorationCollider>();
        // With no zones in the scene the input position is returned unchanged.
        Vector2 bestPoint = position;
        float shortestDistance = float.MaxValue;

        foreach (var collider in allColliders)
        {
            Vector2 closestPoint = GetClosestPointInsideCollider(collider, position);
            float distance = Vector2.Distance(position, closestPoint);

            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                bestPoint = closestPoint;
            }
        }

        return bestPoint;
    }

    /// <summary>
    /// Returns the position itself when it is inside the zone. When it is outside, returns the
    /// nearest edge point moved 0.1 units toward the bounds center. If that moved point is not
    /// inside the shape, returns the bounds center when that is inside, else the edge point.
    /// </summary>
    public static Vector2 GetClosestPointInsideCollider(StickyDecorationCollider collider, Vector2 position)
    {
        if (collider == null)
            return position;

        // Get the collider's bounding box
        Collider2D col = collider.GetComponent<Collider2D>();
        // Without a Collider2D, the zone's transform position is used as the snap point whatever
        // the input was.
        if (col == null)
            return collider.transform.position; // Default to collider center if no Collider2D

        // Check if the point is already inside the collider
        if (col.OverlapPoint(position))
            return position; // Already inside, return the same point

        // Get the nearest point inside the collider
        Vector2 closestPoint = col.ClosestPoint(position);

        // Ensure the returned point is strictly inside
        Vector2 center = (Vector2)col.bounds.center;
        // The point is moved toward the bounds center rather than along the edge normal. For
        // example, with a box centered at (0,0), an edge at x=1 and input (3,0), ClosestPoint
        // gives (1,0), which becomes (0.9,0). For a concave shape the center can lie outside,
        // which the OverlapPoint check below catches.
        Vector2 directionToCenter = (center - closestPoint).normalized;
        Vector2 safePoint = closestPoint + directionToCenter * 0.1f; // Slightly move inside

        // Ensure the adjusted point is still inside
        if (!col.OverlapPoint(safePoint))
        {
            safePoint = col.OverlapPoint(center) ? center : closestPoint; // Fallback to center, or to the edge point if the center is outside
        }

        return safePoint;
    }



    private void Start()
    {
        //Hide sticky range display at start
        gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;       
    }

    private void Update()
    {
    }
}
