/*
 * Feeding effect seen by everyone in the room when a player feeds a pet (STCFeedPet): the food's
 * icon pops out above the feeder, hops in an arc to the pet, spinning, and is swallowed with the
 * feeding sound. Packets for another room, for a feeder or pet not on screen, or for food without
 * an icon play nothing.
 */
using DG.Tweening;
using UnityEngine;

public static class FeedFoodVfx
{
    private const float FlightSeconds = 0.5f;
    private const float JumpPower = 0.9f;
    private const float PeakScale = 0.34f;
    private const float FlyScale = 0.24f;
    private const float HandOffsetY = 0.55f;
    private const float MouthOffsetY = 0.35f;
    private const float SwallowSeconds = 0.18f;

    public static void PlayFromPacket(STCFeedPet data)
    {
        if (data == null || data.foodGiven == null || string.IsNullOrEmpty(data.username))
        {
            return;
        }

        // Ignored only when both room names are known and differ.
        Account account = Engine.GetAccount();
        if (account != null && !string.IsNullOrEmpty(data.roomName)
            && !string.IsNullOrEmpty(account.roomName)
            && data.roomName != account.roomName)
        {
            return;
        }

        CharacterContainer feeder = CharacterContainer.Find(data.username);
        PetContainer pet = FindFedPet(data);
        if (feeder == null || pet == null)
        {
            return;
        }

        Play(feeder.transform, pet.transform, data.foodGiven.sprite_id);
    }

    /// <summary>A team pet is found by its uuid, a wild pet by its database id.</summary>
    private static PetContainer FindFedPet(STCFeedPet data)
    {
        if (!string.IsNullOrEmpty(data.ownedPetUuid) && OwnedPetsManager.Instance != null)
        {
            PetContainer owned = OwnedPetsManager.Instance.FindVisual(data.ownedPetUuid);
            if (owned != null)
            {
                return owned;
            }
        }
        if (!string.IsNullOrEmpty(data.petId) && int.TryParse(data.petId, out int petDbId))
        {
            return PetContainer.Find(petDbId);
        }
        return null;
    }

    public static void Play(Transform from, Transform to, int foodSpriteId)
    {
        if (from == null || to == null)
        {
            return;
        }

        Sprite sprite = InventoryItemsManager.GetSpriteById(foodSpriteId);
        if (sprite == null)
        {
            return;
        }

        Vector3 fromPos = from.position + Vector3.up * HandOffsetY;
        // The end point is read when the flight starts; a pet that wanders during the half second
        // is still close enough for the food to land on it.
        Vector3 toPos = to.position + Vector3.up * MouthOffsetY;

        GameObject go = new GameObject("FeedFoodVfx");
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        renderer.sortingLayerName = CommonSettings.LAYER_PETS;
        renderer.sortingOrder = 220;
        go.transform.position = fromPos;
        go.transform.localScale = Vector3.zero;

        Sequence seq = DOTween.Sequence().SetTarget(go);
        seq.Append(go.transform.DOScale(PeakScale, 0.1f).SetEase(Ease.OutBack));
        seq.Append(go.transform.DOScale(FlyScale, 0.06f).SetEase(Ease.OutQuad));
        seq.Append(go.transform.DOJump(toPos, JumpPower, 1, FlightSeconds).SetEase(Ease.InOutSine));
        seq.Join(go.transform.DORotate(new Vector3(0, 0, 360), FlightSeconds, RotateMode.FastBeyond360).SetEase(Ease.Linear));
        seq.AppendCallback(() => AudioManager.Instance?.PlaySfx(EnumSfx.PET_FEED));
        seq.Append(go.transform.DOScale(0.02f, SwallowSeconds).SetEase(Ease.InBack));

        seq.OnComplete(() =>
        {
            if (go != null)
            {
                Object.Destroy(go);
            }
        });
        // A sequence killed early also removes the icon, so nothing is left floating.
        seq.OnKill(() =>
        {
            if (go != null)
            {
                Object.Destroy(go);
            }
        });
    }
}
