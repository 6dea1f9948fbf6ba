/*
 * Camera follow for the main camera. CharacterContainer sets target to this player's character
 * and Engine clears it before the room is torn down. LateUpdate, after the character has moved
 * for the frame, glides the camera toward the target with a short damping, keeping its own z; a
 * new target (a fresh character after a room change) is snapped to at once rather than glided to
 * across the map. Camera2DMaxAreaView runs later in the frame and clamps the result to the map.
 * GetLetterboxYSlack gives that clamp the extra vertical room a screen narrower than 16:9 has.
 */
using UnityEngine;

public class Camera2DFollowCustom : MonoBehaviour
{
    /// <summary>The map art is laid out for 1920x1080.</summary>
    private const float REFERENCE_ASPECT = 1920f / 1080f;

    public Transform target;

    /// <summary>Time in seconds the camera takes to catch up with the target, roughly.</summary>
    [SerializeField] private float damping = 0.15f;
    /// <summary>Height above the target's pivot the camera centres on.</summary>
    [SerializeField] private float offsetY = 0f;

    private Transform followedTarget;
    private Vector3 velocity = Vector3.zero;

    private void LateUpdate()
    {
        if (target == null)
        {
            followedTarget = null;
            return;
        }

        Vector3 destination = new Vector3(target.position.x, target.position.y + offsetY, transform.position.z);
        if (target != followedTarget)
        {
            followedTarget = target;
            velocity = Vector3.zero;
            transform.position = destination;
            return;
        }

        transform.position = Vector3.SmoothDamp(transform.position, destination, ref velocity, damping);
    }

    /// <summary>
    /// Half the height of the bands a 16:9 picture fitted to this camera's width would leave above
    /// and below it, in world units: 0 on a 16:9 or wider screen. On a 4:3 screen with an
    /// orthographic size of 5 it is 5 * (1 - 1.333 / 1.778) = 1.25.
    /// </summary>
    public static float GetLetterboxYSlack(Camera camera)
    {
        if (camera == null || !camera.orthographic || camera.pixelHeight <= 0)
        {
            return 0f;
        }
        float aspect = camera.aspect;
        if (aspect >= REFERENCE_ASPECT)
        {
            return 0f;
        }
        return camera.orthographicSize * (1f - aspect / REFERENCE_ASPECT);
    }
}
