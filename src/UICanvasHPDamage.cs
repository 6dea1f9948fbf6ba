/*
 * Spawns floating combat and feedback numbers on a world-space canvas: Setup shows damage,
 * SetupHeal shows a heal amount and SetupQuestFeedback shows arbitrary text. Each one places the
 * canvas and rescales it against the current game-area zoom so the number keeps a constant
 * on-screen size. It writes the label into whichever Text or TextMeshProUGUI child exists and
 * starts a LeanTween-driven coroutine that pops, moves and finally destroys the object. Outgoing
 * non-crit hits share one static counter that spreads successive numbers over an upper half-ring.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class UICanvasHPDamage : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances, so consecutive non-crit hits take the next of seven ring slots
    /// rather than stacking on one spot.
    /// </summary>
    private static int s_outgoingRingIndex = 0;

    private const float BASE_CANVAS_SCALE = 0.01f;
    private const float REFERENCE_ZOOM_PPU = 100f;

    public void Setup(Vector3 position, float HPDamage, int critTier = 0, float popupScale = 0f, bool incoming = false)
    {
        this.transform.position = position;
        ApplyZoomCompensation();
        // The raw float is printed, so a value of 12.5 shows as "-12.5".
        string text = "-" + HPDamage.ToString();
        if (!incoming)
        {
            if (critTier >= 2)
            {
                text = "!! " + text;
            }
            else if (critTier == 1)
            {
                text = "CRIT " + text;
            }
        }
        SetLabelText(text);
        if (incoming)
        {
            // Incoming hits ignore any given popupScale: tier 0 gives 0.72, tier 1 gives 0.82, and
            // tier 2 or more gives 0.92.
            popupScale = 0.72f + Mathf.Clamp(critTier, 0, 2) * 0.1f;
        }
        else if (popupScale <= 0f)
        {
            // Only a non-positive popupScale is replaced by the tier default; a positive scale
            // from the caller is kept for outgoing hits.
            popupScale = critTier >= 2 ? 2.85f : (critTier == 1 ? 2.1f : 1.45f);
        }
        StartCoroutine(IEDisplayDamage(gameObject, critTier, popupScale, incoming, position));
    }

    /// <summary>
    /// Short floater that rises and fades for quest progress / completion feedback.
    /// </summary>
    public void SetupQuestFeedback(Vector3 position, string text, Color color, float popupScale = 1.65f, float rise = 1.15f)
    {
        this.transform.position = position + Vector3.up * 0.35f * GetZoomWorldScale();
        ApplyZoomCompensation();
        SetLabelText(text);
        SetLabelColor(color);
        StartCoroutine(IEDisplayQuestFeedback(popupScale, rise));
    }

    public void SetupHeal(Vector3 position, float healAmount, float popupScale = 1.35f)
    {
        float zoomWorldScale = GetZoomWorldScale();
        // Adds random sideways jitter of up to 0.2 units plus a 0.55 lift, both scaled by zoom so
        // the offset looks the same on screen.
        this.transform.position = position + new Vector3(Random.Range(-0.2f, 0.2f) * zoomWorldScale, 0.55f * zoomWorldScale, 0f);
        ApplyZoomCompensation();
        // Rounded and floored at 1, so 0.3 shows "+1" and 2.6 shows "+3".
        int display = Mathf.Max(1, Mathf.RoundToInt(healAmount));
        SetLabelText("+" + display);
        SetLabelColor(UseHealItemVfx.FloaterColor);
        if (GameSettings.ReduceCombatJuice)
        {
            popupScale *= 0.85f;
        }
        StartCoroutine(IEDisplayQuestFeedback(popupScale, 0.85f));
    }

    private void SetLabelText(string text)
    {
        // Legacy Text takes precedence over TextMeshProUGUI when both exist in the children.
        if ((bool)GetComponentInChildren<Text>())
        {
            GetComponentInChildren<Text>().text = text;
        }
        else if ((bool)GetComponentInChildren<TextMeshProUGUI>())
        {
            GetComponentInChildren<TextMeshProUGUI>().text = text;
        }
    }

    private void SetLabelColor(Color color)
    {
        Text text = GetComponentInChildren<Text>();
        if (text != null)
        {
            text.color = color;
            return;
        }
        TextMeshProUGUI label = GetComponentInChildren<TextMeshProUGUI>();
        if (label != null)
        {
            label.color = color;
        }
    }

    private static float GetZoomWorldScale()
    {
        float pixelsPerUnit = REFERENCE_ZOOM_PPU;
        if (Engine.Main != null)
        {
            pixelsPerUnit = Engine.Main.GetGameAreaZoomPixelsPerUnit();
        }
        // Returns reference pixels-per-unit divided by the current value, so 200 ppu gives 0.5.
        // With no Engine.Main it returns 1, and any ppu below 1 is treated as 1.
        return REFERENCE_ZOOM_PPU / Mathf.Max(pixelsPerUnit, 1f);
    }

    private void ApplyZoomCompensation()
    {
        // At 200 ppu the canvas scale becomes 0.01 × 0.5 = 0.005, halving the world size to cancel
        // the doubled zoom.
        float scaleMultiplier = BASE_CANVAS_SCALE * GetZoomWorldScale();
        this.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier, scaleMultiplier);
    }

    private IEnumerator IEDisplayQuestFeedback(float popupScale, float rise)
    {
        // The prefab must carry a Text or TextMeshProUGUI child, and Text is preferred.
        GameObject goText = GetComponentInChildren<Text>() ? GetComponentInChildren<Text>().gameObject : GetComponentInChildren<TextMeshProUGUI>().gameObject;
        goText.transform.localScale = Vector3.zero;

        float zoomWorldScale = GetZoomWorldScale();
        Vector3 targetPos = transform.position + new Vector3(Random.Range(-0.2f, 0.2f) * zoomWorldScale, rise * zoomWorldScale, 0f);
        LeanTween.move(gameObject, targetPos, 0.85f).setEaseOutCubic();
        // Overshoots to 1.35× the target scale, then settles to popupScale after 0.14 s.
        LeanTween.scale(goText, new Vector2(popupScale * 1.35f, popupScale * 1.35f), 0.14f).setEaseOutBack();
        yield return new WaitForSeconds(0.14f);
        LeanTween.scale(goText, new Vector2(popupScale, popupScale), 0.12f).setEaseOutQuad();
        yield return new WaitForSeconds(0.75f);
        LeanTween.scale(goText, Vector2.zero, 0.18f).setEaseInBack();
        // The 0.2 s delay lets the 0.18 s shrink finish before the object is removed.
        Destroy(gameObject, 0.2f);
    }

    private IEnumerator IEDisplayDamage(GameObject go, int critTier, float popupScale, bool incoming, Vector3 origin)
    {
        var goText = go.GetComponentInChildren<Text>() ? go.GetComponentInChildren<Text>().gameObject : go.GetComponentInChildren<TextMeshProUGUI>().gameObject;
        goText.transform.localScale = Vector3.zero;
        goText.transform.localRotation = Quaternion.identity;

        float zoomWorldScale = GetZoomWorldScale();

        // Incoming numbers skip the arc: they drift up to a random point 0.45–0.9 units above the
        // origin, hold for 0.7 s, shrink and are destroyed.
        if (incoming)
        {
            Vector3 inPos = origin + new Vector3(Random.Range(-0.45f, 0.45f) * zoomWorldScale, Random.Range(0.45f, 0.9f) * zoomWorldScale, 0f);
            LeanTween.move(go, inPos, 0.22f).setEaseOutCubic();
            LeanTween.scale(goText, new Vector2(popupScale, popupScale), 0.16f).setEaseOutQuad();
            yield return new WaitForSeconds(0.7f);
            LeanTween.scale(goText, new Vector2(0.4f, 0.4f), 0.08f);
            Destroy(go, 0.08f);
            yield break;
        }

        float angleRad;
        if (critTier >= 1)
        {
            // Crit hits aim roughly straight up, jittered by ±0.45 rad and clamped to about
            // 50°–130°.
            angleRad = Mathf.Clamp((Mathf.PI / 2f) + Random.Range(-0.45f, 0.45f), Mathf.PI * 0.28f, Mathf.PI * 0.72f);
        }
        else
        {
            const int ringSlotCount = 7;
            // Slots are spaced π/6 apart, from 0 (right) to π (left). Index 3 gives π/2, straight
            // up, and index 7 wraps back to 0.
            float baseAngle = (s_outgoingRingIndex++ % ringSlotCount / (float)(ringSlotCount - 1)) * Mathf.PI;
            angleRad = Mathf.Clamp(baseAngle + Random.Range(-0.22f, 0.22f), 0f, Mathf.PI);
        }

        float arcRadius = Random.Range(0.24f, 0.42f) * zoomWorldScale;
        float popDistance = (critTier >= 2 ? 0.65f : (critTier == 1 ? 0.55f : 0.42f)) * zoomWorldScale;
        // For example, tier 0 at zoom scale 1 with arcRadius 0.3 and jitter 0.05 gives 0.3 + 0.42
        // + 0.05 = 0.77 units along outDir.
        float totalRadius = arcRadius + popDistance + Random.Range(0f, 0.12f) * zoomWorldScale;

        Vector3 outDir = new Vector3(Mathf.Cos(angleRad), Mathf.Sin(angleRad), 0f);
        Vector3 arcTarget = origin + outDir * arcRadius;
        // Clamped so the number never sits below the hit point, even after angle jitter; endPos
        // gets the same clamp.
        if (arcTarget.y < origin.y)
        {
            arcTarget.y = origin.y;
        }
        // The object jumps straight to the inner arc point, then eases outward to endPos.
        transform.position = arcTarget;

        Vector3 endPos = origin + outDir * totalRadius;
        if (endPos.y < origin.y)
        {
            endPos.y = origin.y;
        }
        float moveDuration = critTier >= 1 ? 0.38f : 0.32f;
        LeanTween.move(go, endPos, moveDuration).setEaseOutBack();

        float tiltDeg = Random.Range(-14f, 14f);
        LeanTween.rotateZ(goText, tiltDeg, 0.12f).setEaseOutCubic();

        // The scale punches to this peak, squashes to 0.88×, springs back to popupScale and holds
        // by tier (0.6, 0.72 or 0.85 s). It then shrinks and tilts back before destruction, so a
        // tier-2 hit lives about 1.1 s.
        float peakScale = popupScale * (critTier >= 2 ? 1.55f : (critTier == 1 ? 1.38f : 1.26f));
        LeanTween.scale(goText, new Vector2(peakScale, peakScale), 0.1f).setEaseOutCubic();
        yield return new WaitForSeconds(0.1f);

        LeanTween.scale(goText, new Vector2(popupScale * 0.88f, popupScale * 0.88f), 0.07f).setEaseInQuad();
        yield return new WaitForSeconds(0.07f);

        LeanTween.scale(goText, new Vector2(popupScale, popupScale), 0.12f).setEaseOutBack();
        float holdSeconds = critTier >= 2 ? 0.85f : (critTier == 1 ? 0.72f : 0.6f);
        yield return new WaitForSeconds(holdSeconds);

        LeanTween.scale(goText, new Vector2(0.45f, 0.45f), 0.1f).setEaseInBack();
        LeanTween.rotateZ(goText, 0f, 0.1f);
        Destroy(go, 0.1f);
    }
}
