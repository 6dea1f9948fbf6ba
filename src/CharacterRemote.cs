/*
 * Drives a character played by another client (enabled by CharacterContainer.SetIsMine only
 * while the character is not this player's). CharacterContainer moves such a character along the
 * positions received from the server; this component keeps its kinematic body from adding any
 * motion of its own, and settles the walk animation once the replay stops: the received
 * snapshots only exist while the other player moves, so the last one usually still carries a
 * running speed.
 */
using UnityEngine;

public class CharacterRemote : MonoBehaviour
{
    /// <summary>Seconds without any replayed motion before the character is shown standing.</summary>
    [SerializeField] private float secondsStillBeforeStanding = 0.3f;

    /// <summary>Moves shorter than this in one frame count as standing still.</summary>
    private const float STILL_DISTANCE_PER_FRAME = 0.001f;

    private Rigidbody2D body;
    private Animator animator;
    private Vector3 lastPosition;
    private float secondsStill;

    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
    }

    private void OnEnable()
    {
        lastPosition = transform.position;
        secondsStill = 0f;
        StopBody();
    }

    private void FixedUpdate()
    {
        StopBody();
    }

    private void LateUpdate()
    {
        if (Vector3.Distance(lastPosition, transform.position) > STILL_DISTANCE_PER_FRAME)
        {
            secondsStill = 0f;
        }
        else
        {
            secondsStill += Time.deltaTime;
        }
        lastPosition = transform.position;

        if (secondsStill < secondsStillBeforeStanding)
        {
            return;
        }

        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
        if (animator != null && animator.GetFloat("Speed") != 0f)
        {
            animator.SetFloat("Speed", 0f);
            animator.SetFloat("vSpeed", 0f);
        }
    }

    /// <summary>
    /// Only the replay moves a remote character, so any velocity left on its body (for example
    /// from the moment it was created) is cleared.
    /// </summary>
    private void StopBody()
    {
        if (body != null && body.linearVelocity != Vector2.zero)
        {
            body.linearVelocity = Vector2.zero;
        }
    }
}
