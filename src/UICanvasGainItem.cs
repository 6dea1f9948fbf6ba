/*
 * Animates one reward icon for a chest gain. BeginRiseToArc picks the sprite, grows the icon from
 * nothing at an origin while moving it to a slot, and sets IsArcSettled when it arrives. A caller
 * can then punch its scale with PlayFinalePulse. Finally FlyAway sends it to the finishTo
 * transform stored at the start, where it shrinks to zero and destroys itself. All motion runs on
 * DOTween, and OnDestroy kills the rise sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UICanvasGainItem : MonoBehaviour
{
    public GameObject goItemSprite;

    /// <summary>
    /// World-space scale the icon rests at in its slot; the finale pulse peaks above this value and
    /// returns to it.
    /// </summary>
    private const float ScaleRest = 0.01f;
    private const float ScaleFinalePeak = 0.0135f;
    private const float ScaleFinalePeakCeremonial = 0.016f;
    private const float FinalePulseUpDuration = 0.07f;
    private const float FinalePulseDownDuration = 0.09f;
    private const float FinalePulseUpCeremonial = 0.12f;
    private const float FinalePulseDownCeremonial = 0.14f;
    private const float FlyDuration = 0.5f;

    private Sequence _riseSeq;
    private Transform _finishTo;
    /// <summary>
    /// Reset to false at each rise start and set to true only by the rise sequence's completion
    /// callback.
    /// </summary>
    private bool _arcSettled;

    public bool IsArcSettled => _arcSettled;

    public void BeginRiseToArc(string SkChestGain_TYPE_, string valueOrFrameId, Vector2 origin, Vector2 slotPos, Transform finishTo, float riseDuration)
    {
        // Without a finish target FlyAway has nowhere to go, so the icon is discarded before any
        // sprite or tween is set up.
        if (finishTo == null)
        {
            Destroy(gameObject);
            return;
        }
        _finishTo = finishTo;
        _arcSettled = false;
        ApplySprite(SkChestGain_TYPE_, valueOrFrameId);
        transform.position = origin;
        transform.localScale = Vector3.zero;
        // Very short rises are floored at 0.18 s, so a riseDuration of 0.1 still animates over
        // 0.18 s; longer values pass through unchanged.
        float duration = Mathf.Max(0.18f, riseDuration);
        _riseSeq = DOTween.Sequence();
        _riseSeq.Append(transform.DOMove(slotPos, duration).SetEase(Ease.OutQuint));
        _riseSeq.Join(transform.DOScale(ScaleRest, duration).SetEase(Ease.OutQuint));
        _riseSeq.OnComplete(() =>
        {
            _arcSettled = true;
        });
    }

    public void PlayFinalePulse(bool ceremonial = false)
    {
        float peak = ceremonial ? ScaleFinalePeakCeremonial : ScaleFinalePeak;
        float up = ceremonial ? FinalePulseUpCeremonial : FinalePulseUpDuration;
        float down = ceremonial ? FinalePulseDownCeremonial : FinalePulseDownDuration;
        // Stops any tween still running on this transform and resets to rest scale, so repeated
        // pulses start from the same size instead of stacking.
        transform.DOKill(false);
        transform.localScale = new Vector3(ScaleRest, ScaleRest, ScaleRest);
        transform.DOScale(peak, up).SetEase(Ease.OutBack).OnComplete(() =>
        {
            // The pulse-down starts inside the pulse-up callback, and the object may have been
            // destroyed in between, which this check guards against.
            if (this != null && gameObject != null)
            {
                transform.DOScale(ScaleRest, down).SetEase(Ease.OutQuad);
            }
        });
    }

    public void FlyAway()
    {
        if (_finishTo == null)
        {
            Destroy(gameObject);
            return;
        }
        // The target position is read once here, so if finishTo moves during the 0.5 s flight the
        // icon still flies to where it was.
        Vector3 target = _finishTo.position;
        Sequence flySeq = DOTween.Sequence();
        flySeq.Append(transform.DOScale(0f, FlyDuration).SetEase(Ease.OutQuint));
        flySeq.Join(transform.DOMove(target, FlyDuration).SetEase(Ease.OutQuint));
        flySeq.OnComplete(() =>
        {
            if (this != null && gameObject != null)
            {
                Destroy(gameObject);
            }
        });
    }

    private void ApplySprite(string SkChestGain_TYPE_, string valueOrFrameId)
    {
        // With no goItemSprite, or no Image on it, the icon keeps whatever sprite the prefab
        // already has.
        Image image = goItemSprite != null ? goItemSprite.GetComponent<Image>() : null;
        if (image == null)
            return;
        switch (SkChestGain_TYPE_)
        {
            case "techtron":
                image.sprite = RessourcesManager.Main.SpriteTechtron;
                image.SetNativeSize();
                break;
            case "money":
                image.sprite = RessourcesManager.Main.SpriteMoney;
                image.SetNativeSize();
                break;
            case "resource":
                // Resource ids are parsed from valueOrFrameId, and int.Parse throws on a
                // non-numeric value. Unlike the other branches, this one keeps the Image's current
                // size.
                image.sprite = InventoryItemsManager.GetSpriteByTypeAndItemId("resource", int.Parse(valueOrFrameId));
                break;
            default:
                // Any other type is treated as clothing. Unmatched names stay UNKNOW, and "gloves"
                // and "shoes" map to the left-side pieces.
                EnumClothType clothType = EnumClothType.UNKNOW;
                switch (SkChestGain_TYPE_)
                {
                    case "hat": clothType = EnumClothType.HAT; break;
                    case "haircup": clothType = EnumClothType.HAIRCUP; break;
                    case "glasses": clothType = EnumClothType.GLASSES; break;
                    case "cape": clothType = EnumClothType.CAPE; break;
                    case "tshirt": clothType = EnumClothType.TSHIRT; break;
                    case "gloves": clothType = EnumClothType.LEFT_GLOVE; break;
                    case "pant": clothType = EnumClothType.PANTS; break;
                    case "shoes": clothType = EnumClothType.LEFT_SHOE; break;
                }

                image.sprite = ClothesManager.Main.getClothSpriteById(clothType, int.Parse(valueOrFrameId));
                image.SetNativeSize();
                break;
        }
    }

    private void OnDestroy()
    {
        if (_riseSeq != null && _riseSeq.IsActive())
        {
            _riseSeq.Kill(false);
            _riseSeq = null;
        }
    }
}
