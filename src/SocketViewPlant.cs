/*
 * A plant on a map that rewards touching it: when this player's character enters its trigger,
 * the client tells the server (CTSSocketViewPlantTriggerEnter) with the id of the plant's
 * SocketView, and the server answers the room with the gains (STCSocketViewPlantTriggerEnter),
 * which fly from that SocketView to the player. Any character entering makes the plant sway; only
 * this player's own character sends, at most once per cooldown, with the rustling sound.
 * SocketViewPlantGeneratingPet is the bush variant, which may release a wild pet instead.
 */
using DG.Tweening;
using UnityEngine;

public class SocketViewPlant : MonoBehaviour
{
    /// <summary>Free data sent with the trigger, set on the plant in the scene.</summary>
    [SerializeField] protected string data;
    /// <summary>Seconds during which entering again sends nothing.</summary>
    [SerializeField] private float secondsBetweenTriggers = 1f;
    /// <summary>Degrees of the sway played when a character walks in.</summary>
    [SerializeField] private float swayDegrees = 6f;

    private float lastTriggerTime = float.NegativeInfinity;
    private SocketView socketView;

    private void OnTriggerEnter2D(Collider2D other)
    {
        CharacterContainer character = other.GetComponentInParent<CharacterContainer>();
        if (character == null)
        {
            return;
        }

        Sway();

        if (!character.IsMine() || Time.time - lastTriggerTime < secondsBetweenTriggers)
        {
            return;
        }

        SocketView view = GetSocketView();
        if (view == null)
        {
            Debug.LogWarning(name + " has no SocketView; its trigger is not sent.");
            return;
        }

        lastTriggerTime = Time.time;
        AudioManager.Instance?.PlaySfx(EnumSfx.MOVE_BUSHES);
        SendTriggerEnter(view.GetViewId(), character);
    }

    /// <summary>Tells the server this player's character entered the plant with this view id.</summary>
    protected virtual void SendTriggerEnter(int viewId, CharacterContainer mine)
    {
        Engine.Main.SendClass(new CTSSocketViewPlantTriggerEnter()
        {
            To = mine.GetUsername(),
            Data = data,
            ViewId = viewId,
            Position = GetPlantPosition()
        });
    }

    /// <summary>The plant's own position, where the server places what comes out of it.</summary>
    protected SPosition GetPlantPosition()
    {
        return new SPosition()
        {
            X = transform.position.x,
            Y = transform.position.y
        };
    }

    /// <summary>The SocketView on this object, or on a parent when the trigger is a child.</summary>
    private SocketView GetSocketView()
    {
        if (socketView == null)
        {
            socketView = GetComponentInParent<SocketView>();
        }
        return socketView;
    }

    private void Sway()
    {
        // Completing the previous sway first puts the plant back upright, so sways never add up.
        transform.DOComplete();
        transform.DOPunchRotation(new Vector3(0f, 0f, swayDegrees), 0.4f, 6, 0.5f);
    }

    private void OnDestroy()
    {
        transform.DOKill();
    }
}
