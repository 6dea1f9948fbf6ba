/*
 * Drives one character in the scene: the local player, another player or an NPC. For the local
 * character (the one held in the static Mine), coroutines sample position and animator state. They
 * queue these as timed snapshots and send the queue in batches, plus a periodic full position
 * update. Update keeps that character inside the map: it moves to a neighbouring map, clamps at
 * the edge or rescues it from a fall into the void. For other characters,
 * SetSequencePositionsToPlay receives snapshot arrays, IEPlaySequence steps through them and
 * Update glides the transform toward each snapshot's destination. Setup must run first, because it
 * fixes the name, ownership, NPC flag, position, stats, skin and facing. The remaining members
 * drive the name label, chat bubbles with sounds and face sprites, sleep and inactivity, effects,
 * hit and heal feedback, and the shield.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using static System.Net.Mime.MediaTypeNames;
using UnityEngine.EventSystems;

public class CharacterContainer : MonoBehaviour
{
    /// <summary>
    /// Sampling interval for recorded snapshots and also the cap on each snapshot's duration, both
    /// when recording and when replaying: 0.1 s is 100 ms.
    /// </summary>
    float SECONDS_BETWEEN_EACH_SEQUENCE = .1f; //updateFPS
    /// <summary>
    /// Minimum pause between two sends of the snapshot queue, applied by
    /// IEAutoSendSequencePositionsQueueWorker.
    /// </summary>
    float SECONDS_BETWEEN_EACH_SEQUENCE_SOCKET_QUEUE_SENT = .3f; //SendFPS

    public bool IsNPC = false;
    public string ownerUsername;

    public GameObject goTextUsername;
    public GameObject goTextLevel;
    public GameObject goLevelIcon;
    public GameObject goFlagColor;
    public GameObject goFlag;
    public GameObject goZzzIcon;
    public GameObject goCanvasUsername;
    public GameObject goShadow;
    public GameObject goArrowMe;
    public GameObject goWritingText;
    public GameObject goCameraCharacter;
    public GameObject goBackgroundHoverCharacter;
    public GameObject goEmotionFaceSprite;
    public GameObject goParticlePremiumEffects;
    public GameObject goNewQuest;
    public GameObject goPendingQuest;
    public Transform petPoint1;
    public Transform petPoint2;


    /// <summary>
    /// At most one bubble exists per character, because ShowMessageSaid destroys the previous one
    /// before creating the next.
    /// </summary>
    public GameObject currentBubble = null;

    public AudioSource audioSourceMovement;
    public AudioSource audioSourceEmotion;

    private Animator animator = null;
    /// <summary>
    /// Sorting order last applied by SetCharacterZPosition; it is also embedded in the GameObject
    /// name.
    /// </summary>
    private int orderLayerTarget = 0;
    int money = 0;
    int gender = 0;
    int role = 0;
    /// <summary>
    /// Any value other than NONE adds the VIP tag to the name label and turns on the premium
    /// particles.
    /// </summary>
    EnumPremiumType premiumType = EnumPremiumType.NONE;
    /// <summary>
    /// A level of 0 or below hides the "(level)" part of the name label.
    /// </summary>
    int level = 0;
    /// <summary>ISO 639-1 from server profile (lowercase); null if unset.</summary>
    public string spokenLanguage;
    /// <summary>ISO 3166-1 alpha-2 do PaysBanner (ex.: BR); null se não definido.</summary>
    public string countryCode;

    /// <summary>
    /// The local player's container; IsMine compares against this reference. In the shown code only
    /// SetIsMine(true) assigns it, and SetIsMine(false) leaves it untouched.
    /// </summary>
    public static CharacterContainer Mine;
    /// <summary>
    /// Multiplier on the platformer speed, used only by OldUpdateAlgoBefore1_0015;
    /// SetNextDestination replaces values below 0.1 with 1.
    /// </summary>
    float moveXSpeedDestination = 1f;
    float moveYSpeedDestination = 1f;
    /// <summary>
    /// Duration of the snapshot being replayed, in ms; NewUpdateAlgoStart1_0015 divides the
    /// snapshot's travel distance by it to get a speed.
    /// </summary>
    int msDurationSequence = 100;
    SequencePosition[] sequencesToPlay;
    int currentSequencePlayedIndex = 0;
    /// <summary>
    /// Where the character stood when the current snapshot started, the origin of the distance that
    /// the new interpolation spreads over msDurationSequence.
    /// </summary>
    Vector3 currentStartPositionSequence;
    /// <summary>
    /// Position at the end of the previous LateUpdate, used to snap away sub-0.01 drift while
    /// grounded.
    /// </summary>
    Vector3 previousPositionLateUpdate = Vector3.zero;
    /// <summary>
    /// Server time of the last recorded snapshot; it starts at DateTime's default, so the first gap
    /// is huge and gets clamped to 100 ms.
    /// </summary>
    DateTime datetimeLastSequenceAdded;
    /// <summary>
    /// Handle of the running replay, kept so a new sequence can stop the old one.
    /// </summary>
    Coroutine COPlaySequence = null;
    /// <summary>
    /// Last grounded position inside the map limits; RescueMineFromVoid teleports back near it.
    /// </summary>
    private Vector3 _lastSafeGroundPosition = Vector3.zero;
    private bool _hasLastSafeGround = false;
    /// <summary>
    /// Target of the current interpolation step for non-local characters, set by
    /// SetNextDestination.
    /// </summary>
    Vector2 nextDestination;


    /// <summary>
    /// Snapshots recorded since the last send; SendSequencePositionsQueue swaps in a fresh list
    /// after each send.
    /// </summary>
    List<SequencePosition> sequencePositionsQueue = new List<SequencePosition>();

    /// <summary>
    /// Set from SetNextDestination's last argument; when true, Update uses the old interpolation
    /// even on newer versions.
    /// </summary>
    bool isOldSTCUpdatePosition = false;

    /// <summary>
    /// The floating name label, created lazily by GetPlayernameContainer.
    /// </summary>
    UICharacterPlayernamePrefab characterPlayernamePrefab = null;

    /// <summary>
    /// Rich-text colour values inserted into the name label markup.
    /// </summary>
    public const string NPC_NAME_COLOR = "#65FE98";
    public const string VIP_COLOR = "orange";
    public const string SPOKEN_LANG_COLOR = "#A8B4C0";

    /// <summary>
    /// Compares 2D distance, so z is ignored, and the test is strict: a distance exactly equal to
    /// maxDistance is not near.
    /// </summary>
    public bool IsNear(Vector3 position, float maxDistance)
    {
        if (Vector2.Distance(position, transform.position) < maxDistance)
        {
            return true;
        }
        return false;
    }
    public bool IsWriting = false;
    /// <summary>
    /// Handle of the bubble coroutine, so Say can stop an earlier message before starting a new
    /// one.
    /// </summary>
    Coroutine COShowMessageSaid = null;
    /// <summary>
    /// Timer that asks the server for the sleep posture after TIME_SECONDS_BEFORE_SLEEP; FallAsleep
    /// restarts it.
    /// </summary>
    Coroutine COTriggerFallAsleepAfter = null;
    /// <summary>
    /// Per-frame input watcher for the local player, started in SetIsMine(true) and stopped when
    /// ownership is lost.
    /// </summary>
    Coroutine COTriggerInactiveAfter = null;
    /// <summary>
    /// Mouse position seen in the previous frame, used to detect movement for inactivity.
    /// </summary>
    Vector2 lastMousePosition;
    /// <summary>
    /// Seconds without keyboard or mouse input; it only grows while the Zzz icon is hidden.
    /// </summary>
    float inactiveTimeAccumulated;
    /// <summary>
    /// True when the sleep posture was requested by the inactivity watcher, so the next input sends
    /// a wake request.
    /// </summary>
    bool isSleepingDueToInactivity;

    /// <summary>
    /// A slot above 0 selects the second pet point; 0 or a negative slot selects the first.
    /// </summary>
    public Transform GetPetPoint(int teamSlot)
    {
        EnsurePetPointsCached();
        if (teamSlot > 0) return petPoint2;
        return petPoint1;
    }

    /// <summary>
    /// Fills unassigned pet points by looking up children named PetPoint1 and PetPoint2; a point
    /// stays null if the child is absent.
    /// </summary>
    private void EnsurePetPointsCached()
    {
        if (petPoint1 == null)
        {
            petPoint1 = transform.Find("PetPoint1");
        }

        if (petPoint2 == null)
        {
            petPoint2 = transform.Find("PetPoint2");
        }
    }

    SkinManager skinManager;
    SkSkinConfig skinConfig = null;
    Vector3 originalScale;
    bool isSideFollowCursor = false;

    /// <summary>
    /// Heal-flash state: the running coroutine and the renderers with their colours from before the
    /// tint, so the flash can be undone even if it is interrupted.
    /// </summary>
    Coroutine coroutineHealFlash = null;
    SpriteRenderer[] healFlashRenderers = null;
    Color[] healFlashOriginalColors = null;

    /// <summary>
    /// Hit-feedback state: the coroutine, the tinted renderers with their original colours, and the
    /// skin transform with its resting local position.
    /// </summary>
    Coroutine coroutineIncomingHitFeedback = null;
    SpriteRenderer[] incomingHitRenderers = null;
    Color[] incomingHitOriginalColors = null;
    Transform incomingHitSkin = null;
    Vector3 incomingHitSkinOrigin = Vector3.zero;

    /// <summary>
    /// Shows the hover highlight for players only, never for NPCs, and not when the pointer sits
    /// over blocking UI.
    /// </summary>
    private void OnMouseEnter()
    {
        if (CanvasInterface.IsPointerOverBlockingUI())
        {
            return;
        }
        if (!IsNPC) goBackgroundHoverCharacter.SetActive(true);
    }

    /// <summary>
    /// Runs every frame while hovered: UI that slides over the character hides the highlight, and
    /// it comes back once the UI leaves.
    /// </summary>
    private void OnMouseOver()
    {
        if (CanvasInterface.IsPointerOverBlockingUI())
        {
            goBackgroundHoverCharacter.SetActive(false);
            return;
        }
        if (!IsNPC && !goBackgroundHoverCharacter.activeSelf)
        {
            goBackgroundHoverCharacter.SetActive(true);
        }
    }

    private void OnMouseExit()
    {
        // Hides the highlight on exit for NPCs too, which is harmless since they never show it.
        goBackgroundHoverCharacter.SetActive(false);
    }

    /// <summary>
    /// Unity raises this only when the mouse is released over the same collider it was pressed on;
    /// clicks landing on blocking UI are ignored.
    /// </summary>
    private void OnMouseUpAsButton()
    {
        if (!CanvasInterface.IsPointerOverBlockingUI())
        {
            Debug.Log("Click on Character :" + ownerUsername);
            OnClickOpenCharacterMenu();
        }
    }

    /// <summary>
    /// Opens the profile panel for players only, and only if the panel exists.
    /// </summary>
    public void OnClickOpenCharacterMenu()
    {
        if (!IsNPC && CanvasInterface.Instance.panelCharacterProfil)
        {
            CanvasInterface.Instance.panelCharacterProfil.ShowProfile(ownerUsername);
        }
    }

    /// <summary>
    /// Linear scan over every active container on each call; it returns the first name match, or
    /// null for a null or unknown username.
    /// </summary>
    public static CharacterContainer Find(string username)
    {
        if (username == null) return null;
        var characterContainers = FindAllCharacterContainers();
        foreach (var character in characterContainers)
        {
            if (character.GetUsername() == username) return character;
        }
        return null;
    }

    /// <summary>Remove instâncias locais para o username (ex.: unregisteragent) para não sobrar clone sem vida.</summary>
    public static void DestroyAllForUsername(string username)
    {
        if (string.IsNullOrEmpty(username)) return;
        var characterContainers = FindAllCharacterContainers();
        foreach (var character in characterContainers)
        {
            if (character == null || character.IsMine()) continue;
            if (character.GetUsername() != username) continue;
            character.gameObject.SetActive(false);
            Destroy(character.gameObject);
        }
    }

    /// <summary>
    /// Unsorted results, so callers must not rely on any order.
    /// </summary>
    private static CharacterContainer[] FindAllCharacterContainers()
    {
        return FindObjectsByType<CharacterContainer>(FindObjectsSortMode.None);
    }
    /// <summary>
    /// Returns the closest character within maxDistance other than the account's own name, NPCs
    /// included. For example, with maxDistance 3 and characters at 1 and 2.5 it returns the one at
    /// 1. If none is closer than 3 it returns null.
    /// </summary>
    public CharacterContainer FindNearestCharacter(float maxDistance)
    {
        CharacterContainer nearestCharacter = null;
        float nearestDistance = Mathf.Infinity;

        var characterContainers = FindAllCharacterContainers();
        foreach (var character in characterContainers)
        {
            // Skips by the account's player name rather than by IsMine, so a copy carrying that
            // name is skipped too.
            if (character.GetUsername() == Engine.GetAccount().playername) continue;

            float distanceToPlayer = Vector2.Distance(character.transform.position, transform.position);
            if (nearestCharacter == null || distanceToPlayer < nearestDistance)
            {
                if (distanceToPlayer < maxDistance)
                {
                    nearestDistance = distanceToPlayer;
                    nearestCharacter = character;
                }
            }
        }
        return nearestCharacter;
    }



    /// <summary>
    /// The literal "none" hides the flag; any other string is parsed as an HTML colour and the flag
    /// is shown with it.
    /// </summary>
    public void SetTeamColor(string stringColor)
    {
        if (stringColor == "none")
        {
            goFlag.SetActive(false);
            return;
        }
        Color newColor;
        ColorUtility.TryParseHtmlString(stringColor, out newColor);
        SetTeamColor(newColor);
    }
    public void SetTeamColor(Color newColor)
    {
        goFlag.SetActive(true);
        goFlagColor.GetComponent<SpriteRenderer>().color = newColor;
    }

    /// <summary>
    /// Every instance starts as not-mine, with a kinematic body, local input off and remote driving
    /// on; Setup may switch it to local.
    /// </summary>
    private void Awake()
    {
        SetIsMine(false);
    }


    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// The throw animation is skipped at low frame rates, but the ball itself is still spawned.
    /// Throwing also wakes the character, which sends the wake posture if the local player was
    /// sleeping.
    /// </summary>
    public void ThrowBallAnim(float posX, float posY, bool isFacingRight, float dirX, float dirY, float delay = .2f)
    {
        if (Engine.HasGameGoodFPS())
            GetComponent<PlatformerCharacter2DCustom>().PlayThrowBall();

        FallAsleep(false);
        StartCoroutine(IEThrowBall(posX, posY, delay, isFacingRight, dirX, dirY));
    }

    /// <summary>
    /// After the delay, spawns the ball at the given point and direction, tags it with the
    /// thrower's name, and turns a remote thrower to face the throw direction.
    /// </summary>
    IEnumerator IEThrowBall(float posX, float posY, float delay, bool isFacingRight, float dirX, float dirY)
    {
        yield return new WaitForSeconds(delay);
        GameObject goBall = Instantiate(RessourcesManager.Main.MagicBallPrefab);
        goBall.GetComponent<MagicBall>().ThrowRightSide(isFacingRight, new Vector2(posX, posY), new Vector2(dirX, dirY));
        goBall.GetComponent<MagicBall>().SetOwner(ownerUsername);
        if (Engine.HasGameGoodFPS())
            AudioManager.Instance.PlaySfx(EnumSfx.THROW_MAGIC_ORB);

        var accountOwner = Engine.GetAccount();
        if (ownerUsername != accountOwner.playername)
        {
            var playerOwner = Find(ownerUsername);
            playerOwner.UpdateSide(isFacingRight);
        }
    }

    /// <summary>
    /// Replaces any replay in progress and restarts from the first snapshot of the new array.
    /// </summary>
    public void SetSequencePositionsToPlay(SequencePosition[] sequence)
    {
        sequencesToPlay = sequence;
        currentSequencePlayedIndex = 0;
        if (COPlaySequence != null)
            StopCoroutine(COPlaySequence);
        COPlaySequence = StartCoroutine(IEPlaySequence());
    }

    /// <summary>
    /// For each snapshot, records the start position, sets the destination, animator state and
    /// facing, then waits the snapshot's duration before moving on. Update does the actual motion
    /// between these steps.
    /// </summary>
    IEnumerator IEPlaySequence()
    {
        while (currentSequencePlayedIndex < sequencesToPlay.Length)
        {
            currentStartPositionSequence = transform.position;
            SequencePosition nextSequence = sequencesToPlay[currentSequencePlayedIndex];
            SetNextDestination(nextSequence.X, nextSequence.Y, nextSequence.Speed, nextSequence.vSpeed);
            SetAnimatorParams(nextSequence.Ground, nextSequence.Speed, nextSequence.vSpeed, nextSequence.isSwimming, nextSequence.isSitting, nextSequence.isSleeping);
            UpdateSide(nextSequence.isRight);

            // A gap above 110 ms means a pause before this snapshot and is replayed as 100 ms. For
            // example, 250 ms becomes 100 while 60 or 105 ms stay as sent.
            if (nextSequence.millisecondsPassedSincePreviousSequence > ((int)(SECONDS_BETWEEN_EACH_SEQUENCE * 1000)) + 10)
            {
                msDurationSequence = (int)(SECONDS_BETWEEN_EACH_SEQUENCE * 1000);
            }
            else
            {
                msDurationSequence = nextSequence.millisecondsPassedSincePreviousSequence;
            }

            yield return new WaitForSeconds((float)msDurationSequence / 1000f);
            currentSequencePlayedIndex++;
        }
        yield return null;
    }


    /// <summary>
    /// Moves at a speed of xSpeed × platformer speed × 0.99 per second until within 0.1 of the
    /// target. After that it eases in at 0.9 × remaining distance per second; for example, at 0.08
    /// away the step is 0.072 × deltaTime.
    /// </summary>
    void OldUpdateAlgoBefore1_0015()
    {
        float minDistance = .1f;
        float moveToSpeed = moveXSpeedDestination * GetPlatformerCharacter().GetSpeed() * .99f;
        float currentDistance = Vector2.Distance(nextDestination, transform.position);
        if (currentDistance > minDistance)
        {
            float moveToModifiedSpeedToAvoidBugPositionAhead = moveToSpeed * Time.deltaTime;
            Vector3 moveToModifiedDestinationModifiedToAvoidBugPositionAhead = nextDestination;
            transform.position = Vector3.MoveTowards(transform.position, moveToModifiedDestinationModifiedToAvoidBugPositionAhead, moveToModifiedSpeedToAvoidBugPositionAhead);

        }
        else
        {
            float moveToModifiedSpeedToAvoidBugPositionBehind = (.9f * currentDistance) * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, nextDestination, moveToModifiedSpeedToAvoidBugPositionBehind);
        }
    }

    /// <summary>
    /// Picks a constant speed that covers the snapshot's start-to-target distance within
    /// msDurationSequence. For example, 0.5 units over 100 ms gives 5 units/s, about 0.083 per
    /// frame at 60 fps. Within 0.05 of the target it eases in like the old algorithm.
    /// </summary>
    void NewUpdateAlgoStart1_0015()
    {
        float minDistance = .05f;
        float currentDistance = Vector2.Distance(nextDestination, transform.position);
        if (currentDistance > minDistance)
        {
            // on evite de devoir update 1m/2sec tant que ca bouge, pareil quand on est en decel
            var moveDurationTarget = (((float)msDurationSequence / 1000f));
            float moveToModifiedSpeedToAvoidBugPositionAhead = (Vector3.Distance(nextDestination, currentStartPositionSequence) / moveDurationTarget) * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, nextDestination, moveToModifiedSpeedToAvoidBugPositionAhead);

        }
        else
        {
            float moveToModifiedSpeedToAvoidBugPositionBehind = (.9f * currentDistance) * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, nextDestination, moveToModifiedSpeedToAvoidBugPositionBehind);
        }
    }

    /// <summary>
    /// Used as the NPC's main action callback: returns false when guest restrictions block the
    /// action, otherwise opens the NPC's quest list and returns true.
    /// </summary>
    bool TryTalkWithNPC()
    {
        if (Engine.Main.IsMyPlayerGuestAndTriggerRestrictedFlowIfTrue())
        {
            return false;
        }
        PanelRPCMessage.Instance.ShowCurrentQuestsListNPC(GetUsername(), this);
        return true;
    }

    /// <summary>
    /// Opens the merchant panel for this NPC with an empty list; returns false for restricted
    /// guests.
    /// </summary>
    bool TryBuyOrSellNPC()
    {
        if (Engine.Main.IsMyPlayerGuestAndTriggerRestrictedFlowIfTrue())
        {
            return false;
        }
        PanelMerchant.Main.OpenShowAndSetup(gameObject, new List<GdbCharacterInventoryItem>());
        return true;
    }

    /// <summary>
    /// Called every frame for NPCs. It offers a talk button within 1 unit, and a second shop button
    /// only when the merchant settings list items for this NPC's name.
    /// </summary>
    private void RefreshNpcProximityActionChrome()
    {
        var itemsForSale = CommonSettings.GetNPCMerchantItemsForSale(GetUsername());
        bool hasShop = itemsForSale != null && itemsForSale.Count > 0;
        Sprite talkSprite = GetNpcTalkActionSprite();
        Sprite shopSprite = GetNpcShopActionSprite();

        if (hasShop)
        {
            Engine.DisplayActionButtonIfNearby(
                gameObject, transform, distanceMax: 1.0f, condition: true,
                funcAction: TryTalkWithNPC, RessourcesManager_SPRITE_: talkSprite, fullColorInventoryIcon: false,
                funcActionSecondary: TryBuyOrSellNPC, secondarySprite: shopSprite, secondaryFullColor: false);
        }
        else
        {
            Engine.DisplayActionButtonIfNearby(
                gameObject, transform, distanceMax: 1.0f, condition: true,
                funcAction: TryTalkWithNPC, RessourcesManager_SPRITE_: talkSprite, fullColorInventoryIcon: false,
                funcActionSecondary: null, secondarySprite: null, secondaryFullColor: false);
        }
    }

    /// <summary>
    /// Returns null if the resources manager or its chat sprite is not ready.
    /// </summary>
    private static Sprite GetNpcTalkActionSprite()
    {
        if (RessourcesManager.Main != null && RessourcesManager.Main.SPRITE_CHAT_BUBBLE != null)
        {
            return RessourcesManager.Main.SPRITE_CHAT_BUBBLE;
        }
        return null;
    }

    /// <summary>
    /// Tries the buy sprite, then the buy-card sprite, then loads UIIcons/buy-card from Resources,
    /// which yields null if that asset is absent.
    /// </summary>
    private static Sprite GetNpcShopActionSprite()
    {
        var r = RessourcesManager.Main;
        if (r != null)
        {
            if (r.SPRITE_BUY != null)
            {
                return r.SPRITE_BUY;
            }
            if (r.SPRITE_BUY_CARD != null)
            {
                return r.SPRITE_BUY_CARD;
            }
        }
        return Resources.Load<Sprite>("UIIcons/buy-card");
    }

    /// <summary>
    /// Records a rescue point only while grounded and inside the map. The floor must be at least
    /// 2.5 above the minimum Y, so ledges near the bottom edge are not kept.
    /// </summary>
    private void RememberSafeGroundIfStanding()
    {
        PlatformerCharacter2DCustom platformer = GetPlatformerCharacter();
        if (platformer == null || !platformer.IsGrounded)
        {
            return;
        }

        float currentX = transform.position.x;
        float currentY = transform.position.y;
        if (currentX < Engine.Main.GetMinMapLimitX() || currentX > Engine.Main.GetMaxMapLimitX() ||
            currentY < Engine.Main.GetMinMapLimitY() + 2.5f ||
            currentY > Engine.Main.GetMaxMapLimitY())
        {
            return;
        }

        _lastSafeGroundPosition = transform.position;
        _hasLastSafeGround = true;
    }

    /// <summary>
    /// Only consulted once the character is already below the minimum Y. It counts as a void fall
    /// when more than 1.25 below that limit, or when falling faster than 3 units/s.
    /// </summary>
    private bool IsMineVoidFall()
    {
        if (transform.position.y < Engine.Main.GetMinMapLimitY() - 1.25f)
        {
            return true;
        }

        var body = GetComponent<Rigidbody2D>();
        return body != null && body.linearVelocity.y < -3f;
    }

    /// <summary>
    /// Teleports to the last safe ground raised by 2.5. X is clamped to the limits minus the
    /// margin, and Y lies between minY + 3.5 and maxY − margin. For example, with a safe point at
    /// (4, −1) and minY −5, floorY is −1.5 and the new Y is 1.5. Without a safe point X is clamped
    /// and Y becomes max(0, floorY).
    /// </summary>
    private void RescueMineFromVoid()
    {
        float margin = CommonSettings.MARGIN_WHEN_CHARACTER_APPEARS_ON_MAP;
        float minX = Engine.Main.GetMinMapLimitX() + margin;
        float maxX = Engine.Main.GetMaxMapLimitX() - margin;
        float floorY = Engine.Main.GetMinMapLimitY() + 3.5f;
        float maxY = Engine.Main.GetMaxMapLimitY() - margin;
        Vector3 rescuePosition;

        if (_hasLastSafeGround)
        {
            rescuePosition = _lastSafeGroundPosition;
            rescuePosition.x = Mathf.Clamp(rescuePosition.x, minX, maxX);
            rescuePosition.y = Mathf.Clamp(rescuePosition.y + 2.5f, floorY, maxY);
        }
        else
        {
            rescuePosition = new Vector3(Mathf.Clamp(transform.position.x, minX, maxX), Mathf.Max(0f, floorY), transform.position.z);
        }

        transform.position = rescuePosition;
        var body = GetComponent<Rigidbody2D>();
        if (body != null)
        {
            // Clears the fall velocity so the body does not keep plunging from the new position.
            body.linearVelocity = Vector2.zero;
        }
        GetPlatformerCharacter()?.ForceReEnablePhysics();
        // Sends the teleport right away rather than waiting for the half-second position worker.
        SendPosition();
    }

    /// <summary>
    /// Non-local characters interpolate toward their replayed destination; the local character is
    /// kept within map bounds and turned toward the cursor.
    /// </summary>
    private void Update()
    {
        if (!IsMine())
        {
            // Versions below 1.0015 and characters flagged by SetNextDestination use the old
            // speed-based movement; others use the duration-based one.
            if (CommonSettings.VERSION < 1.0015f || isOldSTCUpdatePosition)
            {
                OldUpdateAlgoBefore1_0015();
            }
            else
            {
                NewUpdateAlgoStart1_0015();
            }

            if (IsNPC)
            {
                RefreshNpcProximityActionChrome();
            }
        }
        else
        {
            // Local branch: the safe point is refreshed before the edge checks, so a rescue uses
            // the most recent grounded position.
            RememberSafeGroundIfStanding();
            // Map transitions are disabled inside named interiors, where every edge just clamps.
            bool multiMapEnabled = FeaturesManager.Instance.MultipleMapEnabled
                                   && !IsCurrentMapNamedInterior();
            // An else-if chain, so only one edge is handled per frame, checked in the order right,
            // left, up, down.
            if (transform.position.x > Engine.Main.GetMaxMapLimitX())
            {
                if (multiMapEnabled)
                {
                    MapManager mapManager = FindAnyObjectByType<MapManager>();
                    // Neighbour scene name from the tile grid; for example, tile (2, 3) gives
                    // "Map_3_3" to the right.
                    string nextMapSceneName = mapManager != null
                        ? "Map_" + (mapManager.TileX + 1) + "_" + mapManager.TileY
                        : null;
                    if (MapSceneLoader.CanLoad(nextMapSceneName))
                    {
                        Engine.Main.GoToRightMap();
                    }
                    else
                    {
                        // No loadable neighbour: pin to the right edge and drop horizontal
                        // velocity.
                        ClampMineInsideMapX(Engine.Main.GetMaxMapLimitX());
                    }
                }
                else
                {
                    ClampMineInsideMapX(Engine.Main.GetMaxMapLimitX());
                }
            }
            else if (transform.position.x < Engine.Main.GetMinMapLimitX())
            {
                if (multiMapEnabled)
                {
                    MapManager mapManager = FindAnyObjectByType<MapManager>();
                    string nextMapSceneName = mapManager != null
                        ? "Map_" + (mapManager.TileX - 1) + "_" + mapManager.TileY
                        : null;
                    if (MapSceneLoader.CanLoad(nextMapSceneName))
                    {
                        Engine.Main.GoToLeftMap();
                    }
                    else
                    {
                        ClampMineInsideMapX(Engine.Main.GetMinMapLimitX());
                    }
                }
                else
                {
                    ClampMineInsideMapX(Engine.Main.GetMinMapLimitX());
                }
            }
            else if (transform.position.y > Engine.Main.GetMaxMapLimitY())
            {
                if (multiMapEnabled)
                {
                    MapManager mapManager = FindAnyObjectByType<MapManager>();
                    string nextMapSceneName = mapManager != null
                        ? "Map_" + mapManager.TileX + "_" + (mapManager.TileY + 1)
                        : null;
                    if (MapSceneLoader.CanLoad(nextMapSceneName))
                    {
                        Engine.Main.GoToUpMap();
                    }
                    else
                    {
                        ClampMineInsideMapY(Engine.Main.GetMaxMapLimitY());
                    }
                }
                else
                {
                    ClampMineInsideMapY(Engine.Main.GetMaxMapLimitY());
                }
            }
            else if (transform.position.y < Engine.Main.GetMinMapLimitY())
            {
                // Below the map is the only edge with a third outcome: with no map below, a void
                // fall is rescued instead of clamped.
                MapManager mapManager = FindAnyObjectByType<MapManager>();
                string nextMapSceneName = mapManager != null
                    ? "Map_" + mapManager.TileX + "_" + (mapManager.TileY - 1)
                    : null;
                if (multiMapEnabled && MapSceneLoader.CanLoad(nextMapSceneName))
                {
                    Engine.Main.GoToDownMap();
                }
                else if (IsMineVoidFall())
                {
                    RescueMineFromVoid();
                }
                else
                {
                    ClampMineInsideMapY(Engine.Main.GetMinMapLimitY());
                }
            }
            // While standing or walking (not running) with cursor hit enabled, the character faces
            // the mouse by comparing its screen X with the pointer's.
            if (Engine.Main.isCursorHitEnabled)
            {
                if (!GetComponent<PlatformerCharacter2DCustom>().IsRunning)
                {
                    Vector3 playerScreenPosition = Camera.main.WorldToScreenPoint(transform.position);
                    if (playerScreenPosition.x < Input.mousePosition.x)
                    {
                        UpdateSide(true);
                    }
                    else
                    {
                        UpdateSide(false);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Opens the profile and returns true after the request.
    /// </summary>
    private bool OpenProfileFromMobile()
    {
        OnClickOpenCharacterMenu();

        return true;
    }
    /// <summary>
    /// Sets the name and refreshes both the label and the NPC quest markers, which look up this
    /// name.
    /// </summary>
    private void SetProfile(string username)
    {
        this.ownerUsername = username;
        RefreshPlayernameText();
        RefreshQuestInfoIfNPC();
    }
    /// <summary>
    /// The level icon is hidden because the level appears inside the name text instead.
    /// </summary>
    private void SetLevel(int level)
    {
        this.level = level;
        goLevelIcon.SetActive(false);
        RefreshPlayernameText();
    }

    public void SetLevelUp(int currentNewLevel)
    {
        SetLevel(currentNewLevel);
    }

    /// <summary>
    /// Creates the label once and ties it to this character. It returns null with a warning if the
    /// resources manager or the label prefab is not loaded yet; callers then skip their label work.
    /// </summary>
    internal UICharacterPlayernamePrefab GetPlayernameContainer()
    {
        if (characterPlayernamePrefab == null)
        {
            if (!RessourcesManager.Main || !RessourcesManager.Main.UICharacterPlayername)
            {
                Debug.LogWarning("RessourcesManager.Main.UICharacterPlayername is not available yet!");
                return null;
            }
            GameObject goCharacterPlayername = Instantiate(RessourcesManager.Main.UICharacterPlayername);
            characterPlayernamePrefab = goCharacterPlayername.GetComponent<UICharacterPlayernamePrefab>();
            characterPlayernamePrefab.Setup(this);
        }
        return characterPlayernamePrefab;
    }

    /// <summary>Appelé quand le toggle « afficher noms joueurs » change (Gameplay), sans recrée le container.</summary>
    public void RefreshPlayernameVisibilityFromSettings()
    {
        RefreshPlayernameText();
    }

    private void RefreshPlayernameText()
    {
        // Names the object after username and sorting order, for example character__player1__250.
        gameObject.name = string.Format("character__{0}__{1}", ownerUsername, orderLayerTarget);
        if (!GetPlayernameContainer())
        {
            return;
        }
        // Hides only other real players' names when the setting is off. NPCs and the account's own
        // character stay visible, as does everyone when no account is loaded.
        bool hideOtherPlayerPlayername = !GameSettings.ShowOtherPlayerNames && !IsNPC
            && Engine.GetAccount() != null && ownerUsername != Engine.GetAccount().playername;
        characterPlayernamePrefab.gameObject.SetActive(!hideOtherPlayerPlayername);
        if (hideOtherPlayerPlayername)
        {
            return;
        }

        if (IsNPC)
        {
            GetPlayernameContainer().SetText("<color=" + GetColorUsername() + "><b>" + ownerUsername + "</b></color>");
        }
        else
        {
            bool isVIP = premiumType != EnumPremiumType.NONE;
            string vip = "";
            if (isVIP)
            {
                vip = "[<color=" + VIP_COLOR + ">VIP</color>] ";
            }
            string spokenTag = FormatSpokenLanguageTag(spokenLanguage);
            // Builds, for example, "[VIP] <b>player1</b> (12) - EN" inside colour tags; the level
            // part is dropped at level 0.
            if (level > 0)
            {
                GetPlayernameContainer().SetText($"{vip}<color={GetColorUsername()}><b>{ownerUsername}</b></color> ({level}){spokenTag}", isVIP);
            }
            else
            {
                GetPlayernameContainer().SetText($"{vip}<color={GetColorUsername()}><b>{ownerUsername}</b></color>{spokenTag}", isVIP);
            }
        }

        if (characterPlayernamePrefab != null)
        {
            characterPlayernamePrefab.UpdateFlagDisplay();
        }
    }

    /// <summary>
    /// Only two-letter codes produce a tag; for example, "pt" gives " - PT" in the grey colour,
    /// while "por" or null give an empty string.
    /// </summary>
    private static string FormatSpokenLanguageTag(string code)
    {
        if (string.IsNullOrEmpty(code) || code.Length != 2) return "";
        return " <color=" + SPOKEN_LANG_COLOR + ">- " + code.ToUpperInvariant() + "</color>";
    }

    /// <summary>
    /// Stores trimmed lowercase; whitespace-only input becomes an empty string, which
    /// FormatSpokenLanguageTag then ignores.
    /// </summary>
    public void SetSpokenLanguage(string code)
    {
        spokenLanguage = string.IsNullOrEmpty(code) ? null : code.Trim().ToLowerInvariant();
        RefreshPlayernameText();
    }

    /// <summary>
    /// Whitespace-only input clears the code; only the flag is refreshed, not the name text.
    /// </summary>
    public void SetCountryCode(string code)
    {
        countryCode = string.IsNullOrWhiteSpace(code) ? null : code.Trim().ToUpperInvariant();
        if (characterPlayernamePrefab != null)
        {
            characterPlayernamePrefab.UpdateFlagDisplay();
        }
    }

    /// <summary>
    /// NPCs get the fixed NPC colour; players are coloured by role, and plain users also by gender.
    /// In each case the hex value assigned last is the one returned, and unmatched genders keep
    /// #FFFFFF.
    /// </summary>
    public string GetColorUsername()
    {
        if (IsNPC)
        {
            return NPC_NAME_COLOR;
        }
        string sRet = "#FFFFFF";
        switch ((EnumUserRole)role)
        {
            case EnumUserRole.GUEST:
                sRet = "gray";
                sRet = "#DDD";
                break;
            case EnumUserRole.USER:
                if (gender == (int)EnumUserGender.BOY)
                {
                    sRet = "blue";
                    sRet = "#84A2FF";
                }
                else if (gender == (int)EnumUserGender.GIRL)
                {
                    sRet = "pink";
                    sRet = "#FF99CC";
                }
                else if (gender == (int)EnumUserGender.UNKNOW)
                {
                    sRet = "white";
                    sRet = "#FFFFFF";
                }
                break;
            case EnumUserRole.ANIMATOR:
                sRet = "green";
                sRet = "#B2E221";
                break;
            case EnumUserRole.MODO:
                sRet = VIP_COLOR;
                sRet = "#FF6600";
                break;
            case EnumUserRole.SUPERMODO:
                sRet = "yellow";
                sRet = "#FFFF00";
                break;
            case EnumUserRole.ADMIN:
                sRet = "red";
                sRet = "#FF4542";
                break;
            default:
                sRet = "white";
                sRet = "#FFFFFF";
                break;
        }
        return sRet;
    }
    /// <summary>
    /// Maps sorting order to depth: z = −order / 10000, so order 500 gives z = −0.05. Higher orders
    /// sit nearer the camera, and the name canvas gets the same order.
    /// </summary>
    private void SetCharacterZPosition(int sortingOrderLayer)
    {
        orderLayerTarget = sortingOrderLayer;
        Vector3 position = transform.position;
        position.z = (-sortingOrderLayer) / 10000f;
        transform.position = position;
        if (goCanvasUsername)
        {
            goCanvasUsername.GetComponent<Canvas>().sortingOrder = sortingOrderLayer;
        }
    }

    /// <summary>
    /// Only the local character owns this camera; it is switched on for a single frame.
    /// </summary>
    internal void RefreshCameraCharacter()
    {
        if (IsMine() == false)
        {
            return;
        }

        StartCoroutine(IERefreshCameraCharacter());
    }

    /// <summary>
    /// Active until the end of the frame, long enough to render once, then switched off again.
    /// </summary>
    IEnumerator IERefreshCameraCharacter()
    {
        goCameraCharacter.SetActive(true);
        yield return new WaitForEndOfFrame();
        goCameraCharacter.SetActive(false);
    }

    /// <summary>
    /// Marking a character as NPC forces it to not-mine, then refreshes the label, quest markers
    /// and flag.
    /// </summary>
    private void SetIsNPC(bool isNPC)
    {
        IsNPC = isNPC;
        if (isNPC)
        {
            SetIsMine(false);
        }
        RefreshPlayernameText();
        RefreshQuestInfoIfNPC();
        if (characterPlayernamePrefab != null)
        {
            characterPlayernamePrefab.UpdateFlagDisplay();
        }
    }

    /// <summary>Met à jour les icônes de quête (NPC seulement).</summary>
    public void RefreshQuestInfoIfNPC()
    {
        if (goNewQuest != null)
        {
            goNewQuest.SetActive(false);
        }
        if (goPendingQuest != null)
        {
            goPendingQuest.SetActive(false);
        }
        if (!IsNPC)
        {
            return;
        }
        if (QuestsManager.NpcHasQuestMarker(GetUsername(), out var isNew))
        {
            if (isNew)
            {
                if (goNewQuest != null)
                {
                    goNewQuest.SetActive(true);
                }
            }
            else if (goPendingQuest != null)
            {
                goPendingQuest.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Order matters here. The profile comes first so the label exists when SetIsMine calls
    /// SetIsWriting. SetIsNPC follows SetIsMine so an NPC overrides isMine. Assigning the position
    /// resets z to 0, and SetSkinConfig later sets the sorting depth again.
    /// </summary>
    internal void Setup(bool isMine, bool isNPC, int money, int gender, int role, int level, string characterName, SkSkinConfig skinConfig, Vector2 initialPosition = default, Vector3 initialVelocity = default, bool isRightSide = true, EnumPremiumType premiumType = EnumPremiumType.NONE, string spokenLanguage = null, string countryCode = null)
    {
        SetProfile(characterName);
        SetIsMine(isMine);
        SetIsNPC(isNPC);
        this.gameObject.transform.position = initialPosition;
        this.GetComponent<Rigidbody2D>().linearVelocity = initialVelocity;
        if (isMine)
        {
            // Seeds the rescue point with the spawn position, so a fall before the first grounded
            // frame still has a target.
            _lastSafeGroundPosition = transform.position;
            _hasLastSafeGround = true;
        }
        this.money = money;
        this.gender = gender;
        this.role = role;
        this.premiumType = premiumType;
        this.spokenLanguage = spokenLanguage;
        this.countryCode = string.IsNullOrWhiteSpace(countryCode) ? null : countryCode.Trim().ToUpperInvariant();
        goParticlePremiumEffects.SetActive(premiumType != EnumPremiumType.NONE);
        SetLevel(level);
        SetSkinConfig(skinConfig);
        SetSide(isRightSide);
        // A negative custom speed means no override; zero or more replaces the platformer speed
        // for the local player.
        if (isMine && Engine.GetAccount() != null && Engine.GetAccount().customSpeed >= 0f)
        {
            GetComponentInChildren<PlatformerCharacter2DCustom>()?.SetSpeed(Engine.GetAccount().customSpeed);
        }
        // Starts in a grounded idle pose with zero speeds, which also shows the shadow.
        SetAnimatorParams(true, 0f, 0f);
    }
    /// <summary>
    /// Local: becomes Mine, gets a dynamic body, starts the three network coroutines, is followed
    /// by the camera, takes the top sorting order, shows the arrow for 5 s and starts the
    /// inactivity watcher. Otherwise: kinematic body and no inactivity watcher.
    /// </summary>
    private void SetIsMine(bool isMine)
    {
        SetIsWriting(false);
        if (isMine)
        {
            Mine = this;
            RefreshCameraCharacter();
            GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;

            // Each call with true starts these loops, which run until the object is destroyed: one
            // for periodic full positions, one that records snapshots, and one that sends them.
            StartCoroutine(IEAutoSendUpdatePositionIntervalWorker());
            StartCoroutine(IEAutoPopulateSequencePositionsQueueForLaterSend());
            StartCoroutine(IEAutoSendSequencePositionsQueueWorker());
            Camera.main.GetComponent<Camera2DFollowCustom>().target = transform;
            skinManager = GetComponentInChildren<SkinManager>();
            if (IsMine())
            {
                int orderLayer = CommonSettings.MAX_ORDER_IN_LAYER;
                skinManager.SetGlobalLayer(orderLayer);
                SetCharacterZPosition(orderLayer);
            }
            goArrowMe.SetActive(true);
            StartCoroutine(IEAutoHideArrowMe());
            if (COTriggerInactiveAfter != null)
            {
                StopCoroutine(COTriggerInactiveAfter);
            }
            // Stopping any earlier watcher first keeps at most one per character.
            COTriggerInactiveAfter = StartCoroutine(IETriggerInactiveAfter());
        }
        else
        {
            goArrowMe.SetActive(false);
            GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            if (COTriggerInactiveAfter != null)
            {
                StopCoroutine(COTriggerInactiveAfter);
                COTriggerInactiveAfter = null;
            }
        }

        GetComponent<Rigidbody2D>().simulated = true;
        // Only the local character gets the circle collider, input, platformer and physics-driven
        // movement. CharacterRemote takes over the others.
        GetComponent<CircleCollider2D>().enabled = isMine;
        GetComponent<Platformer2DUserControlCustom>().enabled = isMine;
        GetPlatformerCharacter().enabled = isMine;
        GetComponent<CharacterRemote>().enabled = !isMine;
    }

    /// <summary>
    /// The "this is you" arrow disappears 5 seconds after becoming local.
    /// </summary>
    IEnumerator IEAutoHideArrowMe()
    {
        yield return new WaitForSeconds(5f);
        goArrowMe.SetActive(false);
    }

    /// <summary>
    /// When the label cannot be created, IsWriting is left unchanged.
    /// </summary>
    public void SetIsWriting(bool isWriting = false)
    {
        if (!GetPlayernameContainer())
        {
            return;
        }
        GetPlayernameContainer()?.SetIsWriting(isWriting);
        IsWriting = isWriting;
    }

    /// <summary>
    /// When grounded and moved less than 0.01 since last frame, the character is put back exactly
    /// where it was, so tiny slides cannot accumulate while standing.
    /// </summary>
    void LateUpdate()
    {
        if (GetComponent<PlatformerCharacter2DCustom>().IsGrounded && Vector3.Distance(previousPositionLateUpdate, transform.position) < 0.01f)
        {
            transform.position = previousPositionLateUpdate;
        }
        previousPositionLateUpdate = transform.position;
    }

    /// <summary>
    /// Only contact with the capsule body counts; overlaps with other colliders on this object are
    /// ignored.
    /// </summary>
    bool IsCollider2DTouchingCharacterBody(Collider2D other)
    {
        return other.IsTouching(GetComponent<CapsuleCollider2D>());
    }

    /// <summary>
    /// Player-owned balls from someone else only trigger the hurt animation. Pet-owned balls, if
    /// the pet still exists, play the hurt animation and remove the ball. If this is the local
    /// player, damage is also rolled, shown and reported.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D externalColliderEntering)
    {
        if (IsCollider2DTouchingCharacterBody(externalColliderEntering))
        {
            //Magic Ball
            MagicBall magicBall = externalColliderEntering.GetComponent<MagicBall>();
            if (magicBall != null)
            {
                if (magicBall.IsPlayerOwner() && magicBall.OwnerPlayername != ownerUsername)
                {
                    GetComponentInChildren<Animator>().SetBool("isHurted", true);
                }
                if (magicBall.IsPetOwner())
                {
                    PetContainer petOwner = PetContainer.Find(magicBall.OwnerPetDBId);
                    if (petOwner)
                    {
                        if (Engine.GetMyPlayername() == ownerUsername) //when playername with ball hit his player => he deal damage
                        {
                            // The local roll uses both levels, the pet's id, combat seed and the
                            // current HP. If the pet's max HP is zero or below, its current HP
                            // stands in for it.
                            var combat = GameFormula.RollPetMagicBallHit(
                                petOwner.GetLevel(),
                                Engine.GetAccount().Level,
                                petOwner.DBId,
                                petOwner.GetCombatSeed(),
                                (int)Engine.Main.GetHP(),
                                ownerUsername,
                                CombatFavorClient.BuildIncoming(
                                    Engine.GetAccount().Level,
                                    petOwner.GetLevel(),
                                    petOwner.DBId,
                                    Engine.Main.GetHP(),
                                    GameFormula.GetPlayerMaxHP(0),
                                    petOwner.GetCurrentHP(),
                                    petOwner.GetMaxHP() > 0f ? petOwner.GetMaxHP() : petOwner.GetCurrentHP()));
                            // When the roll used the favour mechanic, that pet is marked so it is
                            // not reused.
                            if (combat.ConsumedDrama)
                            {
                                CombatFavorClient.NoteDramaConsumed(petOwner.DBId);
                            }
                            DisplayDamage(combat.Damage, true, combat.CritTier);
                            PlayIncomingHitFeedback(magicBall.transform.position);
                            Engine.Main.SendClass(new CTSSendPlayerGotHit()
                            {
                                FromPetDbId = petOwner.DBId,
                                Playername = Engine.GetMyPlayername()
                            }); //send message to every players that guy get hit (without damage, server does the calculation)
                        }
                        GetComponentInChildren<Animator>().SetBool("isHurted", true);
                        magicBall.Disappears();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Any trigger exit clears the hurt flag, whichever collider left.
    /// </summary>
    private void OnTriggerExit2D(Collider2D other)
    {
        GetComponentInChildren<Animator>().SetBool("isHurted", false);
    }

    /// <summary>
    /// Every half second of scaled time, sends a full position update if X or Y changed at all
    /// since the last check.
    /// </summary>
    IEnumerator IEAutoSendUpdatePositionIntervalWorker()
    {
        Vector2 previousPosition = transform.position;

        while (true)
        {
            if (previousPosition.x != transform.position.x || previousPosition.y != transform.position.y)
            {
                SendPosition();
            }
            previousPosition = transform.position;

            yield return new WaitForSeconds(.5f);
        }
    }

    /// <summary>
    /// Every 0.1 s of real time, records a snapshot if the character moved more than 0.008, so
    /// standing still fills no queue.
    /// </summary>
    IEnumerator IEAutoPopulateSequencePositionsQueueForLaterSend()
    {
        Vector2 previousPosition = transform.position;

        while (true)
        {
            if (Vector2.Distance(previousPosition, transform.position) > 0.008f)
            {
                AddSnapshotSequencePositionToQueue();
            }
            previousPosition = transform.position;

            yield return new WaitForSecondsRealtime(SECONDS_BETWEEN_EACH_SEQUENCE);
        }
    }
    /// <summary>
    /// Duration is the server-time gap since the previous snapshot, clamped to 0–100 ms. For
    /// example, moving after a 3 s pause records 100, and a clock step backwards records 0.
    /// </summary>
    public void AddSnapshotSequencePositionToQueue()
    {
        var lastSentDateTime = TimeServer.GetTimeServerNow();
        int ms = (int)(lastSentDateTime - datetimeLastSequenceAdded).TotalMilliseconds;
        datetimeLastSequenceAdded = lastSentDateTime;

        if (ms > (SECONDS_BETWEEN_EACH_SEQUENCE * 1000))
        {
            ms = (int)(SECONDS_BETWEEN_EACH_SEQUENCE * 1000);
        }
        if (ms < 0)
        {
            ms = 0;
        }
        sequencePositionsQueue.Add(GetCurrentSequencePositionForQueue(ms));
    }
    /// <summary>
    /// Sends, then waits frame by frame until a snapshot exists, then pauses 0.3 s of real time. So
    /// each batch holds at most about three snapshots' worth of a 0.3 s window plus waiting time.
    /// </summary>
    IEnumerator IEAutoSendSequencePositionsQueueWorker()
    {
        while (true)
        {
            SendSequencePositionsQueue();
            while (sequencePositionsQueue.Count <= 0)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSecondsRealtime(SECONDS_BETWEEN_EACH_SEQUENCE_SOCKET_QUEUE_SENT);
        }
    }

    /// <summary>
    /// Keeps three decimals, for example 1.23456 × 1000 = 1234.56 → 1235 → 1.235. Math.Round's
    /// default sends exact halves to the even neighbour.
    /// </summary>
    private float roundDecimalFloat(float f)
    {
        float valueToCutFloat = (float)Math.Round(f * 1000f);
        valueToCutFloat = valueToCutFloat / 1000;
        return valueToCutFloat;
    }

    /// <summary>
    /// Without an argument the duration is −1. The animator is fetched lazily because this can run
    /// before GetAnimator has cached it.
    /// </summary>
    public SequencePosition GetCurrentSequencePositionForQueue(int durationMs = -1)
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        SequencePosition sequence = new SequencePosition
        {
            millisecondsPassedSincePreviousSequence = durationMs,
            X = roundDecimalFloat(transform.position.x),
            Y = roundDecimalFloat(transform.position.y),
            AnimName = animator.GetCurrentAnimatorStateInfo(0).fullPathHash,
            Ground = animator.GetBool("Ground"),
            Speed = roundDecimalFloat(animator.GetFloat("Speed")),

            vSpeed = roundDecimalFloat(animator.GetFloat("vSpeed")),
            isSwimming = animator.GetBool("isSwimming"),
            isSleeping = animator.GetBool("isSleeping"),
            isSitting = animator.GetBool("isSitting"),
            isRight = GetPlatformerCharacter().IsFacingRight
        };

        return sequence;
    }
    /// <summary>
    /// Unlike snapshots, this single update carries no swimming, sitting or sleeping flags and is
    /// sent right away, not queued.
    /// </summary>
    public void SendPosition()
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        Engine.Main.SendClass(
            new CTSUpdatePosition()
            {
                Username = GetUsername(),
                X = roundDecimalFloat(transform.position.x),
                Y = roundDecimalFloat(transform.position.y),
                AnimName = animator.GetCurrentAnimatorStateInfo(0).fullPathHash,
                Ground = animator.GetBool("Ground"),
                Speed = roundDecimalFloat(animator.GetFloat("Speed")),

                vSpeed = roundDecimalFloat(animator.GetFloat("vSpeed")),
                isRight = GetPlatformerCharacter().IsFacingRight
            }
        );
    }
    public void SendSequencePositionsQueue()
    {
        // Copying to an array and then replacing the list means snapshots added later are not lost
        // or sent twice.
        SequencePosition[] queueToSend = sequencePositionsQueue.ToArray();
        if (queueToSend.Length == 0) //no need to send nothing
        {
            return;
        }
        Engine.Main.SendClass(
            new CTSSendSequencePositions()
            {
                Username = GetUsername(),
                Sequence = queueToSend
            }
        );
        sequencePositionsQueue = new List<SequencePosition>();
    }

    PlatformerCharacter2DCustom GetPlatformerCharacter()
    {
        return GetComponentInChildren<PlatformerCharacter2DCustom>();
    }

    /// <summary>
    /// Reference check against the static Mine, which is true for the local player only.
    /// </summary>
    public bool IsMine()
    {
        return Mine == this;
    }

    public string GetUsername()
    {
        return ownerUsername;
    }

    /// <summary>
    /// Stopping the old coroutine skips its final Destroy, which is why ShowMessageSaid destroys
    /// currentBubble before creating a new one.
    /// </summary>
    public void Say(string message)
    {
        if(COShowMessageSaid != null)
        {
            StopCoroutine(COShowMessageSaid);
        }
        COShowMessageSaid = StartCoroutine(ShowMessageSaid(message));
    }

    public void ShowSmiley(int indexSmiley)
    {
        GameObject emojiGo = Instantiate(RessourcesManager.Main.UICharacterEmoji);
        emojiGo.GetComponent<UICharacterSmileyPrefab>().Setup(this, indexSmiley);
    }

    /// <summary>
    /// Case-insensitive substring test, which works because the word lists are lowercase. Matching
    /// is not by whole word, so "this" contains "hi" and counts as a greeting.
    /// </summary>
    bool ifMessageContains(string message, string[] words)
    {
        message = message.ToLower();
        foreach (var word in words)
        {
            if (message.Contains(word))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Replaces any current bubble after a 0.1 s gap, then picks one sound and one face from
    /// keyword lists. It removes the bubble after a time that grows with the message length.
    /// </summary>
    IEnumerator ShowMessageSaid(string message)
    {
        if (currentBubble != null)
        {
            Destroy(currentBubble);
        }
        yield return new WaitForSeconds(.1f);
        currentBubble = Instantiate(RessourcesManager.Main.BubblePrefab);
        currentBubble.GetComponent<BubbleContainer>().SetMessage(message, gameObject.transform); 

        string lowerMessage = message.ToLower();

        //base emotion : bg red => neutral emotion for the sprite face
        SetEmotionSprite(ClothesManager.Main.baseEmotion, false);
        // Falls back to the resources manager's effect volume when no audio manager exists.
        audioSourceEmotion.volume = (AudioManager.Instance != null) ? AudioManager.Instance.GetSfxUserVolume() : RessourcesManager.Main.VolumeEffect;
        // Sound categories are tested in order and the first match wins, so a message with both
        // "lol" and "bye" plays the laugh.
        if (ifMessageContains(lowerMessage, new string[] { "haha", "aha", "ahah", "mdr", "lol", "ptdr", "lool", "loul", "kkk", "kkkk", "kkkkk", "kkkkkk", "kkkkkkk", "kkkkkkkk" }))
        {
            audioSourceEmotion.PlayOneShot(RessourcesManager.Main.SoundHahaha);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "a+", "a +", "a bientot", "au revoir", "bye", "see u", "see ya" }))
        {
            audioSourceEmotion.PlayOneShot(RessourcesManager.Main.SoundAPlus);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "yo", "hi", "salut", "bjr", "slt", "bonjour", "hey", "slt" }))
        {
            audioSourceEmotion.PlayOneShot(RessourcesManager.Main.SoundYo);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "!fou", "!crazy", "nawak", "wtf", "wth", "omg", "omfg", "fou", "crazy", "louco", "louca", "loucura", "loucuras" }))
        {
            audioSourceEmotion.PlayOneShot(RessourcesManager.Main.SoundPouahaha);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "love", "luv", "amour", "sexy", "woow", "canon" }))
        {
            audioSourceEmotion.PlayOneShot(RessourcesManager.Main.SoundLove);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "!rot", "rot", "!vomit", "roter", "vomi" }))
        {
            audioSourceEmotion.PlayOneShot(RessourcesManager.Main.SoundBurp);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "!prout", "prout", "!pet", "peter", "peté" }))
        {
            audioSourceEmotion.PlayOneShot(RessourcesManager.Main.SoundFart);
        }
        else if (new System.Random().Next(0, 4) == 1)
        {
            audioSourceEmotion.PlayOneShot(RessourcesManager.Main.SoundBlaBleuBlaBleuShort);
        }

        // Face selection is a separate chain with its own lists; the first match wins, and no
        // match keeps the neutral, non-animated face set above.
        if (ifMessageContains(lowerMessage, new string[] { "haha", "ahah", "aha", "mdr", "lol", "ptdr" }))
        {
            SetEmotionSprite(ClothesManager.Main.laughEmotion, true);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "wtf", "wth", "omg", "omfg", "wow", "oh", "ooo", ":@", "uau" }))
        {
            SetEmotionSprite(ClothesManager.Main.astonishedEmotion, true);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "xd", "wtf", "loul", "lool", "x)", "kkk", "kkkk", "kkkkk", "kkkkkk", "kkkkkkk", "kkkkkkkk" }))
        {
            SetEmotionSprite(ClothesManager.Main.xdEmotion, true);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "grr", "rrr", "fuck u", "fuck you", "tg", "degage", "casse toi", "vai se fuder", "vsf", "vai tomar no cu", "vtmnc"  }))
        {
            SetEmotionSprite(ClothesManager.Main.angryEmotion, true);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "sorry", "oops", "whoops", "mince", "dsl", "désolé", "sry", ":s" }))
        {
            SetEmotionSprite(ClothesManager.Main.embarassedEmotion, true);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "love", "luv", "je tm", "amour", "aime", "<3", "lov", "apaixonado", "apaixonadoa"}))
        {
            SetEmotionSprite(ClothesManager.Main.loveEmotion, true);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "shy", "timide", "ose pa", "ashamed", "timido", "envergonhado", "sem jeito" }))
        {
            SetEmotionSprite(ClothesManager.Main.shyEmotion, true);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "cute", "mignon", "fofo", "fofa", "fofinho", "fofura" }))
        {
            SetEmotionSprite(ClothesManager.Main.cuteEmotion, true);
        }
        else if (ifMessageContains(lowerMessage, new string[] { "cry", "sad", ":(", ":'(", "uin", "ouin", "pleure", "triste", "tristinho", "chorar", "chorando" }))
        {
            SetEmotionSprite(ClothesManager.Main.cryEmotion, true);
        }
        // Display time is characters × BUBBLE_SECONDS_WAITING_PER_CHAR plus the minimum; a
        // 20-character message waits 20 per-character steps on top of it.
        float messageDisplayDuration = (float)(message.Length * CommonSettings.BUBBLE_SECONDS_WAITING_PER_CHAR) + CommonSettings.MINIMUM_BUBBLE_SECONDS_WAITING_TIME_BEFORE_HIDE;
        yield return new WaitForSeconds(messageDisplayDuration);
        Destroy(currentBubble);
    }


    /// <summary>
    /// For the local player, waking from visible sleep can notify the server, and every call
    /// restarts the four-minute sleep timer. Waking also resets the inactivity count. Every
    /// character then updates the Zzz icon, platformer sleep state and face.
    /// </summary>
    internal void FallAsleep(bool isSleeping = true, bool notifyServerIfWaking = true)
    {
        if (IsMine())
        {
            bool isSleepingActive = goZzzIcon.activeSelf;
            // The wake request is sent only when the Zzz icon is currently showing and the caller
            // allows it.
            if (notifyServerIfWaking && isSleepingActive && isSleeping == false)
            {
                //if we click to wake player, the server need confirmation to found no packet sent pushed simultaneously by player or by npcs.
                Engine.Main.SendClass(new CTSSetPosture()
                {
                    PostureId = null
                });
            }

            //Restart timer Inactive
            if (COTriggerFallAsleepAfter != null)
            {
                StopCoroutine(COTriggerFallAsleepAfter);
            }
            // Restarted on any call, sleep included, so the 240-second countdown begins again from
            // now.
            COTriggerFallAsleepAfter = StartCoroutine(IETriggerFallAsleepAfter());

            if (isSleeping == false)
            {
                if (COTriggerInactiveAfter != null)
                {
                    //guest press a key to avoid sleeping
                    inactiveTimeAccumulated = 0f;
                    lastMousePosition = Input.mousePosition;
                }
                // Waking by any path clears the inactivity flag, so the watcher does not send a
                // second wake request.
                isSleepingDueToInactivity = false;
            }
        }

        goZzzIcon.SetActive(isSleeping);
        GetComponent<PlatformerCharacter2DCustom>().SetIsSleeping(isSleeping);
        if (isSleeping)
        {
            SetEmotionSprite(ClothesManager.Main.sleepEmotion, false);
        }
        else
        {
            SetEmotionSprite(ClothesManager.Main.baseEmotion, false);
        }
    }

    public void SetIsSit(bool isSitting = true)
    {
        GetComponent<PlatformerCharacter2DCustom>().SetIsSitting(isSitting);
    }

    /// <summary>
    /// Prefers the platformer component; characters without one get the bool set straight on their
    /// animator, if any.
    /// </summary>
    public void SetIsMakingAction(bool isMakingAction = true)
    {
        var platformer = GetComponent<PlatformerCharacter2DCustom>();
        if (platformer != null)
        {
            platformer.SetIsMakingAction(isMakingAction);
            return;
        }

        var uiAnimator = GetAnimator();
        if (uiAnimator != null)
        {
            uiAnimator.SetBool("isMakingAction", isMakingAction);
        }
    }

    /// <summary>
    /// Looks the character up by name and does nothing if it is not found or the name is empty.
    /// </summary>
    public static void SetMakingActionFor(string username, bool isMakingAction)
    {
        if (string.IsNullOrEmpty(username)) return;
        var character = Find(username);
        character?.SetIsMakingAction(isMakingAction);
    }


    /// <summary>
    /// Seconds before the timer requests sleep (240 = four minutes) and seconds of no input before
    /// the watcher does (30).
    /// </summary>
    int TIME_SECONDS_BEFORE_SLEEP = 240;
    int TIME_SECONDS_BEFORE_INACTIVE = 30;
    /// <summary>
    /// Only asks the server for the sleep posture; it changes no local visuals itself.
    /// </summary>
    IEnumerator IETriggerFallAsleepAfter()
    {
        yield return new WaitForSeconds(TIME_SECONDS_BEFORE_SLEEP);
        Engine.Main.SendClass(new CTSSetPosture()
        {
            PostureId = "sleep"
        });
    }

    /// <summary>
    /// Runs every frame while this is the local player. Input while sleeping from inactivity sends
    /// a wake request, and any other input resets the count. Otherwise time accumulates while
    /// awake, and at 30 s a sleep request is sent and the flag set.
    /// </summary>
    IEnumerator IETriggerInactiveAfter()
    {
        lastMousePosition = Input.mousePosition;
        inactiveTimeAccumulated = 0f;
        while (IsMine())
        {
            bool isKeyboardPressed = Input.anyKey;
            Vector2 currentMousePosition = Input.mousePosition;
            bool hasMouseMoved = Vector2.Distance(currentMousePosition, lastMousePosition) > 0.1f;

            // The non-short-circuit | evaluates both flags, which gives the same result as || for
            // these two bools.
            if (isSleepingDueToInactivity && goZzzIcon.activeSelf && (isKeyboardPressed | hasMouseMoved))
            {
                //player was asleep due to inactivity, send awake packet
                Engine.Main.SendClass(new CTSSetPosture()
                {
                    PostureId = null
                });
                isSleepingDueToInactivity = false;
                inactiveTimeAccumulated = 0f;
                lastMousePosition = currentMousePosition;
            }
            else if (isKeyboardPressed | hasMouseMoved)
            {
                inactiveTimeAccumulated = 0f;
                lastMousePosition = currentMousePosition;
            }
            else if (goZzzIcon.activeSelf == false)
            {
                // Idle time only accumulates while the Zzz icon is hidden, so an already sleeping
                // player does not resend the posture.
                inactiveTimeAccumulated += Time.deltaTime;

                if (inactiveTimeAccumulated >= TIME_SECONDS_BEFORE_INACTIVE )
                {
                    Engine.Main.SendClass(new CTSSetPosture()
                    {
                        PostureId = "sleep"
                    });
                    isSleepingDueToInactivity = true;
                    inactiveTimeAccumulated = 0f;
                }
            }
            // Updated every frame, so mouse movement is measured per frame rather than from the
            // last reset.
            lastMousePosition = currentMousePosition;
            yield return null;
        }
    }

    /// <summary>
    /// Applies effects in array order; a null or empty array does nothing.
    /// </summary>
    internal void SetEffects(STCApplyEffect[] effects)
    {
        if (effects != null && effects.Length > 0)
        {
            foreach (STCApplyEffect str in effects)
            {
                ApplyEffect(str.characterEffect);
            }
        }
    }

    /// <summary>
    /// Returns immediately; the object is destroyed only after any running replay finishes, so the
    /// last movements are still shown.
    /// </summary>
    public CharacterContainer RemoveFromRoom()
    {
        StartCoroutine(IERemoveFromRoom());
        return this;
    }
    /// <summary>
    /// Checks each frame whether the replay index has reached the end; with no sequence received it
    /// destroys at once.
    /// </summary>
    IEnumerator IERemoveFromRoom()
    {
        if (sequencesToPlay != null)
        {
            while (currentSequencePlayedIndex < sequencesToPlay.Length)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        Destroy(gameObject);

        yield return null;
    }

    /// <summary>
    /// Unity's overloaded == reports a destroyed component as equal to null, which is what this
    /// test relies on.
    /// </summary>
    public bool IsDestroyed()
    {
        return this == null;
    }


    public void UpdateSkinConfig(SkSkinConfig pSkinConfig)
    {
        SetSkinConfig(pSkinConfig);
    }

    /// <summary>
    /// Dresses each clothing slot, applies the skin colour (the first enabled colour if none is
    /// set) and assigns a sorting order. The local player takes the maximum order, and others get a
    /// fresh random order each call.
    /// </summary>
    private void SetSkinConfig(SkSkinConfig pSkinConfig)
    {
        skinConfig = pSkinConfig;
        SetCloth(EnumClothType.HAT, skinConfig.hatId);
        SetCloth(EnumClothType.HAIRCUP, skinConfig.haircupId);
        SetCloth(EnumClothType.GLASSES, skinConfig.glassesId);
        SetCloth(EnumClothType.CAPE, skinConfig.capeId);
        SetCloth(EnumClothType.TSHIRT, skinConfig.tshirtId);
        SetCloth(EnumClothType.LEFT_GLOVE, skinConfig.leftGloveId);
        SetCloth(EnumClothType.RIGHT_GLOVE, skinConfig.leftGloveId);
        SetCloth(EnumClothType.PANTS, skinConfig.pantId);
        SetCloth(EnumClothType.LEFT_SHOE, skinConfig.leftShoeId);
        SetCloth(EnumClothType.RIGHT_SHOE, skinConfig.leftShoeId);
        SetCloth(EnumClothType.TATTOO_FACE, skinConfig.tattooId);
        SetRealSkinColor(skinConfig.skinColor ?? CommonSettings.SKIN_COLORS_ENABLED_LIST[0]);


        skinManager = GetComponentInChildren<SkinManager>();
        if (IsMine())
        {
            int orderLayer = CommonSettings.MAX_ORDER_IN_LAYER;
            skinManager.SetGlobalLayer(orderLayer);
            SetCharacterZPosition(orderLayer);
            RefreshCameraCharacter();
        }
        else
        {
            // Random.Next excludes the upper bound, so remote characters stay below
            // MAX_ORDER_IN_LAYER and the local player draws on top.
            int orderLayer = new System.Random().Next(CommonSettings.MIN_ORDER_IN_LAYER, CommonSettings.MAX_ORDER_IN_LAYER);
            skinManager.SetGlobalLayer(orderLayer);
            SetCharacterZPosition(orderLayer);
        }
    }

    /// <summary>
    /// Resets the X speed multiplier to 1 and leaves the old-algorithm flag as it was.
    /// </summary>
    internal void SetNextDestination(float x, float y)
    {
        nextDestination = new Vector2(x, y);
        moveXSpeedDestination = 1f;
    }

    /// <summary>
    /// Speeds below 0.1, such as 0 for a standing snapshot, become 1, so the old algorithm still
    /// moves toward the target.
    /// </summary>
    internal void SetNextDestination(float x, float y, float xSpeed, float ySpeed, bool isSTCUpdatePosition = false)
    {
        nextDestination = new Vector2(x, y);
        this.isOldSTCUpdatePosition = isSTCUpdatePosition;
        moveXSpeedDestination = xSpeed;
        if (moveXSpeedDestination < .1f)
        {
            moveXSpeedDestination = 1f;
        }

        moveYSpeedDestination = ySpeed;
        if (moveYSpeedDestination < .1f)
        {
            moveYSpeedDestination = 1f;
        }
    }
    /// <summary>
    /// Writes all pose parameters in one go; the shadow shows only while grounded.
    /// </summary>
    internal void SetAnimatorParams(bool ground, float speed, float vSpeed, bool isSwimming = false, bool isSitting = false, bool isSleeping = false)
    {
        GetAnimator().SetBool("Ground", ground);
        GetAnimator().SetBool("isSwimming", isSwimming);
        GetAnimator().SetBool("isSitting", isSitting);
        GetAnimator().SetBool("isSleeping", isSleeping);
        GetAnimator().SetFloat("Speed", speed);
        GetAnimator().SetFloat("vSpeed", vSpeed);
        enableShadow(ground); //shadow should be active only during ground
    }
    public void enableShadow(bool isShadowEnabled)
    {
        goShadow.SetActive(isShadowEnabled);
    }

    /// <summary>
    /// Pins X to the limit and drops only horizontal velocity, so falling or jumping continues.
    /// </summary>
    private void ClampMineInsideMapX(float limitX)
    {
        transform.position = new Vector3(limitX, transform.position.y, transform.position.z);
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        if (body != null)
        {
            body.linearVelocity = new Vector2(0f, body.linearVelocity.y);
        }
    }

    /// <summary>
    /// Pins Y to the limit and drops only vertical velocity, keeping horizontal motion.
    /// </summary>
    private void ClampMineInsideMapY(float limitY)
    {
        transform.position = new Vector3(transform.position.x, limitY, transform.position.z);
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        if (body != null)
        {
            body.linearVelocity = new Vector2(body.linearVelocity.x, 0f);
        }
    }

    /// <summary>
    /// Without an account or room name the map counts as not interior, so transitions stay
    /// possible.
    /// </summary>
    private static bool IsCurrentMapNamedInterior()
    {
        Account account = Engine.GetAccount();
        if (account == null || string.IsNullOrEmpty(account.roomName))
        {
            return false;
        }
        RoomNameInfoData data = new RoomNameInfoData(account.roomName);
        return data.IsNamedInterior;
    }

    private Animator GetAnimator()
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
        return animator;
    }
    public void UpdateSide(bool isRight)
    {
        SetSide(isRight);
    }

    /// <summary>
    /// Sets the platformer's facing and forces the sign of the skin's X scale while keeping its
    /// size; for example, 1.2 becomes −1.2 facing left.
    /// </summary>
    private void SetSide(bool isRight)
    {
        GetPlatformerCharacter().IsFacingRight = isRight;

        skinManager = GetComponentInChildren<SkinManager>();
        Vector3 scaleTemp = skinManager.transform.localScale;
        this.originalScale = scaleTemp;
        if (isRight)
        {
            scaleTemp.x = Math.Abs(scaleTemp.x);
        }
        else
        {
            scaleTemp.x = -Math.Abs(scaleTemp.x);
        }
        skinManager.transform.localScale = scaleTemp;
    }

    public void Flip()
    {
        GetPlatformerCharacter().Flip();
    }

    /// <summary>
    /// Applies one server effect. Size is clamped to 0.5–5, lifts the character by 0.25 × size and
    /// sets a uniform root scale: size 2 lifts by 0.5 and scales by 2. Opacity is clamped to 0.1–1,
    /// and a vertical flip negates Y scale, so two flips cancel.
    /// </summary>
    internal void ApplyEffect(CharacterEffect characterEffect)
    {
        switch (characterEffect.EffectType)
        {
            case ApplyEffectType.SET_SIZE:
                {
                    // The clamp is written back into the effect object passed in, so the caller
                    // sees the clamped value.
                    characterEffect.floatValue = Math.Clamp(characterEffect.floatValue, .5f, 5f);

                    Vector3 positionBuff = this.gameObject.transform.position;
                    positionBuff.y = positionBuff.y + (.25f * characterEffect.floatValue);
                    this.gameObject.transform.position = positionBuff;

                    Vector3 localScaleBuff = this.gameObject.transform.localScale;
                    localScaleBuff.x = characterEffect.floatValue;
                    localScaleBuff.y = characterEffect.floatValue;
                    this.gameObject.transform.localScale = localScaleBuff;
                }
                break;

            case ApplyEffectType.SET_OPACITY:
                {
                    characterEffect.floatValue = Math.Clamp(characterEffect.floatValue, .1f, 1f);
                    skinManager = GetComponentInChildren<SkinManager>();
                    if (skinManager)
                    {
                        skinManager.ApplyGlobalAlpha(characterEffect.floatValue);
                    }
                }
                break;

            case ApplyEffectType.SET_COLOR:
                {
                    skinManager = GetComponentInChildren<SkinManager>();
                    if (skinManager)
                    {
                        Color targetColor = RecolorElement.htmlColorToColor(characterEffect.stringValue);
                        skinManager.ApplyGlobalTempColor(targetColor);
                    }
                    break;
                }

            case ApplyEffectType.SET_FLIP_VERTICAL:
                {
                    Vector3 newScale = this.gameObject.transform.localScale;
                    newScale.y = newScale.y * -1;
                    this.gameObject.transform.localScale = newScale;
                }
                break;

            case ApplyEffectType.SET_MAGIC_INSECT:
                {
                    skinManager = GetComponentInChildren<SkinManager>();
                    if (skinManager)
                    {
                        skinManager.ApplyIndependantScaleClips(.3f);
                    }
                }
                break;


            // Undoes the other effects: clip scale back to 0.5, upright and unit scale, white tint
            // at full alpha. The skin config is then reapplied, which also draws a new random
            // sorting order for remote characters.
            case ApplyEffectType.SET_RESET:
                {
                    skinManager = GetComponentInChildren<SkinManager>();
                    if (skinManager)
                    {
                        skinManager.ApplyIndependantScaleClips(.5f);
                    }

                    Vector3 newScale = this.gameObject.transform.localScale;
                    newScale.y = Math.Abs(newScale.y);
                    this.gameObject.transform.localScale = newScale;

                    skinManager = GetComponentInChildren<SkinManager>();
                    if (skinManager)
                    {
                        Color targetColor = RecolorElement.htmlColorToColor("#FFFFFF");
                        skinManager.ApplyGlobalTempColor(targetColor);
                        skinManager.ApplyGlobalAlpha(1);
                    }

                    Vector3 localScaleBuff = this.gameObject.transform.localScale;
                    localScaleBuff.x = 1;
                    localScaleBuff.y = 1;
                    this.gameObject.transform.localScale = localScaleBuff;

                    this.UpdateSkinConfig(skinConfig);
                }
                break;
        }
    }

    /// <summary>
    /// Spawns the pet at the owner's X and Y with z 0 and links the two; an empty skin name falls
    /// back to the default skin.
    /// </summary>
    internal void AddPet(string skinCodename)
    {
        GameObject goPet = Instantiate(RessourcesManager.Main.PetContainerPrefab);
        goPet.transform.position = new Vector3(this.transform.position.x, this.transform.position.y);
        PetContainer pc = goPet.GetComponent<PetContainer>();
        pets.Add(pc);
        pc.SetOwner(this);
        string skinOrDefault = string.IsNullOrEmpty(skinCodename) ? "Ratonon" : skinCodename;
        pc.EnsureDefaultSkinAsync(skinOrDefault);

    }

    List<PetContainer> pets = new();

    /// <summary>
    /// These 3D physics callbacks toggle isTouched on an Animator found on this same object and log
    /// the event.
    /// </summary>
    private void OnTriggerEnter(UnityEngine.Collider other)
    {
        this.GetComponent<Animator>().SetBool("isTouched", true);
        Debug.Log("isTouched!!");

    }
    private void OnTriggerExit(UnityEngine.Collider other)
    {
        this.GetComponent<Animator>().SetBool("isTouched", false);
        Debug.Log("isExit!!");
    }

    private void OnCollisionEnter(Collision collision)
    {
        Debug.Log("OnCollisionEnter!!");
    }
    private void OnCollisionExit(Collision collision)
    {
        Debug.Log("OnCollisionExit!!");
    }

    /// <summary>
    /// Updates the first child clothing element of that type; if no such slot exists the call does
    /// nothing.
    /// </summary>
    private void SetCloth(EnumClothType enumClothType, int clothId)
    {

        ClothCharacterElement clothBuff = System.Linq.Enumerable.ToList(this.GetComponentsInChildren<ClothCharacterElement>()).Find(t => t.clothType == enumClothType);
        if (clothBuff)
        {
            clothBuff.setClothId(clothId);
        }
    }

    /// <summary>
    /// Ignores a missing face object or a null sprite, keeping the current face.
    /// </summary>
    private void SetEmotionSprite(Sprite sprite, bool isAnimated)
    {
        if (goEmotionFaceSprite && sprite)
        {
            goEmotionFaceSprite.GetComponent<SpriteRenderer>().sprite = sprite;
            goEmotionFaceSprite.GetComponent<Animator>().SetBool("isAnimated", isAnimated);
        }
    }

    /// <summary>
    /// Sets the face from the emotion list only when the index is within the list and the entry is
    /// not null.
    /// </summary>
    private void SetEmotion(int idEmotion)
    {
        if (ClothesManager.Main.spritesEmotions.Count > idEmotion && ClothesManager.Main.spritesEmotions[idEmotion] != null)
        {
            Sprite spriteEmotion = ClothesManager.Main.spritesEmotions[idEmotion];
            if (goEmotionFaceSprite && spriteEmotion)
            {
                goEmotionFaceSprite.GetComponent<SpriteRenderer>().sprite = spriteEmotion;
            }
        }
    }

    /// <summary>
    /// Pushes the same skin colour to every recolourable child.
    /// </summary>
    private void SetRealSkinColor(string htmlColorValue)
    {
        RecolorElement[] re = this.GetComponentsInChildren<RecolorElement>();
        foreach (RecolorElement recolorElement in re)
        {
            recolorElement.SetRealColor(htmlColorValue);
        }
    }


    /// <summary>
    /// Shows nothing when damage numbers are turned off; with reduced juice the number starts after
    /// a 0.85 s buffer.
    /// </summary>
    internal void DisplayDamage(float HPDamage, bool incoming = false, int critTier = 0)
    {
        if (!GameSettings.ShowDamageNumbers)
        {
            return;
        }
        float dmgStartBufferTime = GameSettings.ReduceCombatJuice ? 0.85f : 0f;
        GameObject dmgJuice = Instantiate(RessourcesManager.Main.UICanvasHPDamage);
        dmgJuice.GetComponentInChildren<UICanvasHPDamage>().Setup(this.transform.position, HPDamage, critTier, dmgStartBufferTime, incoming);
    }

    /// <summary>
    /// Skips heals of 0.01 or less and does nothing before the damage prefab is loaded.
    /// </summary>
    internal void DisplayHeal(float healAmount)
    {
        if (!GameSettings.ShowDamageNumbers || healAmount <= 0.01f)
        {
            return;
        }
        if (RessourcesManager.Main == null || RessourcesManager.Main.UICanvasHPDamage == null)
        {
            return;
        }
        GameObject healJuice = Instantiate(RessourcesManager.Main.UICanvasHPDamage);
        healJuice.GetComponentInChildren<UICanvasHPDamage>().SetupHeal(transform.position, healAmount);
    }

    /// <summary>
    /// Restoring before restarting makes the new flash record the true colours, not the tinted
    /// ones.
    /// </summary>
    internal void PlayHealFlash()
    {
        if (coroutineHealFlash != null)
        {
            StopCoroutine(coroutineHealFlash);
            RestoreHealFlashColors();
        }
        coroutineHealFlash = StartCoroutine(IEHealFlash());
    }

    /// <summary>
    /// Tints every renderer, inactive ones included, a light green while keeping each alpha, for
    /// 0.06 s. Renderers on the behind-players layer are left as they are.
    /// </summary>
    IEnumerator IEHealFlash()
    {
        healFlashRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        healFlashOriginalColors = new Color[healFlashRenderers.Length];

        Color flashTint = new Color(0.55f, 1.15f, 0.65f, 1f);

        for (int i = 0; i < healFlashRenderers.Length; i++)
        {
            healFlashOriginalColors[i] = healFlashRenderers[i].color;
            // The colour is stored even for skipped renderers, so restoring them simply writes
            // back the same value.
            if (healFlashRenderers[i].sortingLayerName == CommonSettings.LAYER_BEHIND_PLAYERS)
            {
                continue;
            }
            healFlashRenderers[i].color = new Color(
                flashTint.r,
                flashTint.g,
                flashTint.b,
                healFlashOriginalColors[i].a);
        }

        yield return new WaitForSeconds(0.06f);
        RestoreHealFlashColors();
        coroutineHealFlash = null;
    }

    /// <summary>
    /// Renderers destroyed meanwhile are skipped; the arrays are then cleared so a second restore
    /// does nothing.
    /// </summary>
    void RestoreHealFlashColors()
    {
        if (healFlashRenderers == null || healFlashOriginalColors == null)
        {
            return;
        }
        for (int i = 0; i < healFlashRenderers.Length; i++)
        {
            if (healFlashRenderers[i] != null)
            {
                healFlashRenderers[i].color = healFlashOriginalColors[i];
            }
        }
        healFlashRenderers = null;
        healFlashOriginalColors = null;
    }

    /// <summary>
    /// Restoring first keeps the original colours and the skin's resting position from being
    /// replaced by the mid-flash state.
    /// </summary>
    internal void PlayIncomingHitFeedback(Vector3 hitFromPosition)
    {
        if (coroutineIncomingHitFeedback != null)
        {
            StopCoroutine(coroutineIncomingHitFeedback);
            RestoreIncomingHitVisuals();
        }
        coroutineIncomingHitFeedback = StartCoroutine(IEIncomingHitFeedback(hitFromPosition));
    }

    /// <summary>
    /// Flashes white and pushes the skin 0.14 away from the hit. After 0.05 s it turns red-tinted
    /// and starts a 0.12 s tween back. After another 0.08 s it restores everything, cancelling the
    /// tween before it ends.
    /// </summary>
    IEnumerator IEIncomingHitFeedback(Vector3 hitFromPosition)
    {
        SkinManager skin = GetComponentInChildren<SkinManager>();
        incomingHitSkin = skin != null ? skin.transform : null;
        incomingHitSkinOrigin = incomingHitSkin != null ? incomingHitSkin.localPosition : Vector3.zero;
        incomingHitRenderers = GetComponentsInChildren<SpriteRenderer>();
        incomingHitOriginalColors = new Color[incomingHitRenderers.Length];

        Color hitTint = Color.white;
        for (int i = 0; i < incomingHitRenderers.Length; i++)
        {
            incomingHitOriginalColors[i] = incomingHitRenderers[i].color;
            incomingHitRenderers[i].color = hitTint;
        }

        if (incomingHitSkin != null)
        {
            // For example, standing at (2, 0) and hit from (1, 0) pushes right by 0.14. A hit
            // closer than 0.1 pushes opposite to the facing instead.
            Vector2 pushDir = (Vector2)transform.position - (Vector2)hitFromPosition;
            if (pushDir.sqrMagnitude < 0.01f)
            {
                PlatformerCharacter2DCustom platformer = GetComponent<PlatformerCharacter2DCustom>();
                pushDir = (platformer != null && platformer.IsFacingRight) ? Vector2.left : Vector2.right;
            }
            pushDir.Normalize();
            const float pushDistance = 0.14f;
            incomingHitSkin.localPosition = incomingHitSkinOrigin + (Vector3)(pushDir * pushDistance);
        }

        yield return new WaitForSeconds(0.05f);
        for (int i = 0; i < incomingHitRenderers.Length; i++)
        {
            if (incomingHitRenderers[i] != null)
            {
                incomingHitRenderers[i].color = new Color(
                    1f,
                    0.55f,
                    0.55f,
                    incomingHitOriginalColors[i].a);
            }
        }

        if (incomingHitSkin != null)
        {
            LeanTween.moveLocal(incomingHitSkin.gameObject, incomingHitSkinOrigin, 0.12f);
        }
        yield return new WaitForSeconds(0.08f);
        RestoreIncomingHitVisuals();
        coroutineIncomingHitFeedback = null;
    }

    /// <summary>
    /// Cancelling the tween before resetting keeps it from moving the skin after the restore.
    /// </summary>
    void RestoreIncomingHitVisuals()
    {
        if (incomingHitRenderers != null && incomingHitOriginalColors != null)
        {
            for (int i = 0; i < incomingHitRenderers.Length; i++)
            {
                if (incomingHitRenderers[i] != null)
                {
                    incomingHitRenderers[i].color = incomingHitOriginalColors[i];
                }
            }
        }

        if (incomingHitSkin != null)
        {
            LeanTween.cancel(incomingHitSkin.gameObject);
            incomingHitSkin.localPosition = incomingHitSkinOrigin;
        }

        incomingHitRenderers = null;
        incomingHitOriginalColors = null;
    }

    /// <summary>
    /// Builds a new list of active NPC containers on each call.
    /// </summary>
    internal static List<CharacterContainer> FindAllNPCS()
    {
        List<CharacterContainer> characters = new List<CharacterContainer>();
        foreach (var character in FindAllCharacterContainers())
        {
            if (character.IsNPC)
            {
                characters.Add(character);
            }
        }
        return characters;
    }

    /// <summary>
    /// Shield object created on first use and reused afterwards; the sprite is static, so all
    /// characters share one texture.
    /// </summary>
    GameObject _protectionShield;
    static Sprite _shieldSprite;

    /// <summary>Exibe um escudo transparente temporário ao redor do personagem (buff shield).</summary>
    public void ShowProtectionShield(float durationSeconds)
    {
        if (_protectionShield == null)
        {
            _protectionShield = new GameObject("ProtectionShield");
            _protectionShield.transform.SetParent(transform, false);
            _protectionShield.transform.localPosition = new Vector3(0f, 0.9f, 0f);

            SpriteRenderer sr = _protectionShield.AddComponent<SpriteRenderer>();
            sr.sprite = CreateShieldSprite();
            sr.color = new Color(0.4f, 0.75f, 1f, 0.55f);
            sr.sortingOrder = 80;

            _protectionShield.transform.localScale = new Vector3(1.2f, 1.4f, 1f);
        }

        _protectionShield.SetActive(true);
        // Cancelling the pending hide lets a later call extend the shield instead of having an
        // earlier timer hide it early.
        CancelInvoke(nameof(HideProtectionShield));
        Invoke(nameof(HideProtectionShield), Mathf.Max(0.1f, durationSeconds));
    }

    private void HideProtectionShield()
    {
        if (_protectionShield != null) _protectionShield.SetActive(false);
    }

    /// <summary>Sprite em formato de escudo (elipse branca) gerada em runtime.</summary>
    private static Sprite CreateShieldSprite()
    {
        if (_shieldSprite != null) return _shieldSprite;

        int size = 32;
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
        {
            float dx = (x - size / 2f + 0.5f) / (size / 2f - 2f);
            float dy = (y - size / 2f + 0.5f) / (size / 2f);
            float d = dx * dx + dy * dy;
            tex.SetPixel(x, y, d < 1f ? Color.white : new Color(0, 0, 0, 0));
        }
        tex.Apply();
        // A pixels-per-unit value equal to the size makes the sprite one world unit across before
        // the shield's own scale.
        _shieldSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
        return _shieldSprite;
    }
}
