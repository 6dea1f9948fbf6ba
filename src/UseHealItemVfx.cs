/*
 * Plays the eat-and-heal effect when a heal item is used. A sprite pops above the eater's head and
 * the eater's making-action flag is held briefly. For the local player, the real HP gain is
 * applied in several weighted ticks with floaters. Each local play or cancel bumps a token, and
 * the coroutine steps, delayed callbacks and FinishLocalJuice check it, so an older play stops
 * acting. While the effect is active, a non-damage server HP value is held and applied on finish,
 * while damage or an HP drop cancels the effect.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Job 624: juice for CEL_USE_HEAL_ITEM_ON_MY_CHARACTER (stone + chicken), not generic item pickup.
/// Local eater: heal floaters from the actual HP gain only.
/// Remote: mirror eater, heal flash, item float; no duplicate floaters.
/// Combat packet HP is deferred only while local heal HP-walk is active, then applies on completion.
/// </summary>
public static class UseHealItemVfx
{
    private static readonly Color HealFloaterColor = new Color(0.35f, 0.95f, 0.45f, 1f);
    private const float HeadOffsetY = 1.05f;
    private const float PeakScale = 0.38f;
    /// <summary>Steady pose for the remaining eatAction duration (below held-item scale).</summary>
    private const float HoldScale = 0.32f;
    private const float MakeActionSeconds = 0.85f;
    private const float BobAmplitude = 0.06f;
    private const float TickGapSeconds = 0.16f;

    /// <summary>
    /// Bumped by every local play and every cancel; while it is 0, IsLocalHealJuiceActive is false.
    /// </summary>
    private static int s_localJuiceToken;
    /// <summary>
    /// Unscaled time at which the local effect counts as over; set ahead at the start and pulled
    /// back to now on finish.
    /// </summary>
    private static float s_localJuiceEndsAt = -1f;
    /// <summary>
    /// Server HP held during the effect; -1 means nothing is pending.
    /// </summary>
    private static float s_pendingServerHp = -1f;
    private static Coroutine s_localTicksRoutine;
    private static Tween s_makeActionClearTween;

    /// <summary>
    /// True only after a local play starts and before its end time, which FinishLocalJuice moves to
    /// the moment it runs.
    /// </summary>
    public static bool IsLocalHealJuiceActive
    {
        get
        {
            return s_localJuiceToken > 0
                && Time.unscaledTime < s_localJuiceEndsAt;
        }
    }

    public static Color FloaterColor => HealFloaterColor;

    /// <summary>Local caller: heal HP ticks + eat animation.</summary>
    public static void PlayLocal(int spriteId, float healAmountCatalog)
    {
        // With no local character, nothing is shown and the full catalog amount goes straight to
        // HP.
        CharacterContainer eater = CharacterContainer.Mine;
        if (eater == null)
        {
            Engine.Main?.AddMyHPFullFlow(healAmountCatalog);
            return;
        }

        // A new play stops the previous ticks and, through the new token, outdates their
        // callbacks. HP those ticks already added stays, and any held server HP is dropped.
        CancelLocalTicksOnly();
        s_localJuiceToken++;
        int token = s_localJuiceToken;
        s_pendingServerHp = -1f;

        // The window is at most 1.2 s; the ticks take at most four gaps of 0.16 s, so they finish
        // inside it and FinishLocalJuice then closes it.
        s_localJuiceEndsAt = Time.unscaledTime + MakeActionSeconds + 0.35f;
        PlayVisual(eater, spriteId, token, isLocal: true);

        Account acc = Engine.GetAccount();
        float maxHp = acc != null ? acc.GetPlayerMaxHP() : 100f;
        float hpBefore = acc != null ? acc.HP : 0f;
        // The heal is capped at the missing HP: a catalog 30 at 90 of 100 HP gives 10, and at full
        // HP it gives 0 and no ticks run.
        float actualHeal = Mathf.Max(0f, Mathf.Min(healAmountCatalog, maxHp - hpBefore));

        if (Engine.Main != null && actualHeal > 0.01f)
        {
            s_localTicksRoutine = Engine.Main.StartCoroutine(
                IELocalHealTicks(actualHeal, healAmountCatalog, token));
            return;
        }

        // With nothing to heal, the window closes at once while the visual keeps playing.
        FinishLocalJuice(token);
    }

    /// <summary>Remote observer: mirror eater only (no HP floaters / no SetHP).</summary>
    public static void PlayFromPacket(STCManualUseInventoryItem data)
    {
        // Ignores packets with no item or player, packets from another room when both room names
        // are known, and the local player, whose effect comes from PlayLocal.
        if (data?.inventoryItemUsed == null || string.IsNullOrEmpty(data.playername)) return;

        Account acc = Engine.GetAccount();
        if (acc != null && !string.IsNullOrEmpty(data.roomName)
            && !string.IsNullOrEmpty(acc.roomName)
            && data.roomName != acc.roomName)
            return;

        if (Engine.IsMyPlayername(data.playername)) return;

        CharacterContainer eater = CharacterContainer.Find(data.playername);
        if (eater == null) return;

        // Token 0 is unused for remote eaters; their pose is cleared after the delay without a
        // token check.
        PlayVisual(eater, data.inventoryItemUsed.sprite_id, 0, isLocal: false);
    }

    /// <summary>Combat HP packet while local juice active — defer vs damage.</summary>
    public static bool TryDeferServerHp(float hp, bool fromDamage)
    {
        // Returns true only when the value was stored for later.
        if (!IsLocalHealJuiceActive) return false;

        Account acc = Engine.GetAccount();
        if (acc == null) return false;

        // Damage, or any value more than 0.01 below current HP, ends the local effect instead of
        // being held; otherwise only the latest value is kept.
        if (fromDamage || hp < acc.HP - 0.01f)
        {
            CancelLocalJuice();
            return false;
        }

        s_pendingServerHp = hp;
        return true;
    }

    private static void PlayVisual(CharacterContainer eater, int spriteId, int token, bool isLocal)
    {
        if (eater == null) return;

        eater.SetIsMakingAction(true);
        eater.PlayHealFlash();

        if (isLocal)
        {
            // Keeping the local clear tween lets a new play or a cancel kill it; its token check
            // also stops an outdated clear from ending a newer pose.
            s_makeActionClearTween?.Kill(false);
            s_makeActionClearTween = DOVirtual.DelayedCall(MakeActionSeconds, () =>
            {
                if (token == s_localJuiceToken && eater != null)
                    eater.SetIsMakingAction(false);
            }).SetTarget(eater);
        }
        else
        {
            DOVirtual.DelayedCall(MakeActionSeconds, () =>
            {
                if (eater != null)
                    eater.SetIsMakingAction(false);
            }).SetTarget(eater);
        }

        Sprite sprite = InventoryItemsManager.GetSpriteById(spriteId);
        // Without a sprite, only the pose and the flash play.
        if (sprite == null) return;

        // Reduced juice shrinks the pop and hold scales to 85 % and the bob to 60 %.
        bool reduce = GameSettings.ReduceCombatJuice;
        float peakScale = reduce ? PeakScale * 0.85f : PeakScale;
        float holdScale = reduce ? HoldScale * 0.85f : HoldScale;
        float bobAmp = reduce ? BobAmplitude * 0.6f : BobAmplitude;

        GameObject go = new GameObject("UseHealItemVfx");
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprite;
        sr.sortingLayerName = CommonSettings.LAYER_PETS;
        sr.sortingOrder = 230;
        go.transform.SetParent(eater.transform, false);
        go.transform.localPosition = Vector3.up * HeadOffsetY;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.zero;

        AudioManager.Instance?.PlaySfxOrFallback(
            EnumSfx.CHARACTER_GET_ITEM, EnumSfx.GET_SOMETHING, randomizePitch: true);

        // Timeline: pop to peak in 0.12 s and settle in 0.08 s; from 0.20 s, a two-loop yoyo bob
        // and tilt of 0.56 s; from 0.75 s, a 0.22 s shrink. About 0.97 s in all.
        Sequence seq = DOTween.Sequence().SetTarget(go);
        seq.Append(go.transform.DOScale(peakScale, 0.12f).SetEase(Ease.OutBack));
        seq.Append(go.transform.DOScale(holdScale, 0.08f).SetEase(Ease.OutQuad));

        float holdStart = seq.Duration(includeLoops: true);
        seq.Insert(holdStart, go.transform
            .DOLocalMoveY(HeadOffsetY + bobAmp, 0.28f)
            .SetLoops(2, LoopType.Yoyo)
            .SetEase(Ease.InOutSine));
        seq.Insert(holdStart, go.transform
            .DOLocalRotate(new Vector3(0f, 0f, 12f), 0.28f, RotateMode.LocalAxisAdd)
            .SetLoops(2, LoopType.Yoyo)
            .SetEase(Ease.InOutSine));

        float shrinkStart = holdStart + 0.55f;
        seq.Insert(shrinkStart, go.transform.DOScale(0.02f, 0.22f).SetEase(Ease.InBack));
        // Moves to local y 0.45, which is below the 1.05 head offset, while it shrinks.
        seq.Insert(shrinkStart, go.transform.DOLocalMove(new Vector3(0f, 0.45f, 0f), 0.22f).SetEase(Ease.InQuad));
        // Destroys the object both on completion and on kill, so killing the sequence by its
        // target also removes it.
        seq.OnComplete(() =>
        {
            if (go != null)
                Object.Destroy(go);
        });
        seq.OnKill(() =>
        {
            if (go != null)
                Object.Destroy(go);
        });
    }

    private static IEnumerator IELocalHealTicks(float actualHeal, float catalogHeal, int token)
    {
        // The 3, 4 or 5 ticks chosen from the catalog amount are capped at the rounded real heal,
        // so a heal of 2 HP uses at most 2 ticks.
        int tickCount = ResolveTickCount(catalogHeal);
        tickCount = Mathf.Min(tickCount, Mathf.Max(1, Mathf.RoundToInt(actualHeal)));
        float[] weights = ResolveWeights(tickCount);
        float applied = 0f;
        bool reduce = GameSettings.ReduceCombatJuice;
        float gap = reduce ? TickGapSeconds * 0.75f : TickGapSeconds;

        for (int i = 0; i < tickCount; i++)
        {
            // Stops without finishing when a newer play or a cancel has changed the token; HP
            // already applied stays.
            if (token != s_localJuiceToken) yield break;

            float tickHeal;
            // The last tick takes the remainder so the total equals actualHeal exactly. Example:
            // catalog 15 healing a full 10 HP gives four ticks of 4, 3, 2 and then 1.
            if (i == tickCount - 1)
            {
                tickHeal = actualHeal - applied;
            }
            else
            {
                tickHeal = Mathf.Round(actualHeal * weights[i]);
                if (tickHeal < 0.01f) tickHeal = 0f;
                if (applied + tickHeal > actualHeal) tickHeal = actualHeal - applied;
            }

            if (tickHeal > 0.01f)
            {
                Engine.Main.AddMyHPFullFlow(tickHeal);
                CharacterContainer.Mine?.DisplayHeal(tickHeal);
                applied += tickHeal;
            }

            if (i < tickCount - 1)
                yield return new WaitForSeconds(gap);
        }

        // Heals of catalog 50 or more end with a life bar pulse unless reduced juice is on.
        if (catalogHeal >= 50f && !reduce)
            TryLifeBarFinalePulse();

        FinishLocalJuice(token);
        s_localTicksRoutine = null;
    }

    private static void FinishLocalJuice(int token)
    {
        // A stale token does nothing, so only the current play can close the window or release
        // held HP.
        if (token != s_localJuiceToken)
            return;

        s_localJuiceEndsAt = Time.unscaledTime;

        // Passes any held server HP to Engine after the ticks have been added, then clears it.
        if (s_pendingServerHp >= 0f)
        {
            float pending = s_pendingServerHp;
            s_pendingServerHp = -1f;
            Engine.Main?.ApplyServerConfirmedHP(pending, false);
        }
    }

    private static void CancelLocalTicksOnly()
    {
        if (s_localTicksRoutine != null && Engine.Main != null)
        {
            Engine.Main.StopCoroutine(s_localTicksRoutine);
            s_localTicksRoutine = null;
        }
    }

    /// <summary>
    /// Full cancel: stopping the ticks and bumping the token outdates the coroutine and the clear
    /// callback, and the pose ends now instead of after its delay. Held HP is thrown away, not
    /// applied.
    /// </summary>
    private static void CancelLocalJuice()
    {
        CancelLocalTicksOnly();
        s_localJuiceToken++;
        s_localJuiceEndsAt = -1f;
        s_pendingServerHp = -1f;
        s_makeActionClearTween?.Kill(false);
        CharacterContainer.Mine?.SetIsMakingAction(false);
    }

    private static int ResolveTickCount(float catalogHeal)
    {
        // Catalog up to 5 gives 3 ticks, up to 20 gives 4, and above that 5.
        if (catalogHeal <= 5f) return 3;
        if (catalogHeal <= 20f) return 4;
        return 5;
    }

    private static float[] ResolveWeights(int tickCount)
    {
        // Each weight set sums to 1. Counts 1 and 2 arise only after the cap by real heal in
        // IELocalHealTicks.
        switch (tickCount)
        {
            case 1: return new[] { 1f };
            case 2: return new[] { 0.6f, 0.4f };
            case 3: return new[] { 0.5f, 0.3f, 0.2f };
            case 4: return new[] { 0.4f, 0.3f, 0.2f, 0.1f };
            default: return new[] { 0.35f, 0.25f, 0.2f, 0.12f, 0.08f };
        }
    }

    private static void TryLifeBarFinalePulse()
    {
        CanvasInterface canvas = CanvasInterface.Instance;
        if (canvas == null || canvas.goLifeBar == null)
            return;

        Transform bar = canvas.goLifeBar.transform;
        Vector3 baseScale = bar.localScale;
        // Kills running tweens on the bar and restores its scale before punching it by 12 %, and
        // restores it again if the punch is killed.
        bar.DOKill(false);
        bar.localScale = baseScale;
        bar.DOPunchScale(baseScale * 0.12f, 0.28f, vibrato: 6, elasticity: 0.6f)
            .OnKill(() =>
            {
                if (bar != null) bar.localScale = baseScale;
            });
    }
}
