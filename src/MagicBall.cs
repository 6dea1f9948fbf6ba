/*
 * A thrown magic ball, made from RessourcesManager.MagicBallPrefab by players (CharacterContainer)
 * and pets (PetContainer). ThrowRightSide puts it at the throw point and sends it along the aim
 * direction, by its Rigidbody2D's velocity when it has one, otherwise by moving its transform.
 * The owner setters tell who threw it: a player (SetOwner), a wild pet (SetPetOwner) or a team pet
 * (SetOwner with the pet's player, then SetOwnedPetOwner). The ball does not detect hits itself:
 * characters and pets read its owner in their OnTriggerEnter2D and call Disappears when it has
 * hit. It also disappears after its lifetime or when it leaves the map.
 */
using DG.Tweening;
using UnityEngine;

public class MagicBall : MonoBehaviour
{
    /// <summary>World units per second.</summary>
    [SerializeField] private float speed = 9f;
    /// <summary>Seconds of flight before the ball vanishes on its own.</summary>
    [SerializeField] private float lifetimeSeconds = 1.6f;
    /// <summary>Seconds of the shrink played when the ball vanishes.</summary>
    [SerializeField] private float disappearSeconds = 0.12f;

    public string OwnerPlayername { get; private set; }
    public int OwnerPetDBId { get; private set; }
    public string OwnerOwnedPetUuid { get; private set; }

    private bool isPetOwner;
    private bool isThrown;
    private bool isDisappearing;
    private float secondsFlying;
    private Vector2 velocity;
    private Rigidbody2D body;

    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
    }

    /// <summary>Thrown by a player, or by a team pet on its player's behalf.</summary>
    public void SetOwner(string playername)
    {
        OwnerPlayername = playername;
    }

    /// <summary>Thrown by the wild pet with this database id.</summary>
    public void SetPetOwner(int petDbId)
    {
        OwnerPetDBId = petDbId;
        isPetOwner = true;
    }

    /// <summary>Thrown by the team pet with this uuid.</summary>
    public void SetOwnedPetOwner(string ownedPetUuid)
    {
        OwnerOwnedPetUuid = ownedPetUuid;
    }

    public bool IsPlayerOwner()
    {
        return !string.IsNullOrEmpty(OwnerPlayername);
    }

    public bool IsPetOwner()
    {
        return isPetOwner;
    }

    /// <summary>
    /// Starts the flight from <paramref name="position"/> along <paramref name="direction"/>; a
    /// zero direction throws straight to the side the thrower faces. The ball is mirrored to face
    /// that side.
    /// </summary>
    public void ThrowRightSide(bool isFacingRight, Vector2 position, Vector2 direction)
    {
        transform.position = new Vector3(position.x, position.y, transform.position.z);

        Vector2 aim = direction.sqrMagnitude > 0.0001f
            ? direction.normalized
            : (isFacingRight ? Vector2.right : Vector2.left);
        velocity = aim * speed;

        Vector3 scale = transform.localScale;
        scale.x = isFacingRight ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
        transform.localScale = scale;

        if (body != null)
        {
            body.bodyType = RigidbodyType2D.Kinematic;
            body.gravityScale = 0f;
            body.linearVelocity = velocity;
        }

        secondsFlying = 0f;
        isThrown = true;
    }

    private void Update()
    {
        if (!isThrown || isDisappearing)
        {
            return;
        }

        if (body == null)
        {
            transform.position += (Vector3)(velocity * Time.deltaTime);
        }

        secondsFlying += Time.deltaTime;
        if (secondsFlying >= lifetimeSeconds || IsOutsideMap())
        {
            Disappears();
        }
    }

    private bool IsOutsideMap()
    {
        if (Engine.Main == null)
        {
            return false;
        }
        Vector3 p = transform.position;
        return p.x < Engine.Main.GetMinMapLimitX() || p.x > Engine.Main.GetMaxMapLimitX()
            || p.y < Engine.Main.GetMinMapLimitY() || p.y > Engine.Main.GetMaxMapLimitY();
    }

    /// <summary>
    /// Stops the ball, turns its colliders off so it hits nothing more, shrinks it away and
    /// destroys it. Later calls do nothing.
    /// </summary>
    public void Disappears()
    {
        if (isDisappearing)
        {
            return;
        }
        isDisappearing = true;
        velocity = Vector2.zero;
        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
        }
        foreach (Collider2D ballCollider in GetComponents<Collider2D>())
        {
            ballCollider.enabled = false;
        }

        transform.DOScale(0f, disappearSeconds)
            .SetTarget(transform)
            .OnComplete(() =>
            {
                if (this != null)
                {
                    Destroy(gameObject);
                }
            });
    }

    private void OnDestroy()
    {
        DOTween.Kill(transform);
    }
}
