/*
 * Throws a seed item sprite from the planting character to a plant's dirt. PlayFromPacket skips
 * packets whose username is "Nature", compared without case, and packets whose character can't be
 * found. Otherwise it passes the packet's resource sprite id to Play. Play shares the fertilizer
 * effect's timeline shape with slightly longer timings, a positive spin and a lower sorting order.
 * The object is destroyed both on completion and on kill.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>One-shot seed particle when a player plants a crop on a PVM plant dirt.</summary>
public static class PlantSeedVfx
{
    private const float Duration = 0.48f;
    private const float JumpPower = 1.15f;
    private const float PeakScale = 0.32f;
    private const float FlyScale = 0.22f;
    private const float HandOffsetY = 0.55f;
    private const float DirtOffsetY = 0.12f;

    public static void PlayFromPacket(STCDecors_PlantSeedOnInteractiveDecor data, PlayerPlant plant)
    {
        if (data == null || plant == null || string.IsNullOrEmpty(data.Username))
        {
            return;
        }

        if (string.Equals(data.Username, "Nature", System.StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        CharacterContainer character = CharacterContainer.Find(data.Username);
        if (character == null)
        {
            return;
        }

        // The packet's resource sprite id is cast to int to match the sprite lookup.
        int seedSpriteId = (int)data.RessourceSpriteId;
        Transform dirt = plant.goSpriteDirt != null ? plant.goSpriteDirt.transform : plant.transform;
        Play(character.transform, dirt, seedSpriteId);
    }

    public static void Play(Transform from, Transform to, int spriteId)
    {
        if (from == null || to == null)
        {
            return;
        }

        Sprite sprite = InventoryItemsManager.GetSpriteById(spriteId);
        if (sprite == null)
        {
            return;
        }

        Vector3 fromPos = from.position + Vector3.up * HandOffsetY;
        Vector3 toPos = to.position + Vector3.up * DirtOffsetY;

        GameObject go = new GameObject("PlantSeedVfx");
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        renderer.sortingLayerName = CommonSettings.LAYER_PETS;
        // This order is 220 on the pets layer. An overlapping fertilizer sprite at 225 draws above
        // it.
        renderer.sortingOrder = 220;
        go.transform.position = fromPos;
        go.transform.localScale = Vector3.zero;

        Sequence seq = DOTween.Sequence().SetTarget(go);
        seq.Append(go.transform.DOScale(PeakScale, 0.1f).SetEase(Ease.OutBack));
        seq.Append(go.transform.DOScale(FlyScale, 0.06f).SetEase(Ease.OutQuad));
        // The two pop tweens end at 0.1 + 0.06 = 0.16 s, and the flight starts there.
        float flightStart = seq.Duration(true);

        seq.Append(
            go.transform.DOJump(toPos, JumpPower, 1, Duration)
                .SetEase(Ease.InOutSine));
        seq.Join(
            go.transform.DORotate(new Vector3(0, 0, 360), Duration, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear));

        float absImpactEnd = flightStart + Duration;
        float pauseBeforeFade = 0.55f * Duration;
        // The jump ends at 0.16 + 0.48 = 0.64 s. After a 0.264 s rest the shrink starts at 0.904 s
        // and runs 0.216 s, so the sequence ends near 1.12 s.
        seq.Insert(
            absImpactEnd + pauseBeforeFade,
            go.transform.DOScale(0.02f, Duration * 0.45f).SetEase(Ease.InBack));

        seq.OnComplete(() =>
        {
            if (go != null)
            {
                UnityEngine.Object.Destroy(go);
            }
        });

        // This also removes the sprite when the sequence is killed before it finishes, for example
        // through its target. Unity's overloaded null check skips an object that is already
        // destroyed.
        seq.OnKill(() =>
        {
            if (go != null)
            {
                UnityEngine.Object.Destroy(go);
            }
        });
    }
}
