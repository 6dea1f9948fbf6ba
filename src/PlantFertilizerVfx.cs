/*
 * Throws a fertilizer item sprite from a character to a plant's dirt as a one-shot effect.
 * PlayFromPacket finds the character by username and then calls Play, which builds a temporary
 * sprite object. Play drives that object with one DOTween sequence: a quick pop in size, a
 * spinning jump arc, a rest on the dirt and a shrink. The object is destroyed when the sequence
 * completes.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>One-shot fertilizer particle when an in-world plant is fertilized.</summary>
public static class PlantFertilizerVfx
{
    private const float Duration = 0.42f;
    private const float JumpPower = 1.05f;
    private const float PeakScale = 0.34f;
    private const float FlyScale = 0.24f;
    private const float HandOffsetY = 0.55f;
    private const float DirtOffsetY = 0.18f;

    public static void PlayFromPacket(STCDecors_FertilizePlant data, PlayerPlant plant)
    {
        if (data == null || plant == null || string.IsNullOrEmpty(data.Username))
        {
            return;
        }

        CharacterContainer character = CharacterContainer.Find(data.Username);
        if (character == null)
        {
            return;
        }

        // When the plant has no dirt sprite object, the plant's own transform is the target.
        Transform dirt = plant.goSpriteDirt != null ? plant.goSpriteDirt.transform : plant.transform;
        Play(character.transform, dirt, data.fertilizerSpriteId);
    }

    public static void Play(Transform from, Transform to, int spriteId)
    {
        if (from == null || to == null)
        {
            return;
        }

        // When the id has no sprite, the method returns before any object or sound is created.
        Sprite sprite = InventoryItemsManager.GetSpriteById(spriteId);
        if (sprite == null)
        {
            return;
        }

        Vector3 fromPos = from.position + Vector3.up * HandOffsetY;
        Vector3 toPos = to.position + Vector3.up * DirtOffsetY;

        GameObject go = new GameObject("PlantFertilizerVfx");
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        renderer.sortingLayerName = CommonSettings.LAYER_PETS;
        renderer.sortingOrder = 225;
        go.transform.position = fromPos;
        // The sprite starts at zero scale, so it stays invisible until the first tween grows it.
        go.transform.localScale = Vector3.zero;

        AudioManager.Instance?.PlaySfxOrFallback(
            EnumSfx.CHARACTER_PLANT_SEED,
            EnumSfx.GET_SOMETHING,
            true);

        // SetTarget ties the sequence to go, so DOTween can find or kill it by that object.
        Sequence seq = DOTween.Sequence().SetTarget(go);
        seq.Append(go.transform.DOScale(PeakScale, 0.09f).SetEase(Ease.OutBack));
        seq.Append(go.transform.DOScale(FlyScale, 0.05f).SetEase(Ease.OutQuad));
        // This is the length of the two pop tweens, 0.09 + 0.05 = 0.14 s, which is when the jump
        // begins.
        float flightStart = seq.Duration(true);

        seq.Append(
            go.transform.DOJump(toPos, JumpPower, 1, Duration)
                .SetEase(Ease.InOutSine));
        // Join runs one full turn in the negative z direction alongside the jump, over the same
        // 0.42 s.
        seq.Join(
            go.transform.DORotate(new Vector3(0, 0, -360), Duration, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear));

        float absImpactEnd = flightStart + Duration;
        float pauseBeforeFade = 0.55f * Duration;
        // Insert takes an absolute time. Impact is at 0.14 + 0.42 = 0.56 s, and the sprite then
        // rests 0.55 × 0.42 = 0.231 s on the dirt. The shrink therefore starts at 0.791 s and
        // lasts 0.189 s.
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
    }
}
