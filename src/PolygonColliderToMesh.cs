using UnityEngine;

// Require the PolygonCollider2D component and MeshFilter component if they are not already attached
[RequireComponent(typeof(PolygonCollider2D))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]

public class PolygonColliderToMesh : MonoBehaviour
{
    void Start()
    {
        // Get the PolygonCollider2D component
        PolygonCollider2D polyCollider = GetComponent<PolygonCollider2D>();

        // Get the MeshFilter component
        MeshFilter meshFilter = GetComponent<MeshFilter>();

        // Create a new Mesh object from the collider points
        Mesh mesh = CreateMeshFromCollider(polyCollider);

        // Assign the mesh to the MeshFilter component
        meshFilter.mesh = mesh;
    }

    // Helper method to create a Mesh from PolygonCollider2D points
    Mesh CreateMeshFromCollider(PolygonCollider2D poly)
    {
        // Get the points of the polygon collider
        Vector2[] points = poly.points;

        // Convert the Vector2 points to Vector3 points (needed for the MeshRenderer)
        Vector3[] vertices = new Vector3[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            // Points stay in collider local space with z = 0, matching the transform the collider
            // uses.
            vertices[i] = points[i];
        }

        // Create the triangles (simple fan approach for convex polygons)
        int[] triangles = new int[(points.Length - 2) * 3];
        for (int i = 0; i < points.Length - 2; i++)
        {
            triangles[i * 3] = 0;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = i + 2;
        }

        // Create and assign the mesh
        Mesh mesh = new Mesh
        {
            vertices = vertices,
            triangles = triangles
        };

        // Recalculate mesh properties
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        return mesh;
    }
}
