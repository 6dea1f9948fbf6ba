/*
 * Moves the object upward from its starting point at scrollSpeed units per second and wraps back
 * every tileSizeZ units with Mathf.Repeat, so the loop is driven by Time.time rather than frame
 * count.
 */
using UnityEngine;

public class Scroller : MonoBehaviour
{
    Vector3 startPosition;

    // Speed of scrolling on the Y axis
    public float scrollSpeed;

    // Length before the scrolling starts repeating on the Y axis.
    public float tileSizeZ = 1f;

    // Use this for initialization
    void Start()
    {
        startPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // Calculate the new position while keeping the speed independend from the framerate
        float newPosition = Mathf.Repeat(Time.time * scrollSpeed, tileSizeZ);

        // Move the transform along the calculated vector
        transform.position = startPosition + (Vector3.up * newPosition);
    }
}
