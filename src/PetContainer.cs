/*
 * Runs one pet GameObject on the client, either a wild mascot that roams and fights players or an
 * owned team pet that trails a character. Enabled instances register in the static list s_all and
 * the map s_byDbId, and RefreshAggroCacheIfNeeded rebuilds, at most once per frame, the set of
 * player names targeted by living wilds. Update sends wilds toward nextDestination, which the
 * IEAutoMove coroutine picks from server-clock time buckets so every client computes the same
 * point; owned pets follow a slot spot near the owner or hold a formation against the wild
 * fighting the owner. Setup goes Instantiate or InstantiateOwned, then the Addressables skin load
 * in EnsureSkinLoaded, then Setup or ApplyOwnedPetData and StartAutoMoving. HP moves through
 * SetPendingServerConfirmLife for local predicted hits and SetActualServerConfirmedLife for server
 * values, and both drive the gray ghost bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
public class PetContainer : MonoBehaviour
{
	/// <summary>
	/// Guards the static registry so OnEnable and OnDisable add and remove this instance once each;
	/// DestroyAllActive clears it first so the later OnDisable calls do nothing.
	/// </summary>
	private bool _inRegistry;

	/// <summary>
	/// Non-null for a pet that follows a character; IsWild needs this null and OwnedPetUuid empty
	/// at the same time.
	/// </summary>
	public CharacterContainer owner;
	private SkinManager skinManager;
	private bool isArrivedNearDestination;
	/// <summary>
	/// Spawn anchor: the wild wander shape and ClampToHorizontalPatrol are built around it, and it
	/// is mixed into the per-pet seeds, so changing it moves every later deterministic pick.
	/// </summary>
	private Vector2 initialPosition;
	/// <summary>
	/// Point UpdateWildMovement walks toward each frame; IEAutoMove, SnapCombatDestinationToPrimary
	/// and IEEmergeFromFoliage write it.
	/// </summary>
	private Vector2 nextDestination;
	/// <summary>
	/// Loop condition of IEAutoMove: clearing it ends the coroutine at its next wake-up, at most
	/// one 0.12 s poll or one combat wait later.
	/// </summary>
	private bool isAutoMoving;

	/// <summary>
	/// Idle wait between wander picks is drawn uniformly from 5 to 7 seconds with
	/// UnityEngine.Random, so only the timing varies per client; the destination itself comes from
	/// server time.
	/// </summary>
	private const float TIME_BETWEEN_NEW_MOVE_POSITION_IDLE_MIN = 5f;
	private const float TIME_BETWEEN_NEW_MOVE_POSITION_IDLE_MAX = 7f;
	/// <summary>
	/// Server time is rounded down to 6-second buckets while idle and 2-second buckets in combat
	/// before it seeds a destination pick.
	/// </summary>
	private const int WILD_IDLE_TIME_BUCKET_SECONDS = 6;
	private const int WILD_COMBAT_TIME_BUCKET_SECONDS = 2;
	/// <summary>
	/// Keeps pets 1.5 units inside each edge of the map rectangle in ClampToMapBounds and in the
	/// idle wall steering.
	/// </summary>
	private const float MARGIN_PET_FLOAT_FROM_MAP_LIMITS = 1.5f;
	private const float OWNED_COMBAT_ABOVE_PLAYER_Y = 0.85f;
	private const float WILD_COMBAT_ABOVE_PLAYER_Y = 0.98f;
	/// <summary>
	/// A wild further than 2.6 units from its combat target moves at 2.55 times speed; nearer, it
	/// uses COMBAT_MOVE_SPEED_MULT (1.7).
	/// </summary>
	private const float COMBAT_CHASE_SPEED_MULT = 2.55f;
	private const float COMBAT_CHASE_DISTANCE = 2.6f;
	/// <summary>
	/// Owned follow speed bands: beyond 2.4 units the pet runs at 1.35x, between 1 and 2.4 at 1x,
	/// inside 1 unit it eases down toward 0.28x, and it stops at 0.06.
	/// </summary>
	private const float OWNED_FOLLOW_CATCHUP_DIST = 2.4f;
	private const float OWNED_FOLLOW_SLOW_RADIUS = 1f;
	private const float OWNED_FOLLOW_ARRIVE_DIST = 0.06f;
	private const float OWNED_FOLLOW_NEAR_SPEED_MULT = 0.28f;
	/// <summary>
	/// If the owner has moved more than 0.18 units from the last rest point, the pet leaves its
	/// wander state and chases its slot spot again.
	/// </summary>
	private const float OWNED_OWNER_MOVE_THRESHOLD = 0.18f;
	/// <summary>
	/// Wander points lie within 0.35 units of the slot spot and are re-picked every 1.6 to 3.2
	/// seconds of scaled time.
	/// </summary>
	private const float OWNED_WANDER_RADIUS = 0.35f;
	private const float OWNED_WANDER_INTERVAL_MIN = 1.6f;
	private const float OWNED_WANDER_INTERVAL_MAX = 3.2f;
	private const float OWNED_WANDER_MOVE_SPEED_MULT = 0.55f;
	private const float OWNED_FAINT_ALPHA = 0.5f;
	private const float OWNED_FOLLOW_MIN_DIST = 0.12f;
	/// <summary>
	/// In combat formation the team stands 2.05 units beside the wild on the locked side, stacked
	/// vertically 1.05 units apart, and snaps into place within 0.14 units.
	/// </summary>
	private const float OWNED_COMBAT_STANDOFF_X = 2.05f;
	private const float OWNED_COMBAT_STACK_SPACING = 1.05f;
	private const float OWNED_COMBAT_ARRIVE_DIST = 0.14f;
	private const float OWNED_COMBAT_MOVE_SPEED_MULT = 1.55f;

	/// <summary>
	/// Last faint state applied to the sprites, so the alpha is rewritten only on a change and not
	/// every frame.
	/// </summary>
	private bool _ownedFaintVisualActive;
	/// <summary>
	/// Previous dead state; a change between fainted and alive resets the idle follow state once.
	/// </summary>
	private bool _ownedWasDeadForFollow;
	/// <summary>
	/// Displacement per second from the last follow step; UpdateOwnedMovement reads its x sign to
	/// decide facing.
	/// </summary>
	private Vector2 _ownedFollowVelocity;
	/// <summary>
	/// True once the pet has reached its slot spot and is wandering around it rather than chasing.
	/// </summary>
	private bool _ownedIdleNearHome;
	/// <summary>
	/// Owner position when the pet last settled; owner movement is measured from here.
	/// </summary>
	private Vector2 _ownedIdleOwnerRestPos;
	private bool _ownedIdleOwnerRestInit;
	private Vector2 _ownedWanderOffset;
	private Vector2 _ownedWanderDest;
	private float _ownedNextWanderAt;
	/// <summary>
	/// Counter advanced on every wander pick so each pick hashes a new seed while the sequence
	/// stays reproducible.
	/// </summary>
	private int _ownedWanderPickSeed;
	/// <summary>
	/// Wild the owned pet is fighting, kept together with _ownedCombatWildDbId; both are
	/// revalidated each frame in TryGetOwnedCombatWild.
	/// </summary>
	private PetContainer _ownedCombatWild;
	private bool _ownedCombatStanceActive;
	/// <summary>
	/// -1 or +1 for the side of the wild the team stands on; 0 means no side is locked.
	/// </summary>
	private float _ownedCombatLockedSide;
	/// <summary>
	/// Character found for CurrentPlayernameTarget, looked up again only when the name differs from
	/// _cachedCombatTargetName.
	/// </summary>
	private CharacterContainer _cachedCombatTarget;
	private string _cachedCombatTargetName;

	private int Seed;
	/// <summary>
	/// Server creation time; its time-of-day seconds are added to the tick seed so pets spawned at
	/// different times drift apart.
	/// </summary>
	private DateTime CreatedAt;
	public ParticleSystem particleBlood;
	/// <summary>
	/// 0 means unassigned: such a pet sits in s_all but not in s_byDbId, and Find(0) returns null.
	/// Owned pets get a negative id from ApplyOwnedPetData.
	/// </summary>
	public int DBId;
	public string OwnedPetUuid;
	public string OwnerPlayername;
	public GameObject goLifeText;
	public GameObject goLifeBar;
	public GameObject goGhostLifeBar;
	public GameObject goPanelPetInfo;
	public GameObject goTextLevel;
	private int level;
	private int xp;
	private int MaxLife;
	private float CurrentHP;
	/// <summary>
	/// Gray ghost-bar value; it sits at or above CurrentHP during a hit and drains down to it.
	/// </summary>
	private float GhostHP;
	/// <summary>
	/// Name of the player a wild is attacking; null means no aggro. The aggro cache, combat look-at
	/// and owned formation all key on this string.
	/// </summary>
	private string CurrentPlayernameTarget;
	public STCSendInfoRoom_WildPets petData;

	[Header("Combat target")]
	[Tooltip("Assign in Pet prefab — active only while this pet is the combat target.")]
	public GameObject ImageIndicatorTargetted;

	[Header("Owned team")]
	[Tooltip("Assign heart Image in Pet prefab — shown only for owned team pets (not wilds).")]
	public GameObject goHeartOwned;

	private const bool ENABLE_PET_MANAGER_UI = true;
	private UIMapElementActionButton actionButton;
	private bool isInterfacePinned;
	private bool _ownedPetMouseOver;
	/// <summary>
	/// Unscaled time until which the action buttons stay up after the cursor leaves the pet; 0
	/// means the window is closed.
	/// </summary>
	private float _manageHoverStickyUntil;
	/// <summary>
	/// Last button layout shown, compared in RefreshManageActionButton so the button is rebuilt
	/// only when the layout actually changes.
	/// </summary>
	private bool _manageButtonWanted;
	private bool _lastWantManage;
	private bool _lastWantAttack;
	private bool _attackIconApplied;
	private const float MANAGE_HOVER_STICKY_SECONDS = 0.35f;

	private bool isDisappearing;
	private bool isEmergingFromFoliage;
	private const float DEATH_ANIM_POP_DURATION = 0.12f;
	private const float DEATH_ANIM_SHRINK_DURATION = 0.55f;
	private const float NATURAL_DESPAWN_DURATION = 0.4f;
	/// <summary>
	/// A wild sitting at 0 HP for 3 unscaled seconds without a despawn is removed by
	/// TickStuckDeadDespawnWatchdog.
	/// </summary>
	private const float STUCK_DEAD_DESPAWN_SECONDS = 3f;
	private const float FOLIAGE_EMERGE_START_SCALE = 0.12f;
	private const float FOLIAGE_EMERGE_DURATION = 0.45f;

	/// <summary>
	/// Addressables handle of the loaded skin prefab; _hasSkinHandle records whether it must still
	/// be released.
	/// </summary>
	private AsyncOperationHandle<GameObject> _skinHandle;
	private bool _hasSkinHandle;
	private GameObject _skinInstance;
	private bool _skinReady;
	private Coroutine _skinLoadRoutine;

	/// <summary>
	/// Seconds the info panel stays forced up after the local player hits this pet.
	/// </summary>
	public const float TIME_BEFORE_HIDE_PANEL_INFO = 20f;
	private IEnumerator coroutineShowPetInfoTemp;
	/// <summary>
	/// True for 20 seconds after a local hit; keeps the panel up and blocks hover-exit hides.
	/// </summary>
	private bool IsAttackedByMePeriod;
	private IEnumerator coroutineAnimateGhostLifeBar;
	/// <summary>
	/// The ghost bar holds for 0.28 s before it drains over 0.16 s.
	/// </summary>
	private const float GHOST_MIN_VISIBLE_SECONDS = 0.28f;
	private const float GHOST_DRAIN_DURATION_SECONDS = 0.16f;

	private bool isShaking;
	private IEnumerator coroutineShakePet;
	private Vector3 originalPosition;
	/// <summary>
	/// Shake moves x by up to ±0.1 units at 40 rad/s, about 0.16 s per full swing.
	/// </summary>
	private const float SHAKE_INTENSITY = 0.1f;
	private const float SHAKE_SPEED = 40f;

	private Coroutine coroutineHitFlash;
	private const float HIT_FLASH_DURATION = 0.05f;

	private Coroutine coroutineThrowLunge;
	private Transform throwLungeSkin;
	private Vector3 throwLungeSkinOrigin;
	/// <summary>
	/// A throw pushes the skin 0.12 units toward the target, holds it 0.05 s, then tweens it back
	/// over 0.1 s.
	/// </summary>
	private const float THROW_LUNGE_DISTANCE = 0.12f;
	private const float THROW_LUNGE_HOLD = 0.05f;
	private const float THROW_LUNGE_RETURN = 0.1f;

	private GameObject _frozenVfx;
	/// <summary>
	/// Ring texture built once by CreateRingSprite and shared by every pet.
	/// </summary>
	private static Sprite _ringSprite;
	/// <summary>
	/// Renderers and their pre-flash colors captured by IEHitFlash so RestoreHitFlashColors can
	/// undo the tint.
	/// </summary>
	private SpriteRenderer[] hitFlashRenderers;
	private Color[] hitFlashOriginalColors;
	private static Sprite s_petManagerActionSprite;
	private static Sprite s_spinningSwordCached;

	/// <summary>
	/// Registry membership follows the active state, so disabled pets drop out of every static
	/// search.
	/// </summary>
	private void OnEnable()
	{
		RegisterInActiveList();
	}

	private void OnDisable()
	{
		UnregisterFromActiveList();
	}

	private void RegisterInActiveList()
	{
		// Repeated enables do not add duplicates.
		if (_inRegistry) return;
		s_all.Add(this);
		// Pets still at DBId 0 join only the list; SetDBId inserts them into the map once they get
		// an id.
		if (DBId != 0) s_byDbId[DBId] = this;
		_inRegistry = true;
	}

	private void UnregisterFromActiveList()
	{
		if (!_inRegistry) return;
		s_all.Remove(this);
		// Removes the map entry only if it still points here, so another instance that took over
		// the same id is left in place.
		if (DBId != 0 && s_byDbId.TryGetValue(DBId, out var inMap) && inMap == this)
			s_byDbId.Remove(DBId);
		_inRegistry = false;
	}

	/// <summary>
	/// Rebuilds the set of aggroed player names once per frame; code that changes HP or targets
	/// sets s_aggroFrame to -1 to force a rebuild on the next query.
	/// </summary>
	private static void RefreshAggroCacheIfNeeded()
	{
		int frame = Time.frameCount;
		if (frame == s_aggroFrame) return;
		s_aggroFrame = frame;
		s_playersWithWildAggro.Clear();
		for (int i = 0; i < s_all.Count; i++)
		{
			PetContainer o = s_all[i];
			// Only living, non-disappearing wilds count; owned pets and pets with an owner are
			// skipped.
			if (o == null || o.owner != null || !string.IsNullOrEmpty(o.OwnedPetUuid)) continue;
			if (o.CurrentHP <= 0f || o.isDisappearing) continue;
			string t = o.CurrentPlayernameTarget;
			if (t != null) s_playersWithWildAggro.Add(t);
		}
	}

	/// <summary>
	/// Returns the live registry list itself, which enable, disable and DestroyAllActive modify.
	/// </summary>
	public static IReadOnlyList<PetContainer> GetAllActive() => s_all;

	/// <summary>Re-evaluates [Gérer] visibility on every active pet.</summary>
	public static void RefreshAllManageActionButtons()
	{
		// Inactive pets are skipped.
		for (int i = 0; i < s_all.Count; i++)
		{
			PetContainer pet = s_all[i];
			if (pet == null || !pet.gameObject.activeInHierarchy) continue;
			pet.RefreshManageActionButton();
		}
		UIMapElementActionButton.RefreshMobileTouchHud();
	}

	/// <summary>Destroy every spawned PetContainer client-side (movement / re-login snapshot reset).</summary>
	public static void DestroyAllActive()
	{
		// Marks every pet unregistered before clearing, so the OnDisable that runs when Unity
		// later destroys each object returns early instead of touching the emptied collections.
		if (s_all.Count == 0) return;
		var snapshot = s_all.ToArray();
		for (int i = 0; i < snapshot.Length; i++)
		{
			if (snapshot[i] != null) snapshot[i]._inRegistry = false;
		}
		s_all.Clear();
		s_byDbId.Clear();
		// Destroys from the snapshot because s_all has already been cleared.
		for (int i = 0; i < snapshot.Length; i++)
		{
			if (snapshot[i] != null) Destroy(snapshot[i].gameObject);
		}
	}

	void Update()
	{
		// Runs before the shake early return, because a wild at 0 HP is shaking and would
		// otherwise never reach the watchdog.
		TickStuckDeadDespawnWatchdog();

		// Skip movement while a shake is in progress (means the pet is dead/disappearing)
		if (isShaking || isEmergingFromFoliage)
		{
			return;
		}	


		// Keep bottom/[Gérer] chrome in sync while the pet moves under the cursor (between
		// OnMouseEnter and OnMouseExit). No-op when nothing wants it visible.
		if (_manageHoverStickyUntil > 0f || _manageButtonWanted || IsPlayerCombatSelected())
			RefreshManageActionButton();

		bool isOwnedPet = !string.IsNullOrEmpty(OwnedPetUuid);
		// A pet with an owner but no uuid is neither kind and is not moved here.
		bool isWildPet = !isOwnedPet && owner == null;

		if (isOwnedPet)
		{
			UpdateOwnedMovement();
		}
		else if (isWildPet)
		{
			UpdateWildMovement();
		}
		
	}

	/// <summary>
	/// Wild pets can stay at 0 HP when their despawn was never triggered.
	/// After a grace window, run the death despawn.
	/// </summary>
	private void TickStuckDeadDespawnWatchdog()
	{
		// Owned pets, pets with an owner, and pets already disappearing reset the timer and are
		// ignored.
		if (isDisappearing || IsOwnedTeamPet() || !IsWild())
		{
			_zeroHpSinceUnscaled = -1f;
			return;
		}

		if (CurrentHP > 0f)
		{
			_zeroHpSinceUnscaled = -1f;
			return;
		}

		// The first frame at zero HP only records the time; unscaled time keeps pauses and
		// timeScale from stretching the 3 s window.
		if (_zeroHpSinceUnscaled < 0f)
		{
			_zeroHpSinceUnscaled = Time.unscaledTime;
			return;
		}

		// Example: HP reaches 0 at unscaled 10.0 s; the first frame at or after 13.0 s runs the
		// death disappear.
		if (Time.unscaledTime - _zeroHpSinceUnscaled >= STUCK_DEAD_DESPAWN_SECONDS)
			ForceDisappears(fromDeath: true);
	}

	/// <summary>Wild wanderers: move toward the current destination, faster when chasing a distant combat target.</summary>
	private void UpdateWildMovement()
	{
		// Compares squared distances to skip a square root; with minDistanceBeforeStop 0.05 the
		// pet stops once within 0.05 units (squared 0.0025).
		Vector2 destination = nextDestination;
		Vector2 myPos = transform.position;
		float gdx = destination.x - myPos.x;
		float gdy = destination.y - myPos.y;
		bool isMovingTowardDestination = gdx * gdx + gdy * gdy > minDistanceBeforeStop * minDistanceBeforeStop;

		if (isMovingTowardDestination)
		{
			isArrivedNearDestination = false;
			float combatChaseMult = 1f;
			if (CurrentPlayernameTarget != null)
			{
				var combatTarget = GetCachedCombatTarget();
				// With no character found the distance is 0, so the slower combat multiplier
				// applies.
				float distToTarget = combatTarget != null ? Vector2.Distance(myPos, combatTarget.transform.position) : 0f;
				combatChaseMult = distToTarget > COMBAT_CHASE_DISTANCE ? COMBAT_CHASE_SPEED_MULT : COMBAT_MOVE_SPEED_MULT;
			}
			float step = speed * combatChaseMult * Time.deltaTime;
			// Random per-frame jitter of 0.8 to 1.6 times. Example: speed 3, idle, deltaTime 0.016
			// gives a base step of 0.048, so 0.038 to 0.077 units this frame.
			step *= UnityEngine.Random.value * 0.8f + 0.8f;
			transform.position = Vector3.MoveTowards(myPos, destination, step);
		}
		else
		{
			isArrivedNearDestination = true;
		}

		// Combat facing wins even after arrival; idle facing updates only while moving, so a
		// stopped wild keeps its last side.
		if (TryGetWildCombatLookAt(out Vector3 wildCombatLookAt))
		{
			SetSideLookingToPosition(wildCombatLookAt);
		}
		else if (isMovingTowardDestination)
		{
			SetSideLookingToPosition(destination);
		}

		// Clamps after the move so neither the jittered step nor a destination outside the map
		// pushes the pet past the margins.
		transform.position = ClampToMapBounds(transform.position);
	}

	/// <summary>Owned team pets: idle-follow their owner, or take combat formation against the wild fighting the owner.</summary>
	private void UpdateOwnedMovement()
	{
		// A change between fainted and alive clears the wander and rest state so the pet re-chases
		// its new spot.
		bool dead = CurrentHP <= 0f;
		if (dead != _ownedWasDeadForFollow)
		{
			_ownedWasDeadForFollow = dead;
			ResetOwnedIdleFollowState();
		}

		// Called every frame for its side effects as well: it enters or clears the combat stance
		// and drops the combat target when a fainted pet's owner leaves combat.
		Vector2 destination = GetOwnedFollowDestination();
		RefreshOwnedFaintVisual();
		RefreshOwnedCombatHpPanel();

		PetContainer combatWild = null;
		bool hasCombatWild = !dead && TryGetOwnedCombatWild(out combatWild);
		// The stance stays active without a current wild until GetOwnedFollowDestination calls
		// ClearOwnedCombatStance when the owner leaves combat.
		bool inCombatPosition = !dead && (_ownedCombatStanceActive || hasCombatWild);
		float arriveDist = inCombatPosition ? OWNED_COMBAT_ARRIVE_DIST : 0.12f;

		Vector2 myPos = transform.position;
		float gdx = destination.x - myPos.x;
		float gdy = destination.y - myPos.y;
		bool isMovingTowardDestination = gdx * gdx + gdy * gdy > arriveDist * arriveDist;

		// With an owner outside combat, TickOwnedIdleFollow moves the pet by itself and the
		// destination above is not used for movement.
		if (owner != null && !inCombatPosition)
		{
			TickOwnedIdleFollow();
		}
		else if (isMovingTowardDestination)
		{
			isArrivedNearDestination = false;
			float step = speed * OWNED_COMBAT_MOVE_SPEED_MULT * Time.deltaTime;
			transform.position = Vector3.MoveTowards(myPos, destination, step);
		}
		else
		{
			isArrivedNearDestination = true;
			// On arrival in combat the pet snaps exactly onto its formation slot.
			if (inCombatPosition)
				transform.position = destination;
		}

		if (TryGetOwnedCombatLookAt(out Vector3 combatLookAt))
		{
			SetSideLookingToPosition(combatLookAt);
		}
		else if (owner != null && !inCombatPosition)
		{
			// A horizontal speed above 0.04 units/s sets facing; below that the pet faces its
			// wander point, then the owner.
			if (Mathf.Abs(_ownedFollowVelocity.x) > 0.04f)
				SetSideLookingToPosition((Vector2)transform.position + new Vector2(_ownedFollowVelocity.x, 0f));
			else if (_ownedIdleNearHome && (_ownedWanderDest - (Vector2)transform.position).sqrMagnitude > 0.01f)
				SetSideLookingToPosition(_ownedWanderDest);
			else
				SetSideLookingToPosition(owner.transform.position);
		}
		else if (isMovingTowardDestination)
		{
			SetSideLookingToPosition(destination);
		}

		// Combat formation positions are not clamped, so slots beside a wild near the edge may lie
		// outside the map margins.
		if (!inCombatPosition)
			transform.position = ClampToMapBounds(transform.position);
	}

	/// <summary>
	/// Looks the character up again only when the target name changes; SetCurrentPlayernameTarget
	/// clears the cache, and FacePlayerByName fills it directly. A null lookup stays cached until
	/// the name changes.
	/// </summary>
	private CharacterContainer GetCachedCombatTarget()
	{
		string name = CurrentPlayernameTarget;
		if (name != _cachedCombatTargetName)
		{
			_cachedCombatTargetName = name;
			_cachedCombatTarget = string.IsNullOrEmpty(name) ? null : CharacterContainer.Find(name);
		}
		return _cachedCombatTarget;
	}

	/// <summary>
	/// Wild mascots always aim at the aggro player's team pet (combat line / facing), not the bare character model.
	/// </summary>
	private bool TryGetWildCombatLookAt(out Vector3 lookAt)
	{
		lookAt = default;
		if (string.IsNullOrEmpty(CurrentPlayernameTarget))
			return false;

		PetContainer visiblePet = FindFirstLivingTeamPetOfPlayer(CurrentPlayernameTarget);
		if (visiblePet != null)
		{
			lookAt = visiblePet.transform.position;
			return true;
		}

		CharacterContainer target = GetCachedCombatTarget();
		if (target != null)
		{
			lookAt = target.transform.position;
			return true;
		}

		return false;
	}

	/// <summary>First living owned team pet in active registry (slot order when multiple).</summary>
	private static PetContainer FindFirstLivingTeamPetOfPlayer(string playername)
	{
		if (string.IsNullOrEmpty(playername))
			return null;

		PetContainer best = null;
		int bestSlot = int.MaxValue;
		for (int i = 0; i < s_all.Count; i++)
		{
			PetContainer o = s_all[i];
			if (o == null || string.IsNullOrEmpty(o.OwnedPetUuid)) continue;
			if (o.CurrentHP <= 0f || o.isDisappearing) continue;
			// A pet matches through its stored OwnerPlayername or through its owner character's
			// ownerUsername.
			if (o.OwnerPlayername != playername && (o.owner == null || o.owner.ownerUsername != playername))
				continue;

			int slot = o.GetOwnedTeamSlotIndex();
			if (slot < bestSlot)
			{
				bestSlot = slot;
				best = o;
			}
		}
		return best;
	}

	/// <summary>Owned pet in combat faces the wild it is fighting.</summary>
	private bool TryGetOwnedCombatLookAt(out Vector3 lookAt)
	{
		lookAt = default;
		PetContainer wild;
		if (!TryGetOwnedCombatWild(out wild) || wild == null)
			return false;

		lookAt = wild.transform.position;
		return true;
	}

	/// <summary>
	/// check if it's left side of the screen
	/// </summary>
	/// <returns></returns>
	public bool IsLeftSide()
	{
		// A negative x scale on the skin means it is mirrored to face left; with no skin the pet
		// counts as facing right.
		if (skinManager == null) return false;

		if (skinManager.transform.localScale.x < 0)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Flip the pet so it looks toward the destination
	/// </summary>
	/// <param name="currentLoopDestination"></param>
	/// <returns></returns>
	private void SetSideLookingToPosition(Vector3 currentLoopDestination)
	{
		// Keeps the scale magnitude and sets only its sign; a point at the same x counts as to the
		// right. It skips the write when the sign already matches.
		if (skinManager == null)
			return;

		Vector3 scale = skinManager.transform.localScale;
		float absX = scale.x < 0 ? -scale.x : scale.x;
		float desiredX = currentLoopDestination.x < transform.position.x ? -absX : absX;
		if (scale.x == desiredX)
			return;

		scale.x = desiredX;
		skinManager.transform.localScale = scale;
	}

	/// <summary>
	/// Moves the map entry from the old id to the new one, touching the map only while registered;
	/// also renames the GameObject and resets the skin's layer order from the id.
	/// </summary>
	internal void SetDBId(int dbId)
	{
		if (_inRegistry && DBId != 0 && DBId != dbId && s_byDbId.TryGetValue(DBId, out var existingOld) && existingOld == this)
			s_byDbId.Remove(DBId);
		DBId = dbId;
		if (_inRegistry && dbId != 0) s_byDbId[dbId] = this;
		if (skinManager != null)
			skinManager.SetGlobalLayer(dbId);
		gameObject.name = string.Format("pet__dbId_{0}__", dbId);
	}

	/// <summary>
	/// 0 is the unassigned id and always yields null.
	/// </summary>
	public static PetContainer Find(int DbId)
	{
		if (DbId == 0) return null;
		return s_byDbId.TryGetValue(DbId, out var pc) ? pc : null;
	}

	/// <summary>
	/// check if this wild pet is targeting the given player
	/// </summary>
	/// <param name="playername"></param>
	/// <returns></returns>
	public bool IsTargetingPlayer(string playername)
	{
		// True only for wilds; owned pets and pets with an owner never report a target here.
		return IsWild() && CurrentPlayernameTarget == playername;
	}

	/// <summary>
	/// True when this wild pet is aggroed onto a character and should show the combat ⚔︎ icon
	/// (active fight). Owned team pets return false.
	/// </summary>
	public bool IsInWildCombat => IsWild() && !string.IsNullOrEmpty(CurrentPlayernameTarget);

	/// <summary>
	/// True when this mascot has been (or was recently) attacked by the local player.
	/// Keeps the level display visible after aggro (CurrentPlayernameTarget) ends.
	/// </summary>
	public bool WasRecentlyAttackedByMe => IsAttackedByMePeriod;

	/// <summary>check if one of this character is being targeted by a wild pet</summary>
	public static bool IsAnyWildPetTargeting(string playername)
	{
		// Uses the once-per-frame aggro cache instead of scanning every pet.
		if (string.IsNullOrEmpty(playername)) return false;
		RefreshAggroCacheIfNeeded();
		return s_playersWithWildAggro.Contains(playername);
	}

	/// <summary>
	/// Seed of this wild pet — used to derive a stable appearance-skin preset
	/// for the opposing wizard in combat (so monkeys aren't all green).
	/// </summary>
	public int GetCombatSeed() => Seed;

	/// <summary>Last known position of a pet that disappeared.</summary>
	public static bool TryGetLastDeathPosition(int dbId, out Vector3 position) =>
		lastDeathPositions.TryGetValue(dbId, out position);

	public static void ClearDeathPositions() => lastDeathPositions.Clear();

	/// <summary>
	/// Runs after Awake on the first frame; setup coroutines may already have run by now.
	/// </summary>
	void Start()
	{
		goPanelPetInfo.SetActive(false);
		
		if (ImageIndicatorTargetted != null)
			ImageIndicatorTargetted.SetActive(false);

		RefreshOwnedHeartVisibility();

		particleBlood.Stop();

		// Pets emerging from foliage start at 0.12 scale and grow in IEEmergeFromFoliage; others
		// pop from half size to full over 0.2 s.
		if (isEmergingFromFoliage)
		{
			transform.localScale = Vector3.one * FOLIAGE_EMERGE_START_SCALE;
		}
		else
		{
			transform.localScale = new Vector2(0.5f, 0.5f);
			LeanTween.scale(gameObject, new Vector2(1, 1), TIME_BEFORE_FULL_SIZE_WHEN_APPEARS);
		}

		// If the skin finished loading before Start, sorting layers are applied now.
		if (_skinReady)
			SetupSkin();
	}

	void OnDestroy()
	{
		// Releases the Addressables handle so the skin asset's reference count drops.
		ReleaseSkinHandle();
	}

	/// <summary>The little health bar (red/green), immediate — tracks actual server-confirmed HP.</summary>
	private void SetLifeBar(float ratio)
	{
		// Fill amount is an HP ratio from 0 to 1.
		this.goLifeBar.GetComponentInChildren<UnityEngine.UI.Image>().fillAmount = ratio;
	}

	/// <summary>Ghost (gray) HP bar for the predicted/forecast HP — snaps to server-confirmed HP.</summary>
	private void SetServerConfirmedLifeBar(float ratio)
	{
		if (goGhostLifeBar != null)
			goGhostLifeBar.GetComponentInChildren<UnityEngine.UI.Image>().fillAmount = ratio;
	}

	/// <summary>
	/// Animate the gray ghost HP bar down to match the server-confirmed HP.
	/// Called after the hit has landed so the ghost trail visually follows the hit.
	/// </summary>
	private IEnumerator IEAnimateGhostLifeBarToTarget(float targetHP)
	{
		float startGhost = GhostHP;
		float targetRatio = targetHP / MaxLife;

		float holdUntil = Time.unscaledTime + GHOST_MIN_VISIBLE_SECONDS;
		while (Time.unscaledTime < holdUntil && GhostHP > targetHP + 0.01f)
		{
			SetServerConfirmedLifeBar(GhostHP / MaxLife);
			yield return null;
		}

		float drainStart = Time.unscaledTime;
		float drainDur = Mathf.Max(0.05f, GHOST_DRAIN_DURATION_SECONDS);
		while (GhostHP > targetHP + 0.01f)
		{
			float t = Mathf.Clamp01((Time.unscaledTime - drainStart) / drainDur);
			GhostHP = Mathf.Lerp(startGhost, targetHP, t);
			SetServerConfirmedLifeBar(GhostHP / MaxLife);
			if (t >= 1f) break;
			yield return null;
		}

		// The final write lands exactly on the target whichever loop exit was taken.
		GhostHP = targetHP;
		SetServerConfirmedLifeBar(targetRatio);
		// Clearing the field lets callers see that no animation is running.
		coroutineAnimateGhostLifeBar = null;
	}

	/// <summary>
	/// Moves every sprite onto the pets sorting layer except those on the behind-players layer,
	/// then gives each pet a random order within that layer.
	/// </summary>
	void SetupSkin()
	{
		if (skinManager == null)
			skinManager = GetComponentInChildren<SkinManager>();

		if (skinManager == null)
			return;

		foreach (var item in GetComponentsInChildren<SpriteRenderer>())
		{
			if(item.sortingLayerName != CommonSettings.LAYER_BEHIND_PLAYERS)
				item.sortingLayerName = CommonSettings.LAYER_PETS;
		}

		skinManager.SetGlobalLayer(UnityEngine.Random.Range(CommonSettings.MIN_ORDER_IN_LAYER, CommonSettings.MAX_ORDER_IN_LAYER));
	}

	/// <summary>
	/// Hit feedback shake at the PetContainer root (skin stays on body, behind HUD UI).
	/// </summary>
	private IEnumerator IEShakePet()
	{
		// The stored x is what StopShaking puts back when the shake is cut short.
		originalPosition = transform.position;
		isShaking = true;

		// Stop wandering while the shake plays.
		isAutoMoving = false;
		
		float shakeTime = 0f;
		// Shake around the pet's own center; the death animation pops the size afterward.
		float baseX = transform.position.x;
		
		// Runs until StopShaking clears isShaking; Update skips movement meanwhile, so this
		// coroutine owns the position.
		while (isShaking)
		{
			shakeTime += Time.deltaTime;
			float shakeOffset = Mathf.Sin(shakeTime * SHAKE_SPEED) * SHAKE_INTENSITY;
			transform.position = new Vector3(baseX + shakeOffset, transform.position.y, transform.position.z);
			yield return null;
		}

		// Puts x back on the center after a normal loop exit; y keeps whatever it is.
		transform.position = new Vector3(baseX, transform.position.y, transform.position.z);
		
	}

	private void StartShaking()
	{
		// With the ScreenShake setting off, isShaking stays false, so Update keeps moving a dead
		// pet and the death animation plays without a shake.
		if (!GameSettings.ScreenShake) return;
		if (!isShaking)
		{
			// Stops a leftover coroutine before starting a new one so two shakes never fight over
			// the position.
			if (coroutineShakePet != null)
				StopCoroutine(coroutineShakePet);
			coroutineShakePet = IEShakePet();
			StartCoroutine(coroutineShakePet);
		}
	}

	/// <summary>
	/// Restores x to where the shake began.
	/// </summary>
	private void StopShaking()
	{
		if (isShaking)
		{
			isShaking = false;
			if (coroutineShakePet != null)
			{
				StopCoroutine(coroutineShakePet);
				coroutineShakePet = null;
			}
			// Reset position to original
			if (originalPosition != Vector3.zero)
			{
				transform.position = new Vector3(originalPosition.x, transform.position.y, transform.position.z);
			}
		}
	}

	/// <summary>
	/// Resets follow state so the pet does not keep rest points taken relative to a previous owner.
	/// </summary>
	public void SetOwner(CharacterContainer character)
	{
		owner = character;
		ResetOwnedIdleFollowState();
	}

	/// <summary>
	/// A pet with an owner but no uuid is neither wild nor an owned team pet.
	/// </summary>
	public bool IsWild()
	{
		return owner == null && string.IsNullOrEmpty(OwnedPetUuid);
	}

	public bool IsOwnedTeamPet()
	{
		return !string.IsNullOrEmpty(OwnedPetUuid);
	}

	/// <summary>Red heart on active team pets only — place under Pet/skin, hidden on wild mascots.</summary>
	private void RefreshOwnedHeartVisibility()
	{
		if (goHeartOwned == null)
			return;
		goHeartOwned.SetActive(IsOwnedTeamPet());
	}

	/// <summary>
	/// Race name for animator/particle helpers (owned pets have no petData).
	/// </summary>
	public string GetRaceName()
	{
		if (petData != null && !string.IsNullOrEmpty(petData.Race))
			return petData.Race;
		if (!string.IsNullOrEmpty(OwnedPetUuid) && OwnedPetsManager.Instance != null)
		{
			var p = OwnedPetsManager.Instance.Find(OwnedPetUuid);
			if (p != null && !string.IsNullOrEmpty(p.race))
				return p.race;
		}
		return "Ratonon";
	}

	/// <summary>
	/// Also updates combat state: a fainted pet leaves its stance, a live pet in combat enters one,
	/// and out of combat the stance is cleared.
	/// </summary>
	private Vector2 GetOwnedFollowDestination()
	{
		if (owner == null)
			return transform.position;

		// Fainted companions wait at home until the battle ends and HP regenerates.
		if (IsDead())
		{
			if (_ownedCombatStanceActive)
			{
				_ownedCombatStanceActive = false;
				_ownedCombatLockedSide = 0f;
			}

			// While the fight goes on, the combat target is kept so the pet can rejoin it after it
			// revives.
			if (!IsOwnerInWildCombat())
			{
				_ownedCombatWildDbId = -1;
				_ownedCombatWild = null;
			}

			return GetOwnedIdleFollowDestination();
		}

		if (IsOwnerInWildCombat())
		{
			PetContainer wild;
			if (TryGetOwnedCombatWild(out wild))
			{
				EnterOwnedCombatStanceIfNeeded(wild);
				return GetOwnedCombatFormationPosition(wild);
			}
			// Owner in combat but no valid wild found: the pet stays where it is.
			return transform.position;
		}

		ClearOwnedCombatStance();
		return GetOwnedIdleFollowDestination();
	}

	/// <summary>
	/// The slot's pet point on the owner wins; without it slot 0 or below sits up-left and any
	/// other slot up-right. Example: owner at (10, 2), slot 1, no anchor gives (10.55, 2.85), then
	/// map clamping.
	/// </summary>
	private Vector2 GetOwnedIdleHomePosition()
	{
		if (owner == null)
			return transform.position;

		if (IsDead())
			return GetOwnedFaintRestPosition();

		int slot = GetOwnedTeamSlotIndex();
		Transform anchor = owner.GetPetPoint(slot);
		if (anchor != null)
			return ClampToMapBounds((Vector2)anchor.position);

		Vector2 offset = slot <= 0 ? OWNED_IDLE_SLOT_OFFSETS_FALLBACK[0] : OWNED_IDLE_SLOT_OFFSETS_FALLBACK[1];
		return ClampToMapBounds((Vector2)owner.transform.position + offset);
	}

	/// <summary>
	/// Fainted pets rest slightly below the owner: slot 0 or below 0.28 units left, others 0.28
	/// right, both 0.38 down.
	/// </summary>
	private Vector2 GetOwnedFaintRestPosition()
	{
		Vector2 offset = GetOwnedTeamSlotIndex() <= 0 ? OWNED_FAINT_SLOT_OFFSETS[0] : OWNED_FAINT_SLOT_OFFSETS[1];
		return ClampToMapBounds((Vector2)owner.transform.position + offset);
	}

	/// <summary>Legacy alias — idle destination is now the path-pet parking spot (1:1 with team order).</summary>
	private Vector2 GetOwnedIdleFollowDestination() => GetOwnedIdleHomePosition();

	/// <summary>
	/// Clearing the rest-init flag makes the next idle tick record the owner's position afresh.
	/// </summary>
	private void ResetOwnedIdleFollowState()
	{
		_ownedIdleNearHome = false;
		_ownedIdleOwnerRestInit = false;
		_ownedFollowVelocity = Vector2.zero;
		_ownedNextWanderAt = 0f;
		_ownedWanderOffset = Vector2.zero;
		_ownedWanderDest = Vector2.zero;
	}

	/// <summary>
	/// Deterministic pick from seed, DBId and a counter: an angle over the full circle, a radius up
	/// to 0.35, and a vertical component scaled by 0.65, so points fill an ellipse 0.35 wide and
	/// about 0.23 tall. The next pick comes 1.6 to 3.2 seconds later.
	/// </summary>
	private void PickOwnedWanderOffset()
	{
		_ownedWanderPickSeed++;
		int seed = Seed + DBId + _ownedWanderPickSeed * 7919 + 33001;
		float angle = DeterministicRandom(seed) * Mathf.PI * 2f;
		float dist = DeterministicRandom(seed + 1) * OWNED_WANDER_RADIUS;
		_ownedWanderOffset = new Vector2(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist * 0.65f);
		float interval = OWNED_WANDER_INTERVAL_MIN
			+ DeterministicRandom(seed + 2) * (OWNED_WANDER_INTERVAL_MAX - OWNED_WANDER_INTERVAL_MIN);
		_ownedNextWanderAt = Time.time + interval;
	}

	/// <summary>Each pet trails its owner (slot parking) with its own catch-up speed + wander — not a shared formation spot.</summary>
	private void TickOwnedIdleFollow()
	{
		Vector2 ownerPos = owner.transform.position;
		Vector2 homePos = GetOwnedIdleHomePosition();

		if (!_ownedIdleOwnerRestInit)
		{
			_ownedIdleOwnerRestPos = ownerPos;
			_ownedIdleOwnerRestInit = true;
		}

		Vector2 ownerMoved = ownerPos - _ownedIdleOwnerRestPos;
		// Owner moved more than 0.18 units: drop the settled state, rest at the new owner
		// position, and make the next wander pick immediate.
		if (ownerMoved.sqrMagnitude > OWNED_OWNER_MOVE_THRESHOLD * OWNED_OWNER_MOVE_THRESHOLD)
		{
			_ownedIdleNearHome = false;
			_ownedIdleOwnerRestPos = ownerPos;
			_ownedFollowVelocity = Vector2.zero;
			_ownedNextWanderAt = 0f;
		}

		Vector2 mePos = transform.position;
		float gdx = homePos.x - mePos.x;
		float gdy = homePos.y - mePos.y;
		float distSq = gdx * gdx + gdy * gdy;

		// Drifting more than 2.4 units from home while settled switches back to chasing.
		if (_ownedIdleNearHome && distSq > 2.4f * 2.4f)
			_ownedIdleNearHome = false;

		if (!_ownedIdleNearHome)
		{
			float dist = Mathf.Sqrt(distSq);
			float chaseMult;
			// Example: 3 units away gives 1.35x; 1.5 gives 1x; 0.5 gives Lerp(0.28, 1, 0.5) =
			// 0.64x.
			if (dist > OWNED_FOLLOW_CATCHUP_DIST)
				chaseMult = 1.35f;
			else if (dist > OWNED_FOLLOW_SLOW_RADIUS)
				chaseMult = 1f;
			else
			{
				float t = dist / OWNED_FOLLOW_SLOW_RADIUS;
				chaseMult = Mathf.Lerp(OWNED_FOLLOW_NEAR_SPEED_MULT, 1f, t);
			}

			// Arrival within 0.06 units settles the pet; a fainted pet gets an infinite
			// next-wander time so it does not wander.
			if (dist <= OWNED_FOLLOW_ARRIVE_DIST)
			{
				_ownedIdleNearHome = true;
				_ownedIdleOwnerRestPos = ownerPos;
				_ownedWanderOffset = Vector2.zero;
				_ownedWanderDest = homePos;
				_ownedNextWanderAt = IsDead() ? float.PositiveInfinity : Time.time + 0.8f;
				_ownedFollowVelocity = Vector2.zero;
				isArrivedNearDestination = true;
				return;
			}

			float followStep = speed * chaseMult * Time.deltaTime;
			Vector2 nextPos = Vector2.MoveTowards(mePos, homePos, followStep);
			// Velocity is the step divided by the frame time, floored at 0.0001 s so a zero
			// deltaTime cannot divide by zero.
			_ownedFollowVelocity = (nextPos - mePos) / Mathf.Max(Time.deltaTime, 0.0001f);
			transform.position = nextPos;
			_ownedWanderDest = homePos;
			isArrivedNearDestination = false;
			return;
		}

		// A settled fainted pet creeps at 0.28x onto its rest spot and then stays on it.
		if (IsDead())
		{
			float faintDist = Vector2.Distance(mePos, homePos);
			if (faintDist <= OWNED_FOLLOW_ARRIVE_DIST)
			{
				transform.position = homePos;
				_ownedFollowVelocity = Vector2.zero;
				_ownedWanderDest = homePos;
				isArrivedNearDestination = true;
				return;
			}

			float faintStep = speed * OWNED_FOLLOW_NEAR_SPEED_MULT * Time.deltaTime;
			Vector2 faintPos = Vector2.MoveTowards(mePos, homePos, faintStep);
			_ownedFollowVelocity = (faintPos - mePos) / Mathf.Max(Time.deltaTime, 0.0001f);
			transform.position = faintPos;
			_ownedWanderDest = homePos;
			isArrivedNearDestination = false;
			return;
		}

		// Picks a new wander offset once its timer has run out.
		if (Time.time >= _ownedNextWanderAt)
			PickOwnedWanderOffset();

		// The wander point is clamped to the map; the slot spot itself was clamped in
		// GetOwnedIdleHomePosition.
		Vector2 wanderPos = ClampToMapBounds(homePos + _ownedWanderOffset);
		_ownedWanderDest = wanderPos;
		float wx = wanderPos.x - mePos.x;
		float wy = wanderPos.y - mePos.y;
		float wanderDist = Mathf.Sqrt(wx * wx + wy * wy);

		if (wanderDist <= OWNED_FOLLOW_ARRIVE_DIST)
		{
			_ownedFollowVelocity = Vector2.zero;
			isArrivedNearDestination = true;
			return;
		}

		// Within 0.45 units of the wander point speed eases from 0.55x toward 0.28x. Example: 0.2
		// units away gives 0.28 + 0.27 × 0.444, about 0.40x.
		float wanderMult = wanderDist < 0.45f
			? Mathf.Lerp(OWNED_FOLLOW_NEAR_SPEED_MULT, OWNED_WANDER_MOVE_SPEED_MULT, wanderDist / 0.45f)
			: OWNED_WANDER_MOVE_SPEED_MULT;
		float wanderStep = speed * wanderMult * Time.deltaTime;
		Vector2 nextWander = Vector2.MoveTowards(mePos, wanderPos, wanderStep);
		_ownedFollowVelocity = (nextWander - mePos) / Mathf.Max(Time.deltaTime, 0.0001f);
		transform.position = nextWander;
		isArrivedNearDestination = false;
	}

	/// <summary>
	/// Owned, alive and with the owner in wild combat; any other case lets hover, pin or hit rules
	/// decide.
	/// </summary>
	private bool ShouldShowOwnedCombatHpPanel()
	{
		if (!IsOwnedTeamPet() || IsDead() || CurrentHP <= 0f)
			return false;
		return IsOwnerInWildCombat();
	}

	/// <summary>
	/// Hides the panel only when no pin, recent local hit, or hover is keeping it up.
	/// </summary>
	private void RefreshOwnedCombatHpPanel()
	{
		if (string.IsNullOrEmpty(OwnedPetUuid) || goPanelPetInfo == null)
			return;

		if (ShouldShowOwnedCombatHpPanel())
		{
			if (!goPanelPetInfo.activeSelf)
				goPanelPetInfo.SetActive(true);
		}
		else if (!isInterfacePinned && !IsAttackedByMePeriod && !_ownedPetMouseOver && goPanelPetInfo.activeSelf)
		{
			goPanelPetInfo.SetActive(false);
		}
	}

	/// <summary>
	/// Runs once per stance. The side is copied from any teammate already in stance so the whole
	/// team stands on one side of the wild; otherwise the team takes the owner's side, for example
	/// owner to the right of the wild gives +1.
	/// </summary>
	private void EnterOwnedCombatStanceIfNeeded(PetContainer wild)
	{
		if (_ownedCombatStanceActive)
			return;
		_ownedCombatStanceActive = true;
		_ownedCombatWild = wild;
		RefreshOwnedCombatHpPanel();
		Vector2 enemyPos = wild.transform.position;
		// The fallback owner position one unit left of the enemy is used only when there is no
		// owner.
		Vector2 ownerPos = owner != null ? (Vector2)owner.transform.position : enemyPos + Vector2.left;
		float locked = 0f;
		if (owner != null)
		{
			for (int i = 0; i < s_all.Count; i++)
			{
				PetContainer mate = s_all[i];
				if (mate == null || mate == this) continue;
				if (string.IsNullOrEmpty(mate.OwnedPetUuid)) continue;
				if (mate.owner != owner) continue;
				if (!mate._ownedCombatStanceActive) continue;
				if (Mathf.Abs(mate._ownedCombatLockedSide) > 0.01f)
				{
					locked = mate._ownedCombatLockedSide;
					break;
				}
			}
		}

		if (Mathf.Abs(locked) > 0.01f)
		{
			_ownedCombatLockedSide = locked;
		}
		else
		{
			float dx = ownerPos.x - enemyPos.x;
			float side = Mathf.Sign(dx);
			if (Mathf.Abs(side) < 0.01f)
				side = -1f;
			_ownedCombatLockedSide = side;
		}

		// Storing the id lets TryGetOwnedCombatWild find the wild again by id if the cached
		// reference is dropped.
		_ownedCombatWildDbId = wild.DBId;
	}

	/// <summary>
	/// The early return when nothing is set matters because this runs every idle frame; otherwise
	/// ResetOwnedIdleFollowState would wipe the follow state each frame.
	/// </summary>
	private void ClearOwnedCombatStance()
	{
		if (!_ownedCombatStanceActive && _ownedCombatWildDbId < 0 && _ownedCombatWild == null)
			return;
		_ownedCombatStanceActive = false;
		_ownedCombatLockedSide = 0f;
		_ownedCombatWildDbId = -1;
		_ownedCombatWild = null;
		ResetOwnedIdleFollowState();
		RefreshOwnedCombatHpPanel();
	}

	/// <summary>
	/// Slot order: the value cached from ApplyOwnedPetData, then the owned-pets manager record,
	/// then 0.
	/// </summary>
	private int GetOwnedTeamSlotIndex()
	{
		if (_ownedTeamSlot >= 0)
			return _ownedTeamSlot;
		if (!string.IsNullOrEmpty(OwnedPetUuid) && OwnedPetsManager.Instance != null)
		{
			var p = OwnedPetsManager.Instance.Find(OwnedPetUuid);
			if (p != null && p.team_slot >= 0)
				return p.team_slot;
		}
		return 0;
	}

	/// <summary>
	/// x = wild x + side × 2.05; y = owner y + 0.85 + stack offset, centered on the living pet
	/// count. Example: 3 living pets gives slot 0 at -1.05, slot 1 at 0, slot 2 at +1.05. A single
	/// pet has offset 0.
	/// </summary>
	private Vector2 GetOwnedCombatFormationPosition(PetContainer wild)
	{
		Vector2 enemyPos = wild.transform.position;
		float side = _ownedCombatLockedSide;
		if (Mathf.Abs(side) < 0.01f)
			side = -1f;
		int slot = GetOwnedTeamSlotIndex();
		int stackBase = CountLivingTeamPetsForFormation();
		float stackOffset = stackBase <= 1
			? 0f
			: (slot - (stackBase - 1) * 0.5f) * OWNED_COMBAT_STACK_SPACING;

		float x = enemyPos.x + side * OWNED_COMBAT_STANDOFF_X;
		float ownerY = owner != null
			? owner.transform.position.y
			: enemyPos.y - 0.13f;
		float y = ownerY + OWNED_COMBAT_ABOVE_PLAYER_Y + stackOffset;
		return new Vector2(x, y);
	}

	/// <summary>
	/// Counts living owned pets of the same owner, this pet included if alive, with a minimum of 1
	/// so the stack math has a base.
	/// </summary>
	private int CountLivingTeamPetsForFormation()
	{
		if (owner == null)
			return 1;
		int n = 0;
		for (int i = 0; i < s_all.Count; i++)
		{
			PetContainer mate = s_all[i];
			if (mate == null) continue;
			if (mate.owner != owner) continue;
			if (string.IsNullOrEmpty(mate.OwnedPetUuid)) continue;
			if (mate.CurrentHP <= 0f) continue;
			n++;
		}
		return Mathf.Max(1, n);
	}

	/// <summary>Aggroed mascot that is battling the pet's own wizard.</summary>
	private bool TryGetOwnedCombatWild(out PetContainer wild)
	{
		wild = null;
		if (string.IsNullOrEmpty(OwnedPetUuid) || owner == null)
			return false;

		if (!IsOwnerInWildCombat())
			return false;

		string pn = owner.ownerUsername;

		if (_ownedCombatWild != null)
		{
			if (_ownedCombatWild.owner == null && string.IsNullOrEmpty(_ownedCombatWild.OwnedPetUuid)
				&& _ownedCombatWild.CurrentHP > 0f && !_ownedCombatWild.isDisappearing
				&& _ownedCombatWild.CurrentPlayernameTarget == pn)
			{
				wild = _ownedCombatWild;
				return true;
			}
			// The cached wild no longer qualifies, so both caches are dropped before the fallbacks
			// run.
			_ownedCombatWild = null;
			_ownedCombatWildDbId = -1;
		}

		if (_ownedCombatWildDbId >= 0)
		{
			wild = PetContainer.Find(_ownedCombatWildDbId);
			if (wild != null && wild.owner == null && string.IsNullOrEmpty(wild.OwnedPetUuid)
				&& wild.CurrentHP > 0f && !wild.isDisappearing && wild.CurrentPlayernameTarget == pn)
			{
				_ownedCombatWild = wild;
				return true;
			}
			_ownedCombatWildDbId = -1;
		}

		float best = float.MaxValue;
		Vector2 pos = transform.position;
		for (int i = 0; i < s_all.Count; i++)
		{
			var o = s_all[i];
			if (o == null || o.owner != null || !string.IsNullOrEmpty(o.OwnedPetUuid)) continue;
			if (o.CurrentHP <= 0f || o.isDisappearing) continue;
			if (o.CurrentPlayernameTarget != pn) continue;

			Vector2 d = (Vector2)o.transform.position - pos;
			float dist = d.x * d.x + d.y * d.y;
			if (dist < best)
			{
				best = dist;
				wild = o;
			}
		}

		// The nearest match becomes the new cached target.
		if (wild != null)
		{
			_ownedCombatWildDbId = wild.DBId;
			_ownedCombatWild = wild;
			return true;
		}
		return false;
	}

	/// <summary>
	/// True when any living wild targets the owner's username, checked through the per-frame aggro
	/// cache.
	/// </summary>
	private bool IsOwnerInWildCombat()
	{
		if (owner == null || string.IsNullOrEmpty(owner.ownerUsername))
			return false;
		RefreshAggroCacheIfNeeded();
		return s_playersWithWildAggro.Contains(owner.ownerUsername);
	}

	/// <summary>
	/// Fainted owned pets are drawn at half alpha; alpha returns to 1 on revive.
	/// </summary>
	private void RefreshOwnedFaintVisual()
	{
		if (!IsOwnedTeamPet())
			return;
		bool fainted = IsDead();
		if (fainted == _ownedFaintVisualActive)
			return;
		_ownedFaintVisualActive = fainted;
		ApplyOwnedSkinAlpha(fainted ? OWNED_FAINT_ALPHA : 1f);
	}

	private void ApplyOwnedSkinAlpha(float alpha)
	{
		// Includes inactive renderers and overwrites every alpha, shadows included.
		SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] == null) continue;
			Color c = renderers[i].color;
			c.a = alpha;
			renderers[i].color = c;
		}
	}
	

	/// <summary>
	/// Max life and level both come from GameFormula applied to XP; current HP is left unchanged.
	/// </summary>
	public void SetXPAndAutoCalculateLifeAndLevel(int pXP)
	{
		xp = pXP;
		SetMaxLife(GameFormula.GetPetLifeFromXP(xp));
		SetLevel(GameFormula.GetLevelFromXP(xp));
	}

	private void SetLevel(int lvl)
	{
		level = lvl;
		SetLabelText(goTextLevel, level.ToString(), false);
	}

	public void SetInitialPosition(Vector2 v)
    {
		// The raw value stays the wander anchor while the pet itself is placed at the clamped
		// point.
		initialPosition = v;

		// Ensure the pet never starts outside the playable map bounds
		Vector2 clampedStart = ClampToMapBounds(v);
		nextDestination = clampedStart;
		transform.position = clampedStart;
    }

	public void SetDestination(Vector2 v)
	{
		nextDestination = v;
    }

	public void StartAutoMoving()
    {
		// Owned pets only set the flag because Update moves them; wilds also start the IEAutoMove
		// loop.
		if (!string.IsNullOrEmpty(OwnedPetUuid))
		{
			isAutoMoving = true;
			return;
		}
		isAutoMoving = true;

		StartCoroutine(IEAutoMove());
	}

	public CharacterContainer GetPlayerTarget()
	{
		return GetCachedCombatTarget();
	}

	/// <summary>Stable [0..1) hash — same inputs on every client so hover tracks replay ticks.</summary>
	private float DeterministicRandom(int seed)
	{
		seed = (seed << 13) ^ seed;
		seed = seed * 1103515245 + 12345;
		return (float)(seed & 0x7fffffff) / (float)int.MaxValue;
	}

	/// <summary>
	/// Probe only PetGround + Blocker (not Player or CombatHurt — overlays cause skyscraper hover).
	/// </summary>
	private bool TryGetGroundYBelow(float x, float fromY, out float groundY)
	{
		float yStart = fromY + GROUND_PROBE_UP;
		int n = Physics2D.RaycastNonAlloc(
			new Vector2(x, yStart),
			Vector2.down,
			s_groundHits,
			GROUND_RAY_MAX_DIST,
			PetGroundMask);

		const float surfaceSlack = 1.25f;
		float bestY = float.NegativeInfinity;
		bool found = false;
		for (int i = 0; i < n; i++)
		{
			float y = s_groundHits[i].point.y;
			if (y > fromY + surfaceSlack) continue;
			if (y > bestY)
			{
				bestY = y;
				found = true;
			}
		}

		if (found)
		{
			groundY = bestY;
			return true;
		}

		// Fallback when pet is already below collider (stuck in terrain): nearest hit ignoring slack.
		int n2 = Physics2D.RaycastNonAlloc(
			new Vector2(x, CommonSettings.MAP_Y_SIZE_FLOAT / 2f),
			Vector2.down,
			s_groundHits,
			CommonSettings.MAP_Y_SIZE_FLOAT + 2f,
			PetGroundMask);
		if (n2 == 0)
		{
			groundY = 0f;
			return false;
		}

		float near = s_groundHits[0].point.y;
		float bestDist = Mathf.Abs(near - fromY);
		for (int i = 1; i < n2; i++)
		{
			float y = s_groundHits[i].point.y;
			float d = Mathf.Abs(y - fromY);
			if (d < bestDist) { bestDist = d; near = y; }
		}
		groundY = near;
		return true;
	}

	/// <summary>
	/// Forces the pet (current destination only; not initialPosition) up so it hovers a bit above the terrain.
	/// Idle: hover band with deterministic bobbing; combat: fixed height above the target player.
	/// </summary>
	private Vector2 AnchorAboveTerrain(Vector2 pos, int tseed, Vector2? combatTarget)
	{
		int okey = Seed + DBId + 77701;
		int tq = tseed / 2;
		// Idle: roam a wider hover band so wilds don't look like they're glued to the ground.
		float jitter = WILD_HOVER_MIN + DeterministicRandom(okey + (tq & 31)) * (WILD_HOVER_MAX - WILD_HOVER_MIN);
		float bob = Mathf.Sin(tq * 0.18f + DeterministicRandom(okey) * Mathf.PI * 2f) * 0.14f;
		float probeY = pos.y;
		if (combatTarget.HasValue)
			probeY = Mathf.Max(probeY, combatTarget.Value.y);
		if (TryGetGroundYBelow(pos.x, probeY, out float groundY))
		{
			if (combatTarget.HasValue)
			{
				pos.y = combatTarget.Value.y + WILD_COMBAT_ABOVE_PLAYER_Y;
			}
			else
			{
				pos.y = groundY + jitter + bob;
			}
		}
		else if (combatTarget.HasValue)
		{
			pos.y = combatTarget.Value.y + WILD_COMBAT_ABOVE_PLAYER_Y;
		}
		else
		{
			float bottomLimit = (-CommonSettings.MAP_Y_SIZE_FLOAT / 2f) + MARGIN_PET_FLOAT_FROM_MAP_LIMITS;
			pos.y = Mathf.Max(pos.y, bottomLimit + WILD_HOVER_MIN + bob);
		}
		return pos;
	}

	/// <summary>
	/// Keeps the pet from drifting too far left/right from its spawn; up/down is terrain-aware
	/// (see <see cref="AnchorAboveTerrain"/>) and not clamped here.
	/// </summary>
	private void ClampToHorizontalPatrol(ref Vector2 pos)
	{
		float dx = pos.x - initialPosition.x;
		if (Mathf.Abs(dx) > MAX_DISTANCE_FROM_INITIAL_POSITION)
			pos.x = initialPosition.x + Mathf.Sign(dx) * MAX_DISTANCE_FROM_INITIAL_POSITION;
	}

	/// <summary>Keep pets fully inside the playable map bounds.</summary>
	private float _mapBoundMinX, _mapBoundMaxX, _mapBoundMinY, _mapBoundMaxY;
	private bool _mapBoundsCached;
	private Vector2 ClampToMapBounds(Vector2 pos)
	{
		if (!_mapBoundsCached)
		{
			_mapBoundMinX = (-CommonSettings.MAP_X_SIZE_FLOAT / 2f) + MARGIN_PET_FLOAT_FROM_MAP_LIMITS;
			_mapBoundMaxX = (CommonSettings.MAP_X_SIZE_FLOAT / 2f) - MARGIN_PET_FLOAT_FROM_MAP_LIMITS;
			_mapBoundMinY = (-CommonSettings.MAP_Y_SIZE_FLOAT / 2f) + MARGIN_PET_FLOAT_FROM_MAP_LIMITS;
			_mapBoundMaxY = (CommonSettings.MAP_Y_SIZE_FLOAT / 2f) - MARGIN_PET_FLOAT_FROM_MAP_LIMITS;
			_mapBoundsCached = true;
		}
		pos.x = Mathf.Clamp(pos.x, _mapBoundMinX, _mapBoundMaxX);
		pos.y = Mathf.Clamp(pos.y, _mapBoundMinY, _mapBoundMaxY);
		return pos;
	}

	/// <summary>
	/// One step per 6-second bucket: the angle advances by step/span radians, plus a ripple of up
	/// to ±0.28. Span is 3.2 to 6 units, at least twice the 0.74 to 0.86 step. x = cos(a) × span
	/// and y = sin(2a) × 0.22, so the path is a wide, flat figure-eight around the anchor.
	/// </summary>
	private Vector2 GetDeterministicWanderPosition(int tseed)
	{
		int qstep = tseed / WILD_IDLE_TIME_BUCKET_SECONDS;
		int sk = Seed + DBId + (int)(initialPosition.x * 1000f + initialPosition.y);
		float step = WANDER_STEP_DISTANCE * (0.92f + DeterministicRandom(sk + 7) * 0.16f);
		float span = MAX_DISTANCE_FROM_INITIAL_POSITION * (0.4f + DeterministicRandom(sk + 2) * 0.35f);
		span = Mathf.Max(span, step * 2f);
		float turn = step / span;
		float baseAng = DeterministicRandom(sk) * Mathf.PI * 2f;
		float ripple = Mathf.Sin(qstep * 0.11f + DeterministicRandom(sk + 5) * 6f) * 0.28f;
		float ang = baseAng + qstep * turn + ripple;
		/* Elongated ellipse: wide horizontally, shallow vertically. Terrain height is applied
		 * separately in AnchorAboveTerrain. */
		Vector2 shape = new Vector2(Mathf.Cos(ang) * span, Mathf.Sin(ang * 2f) * 0.22f);
		Vector2 p = initialPosition + shape;
		ClampToHorizontalPatrol(ref p);
		return p;
	}

	/// <summary>
	/// Orbits the target: every 2-second bucket adds 1.35 to 2.25 radians, and only the cosine sets
	/// x. The radius is 0.385 to 0.55 plus a ±0.06 breathe, clamped to 0.35 to 0.55. y stays at
	/// target y + 0.98.
	/// </summary>
	private Vector2 GetDeterministicAttackPosition(Vector2 targetPos, int tseed)
	{
		int qt = tseed / 2;
		int sk = Seed + DBId + (int)(initialPosition.x * 1000f + initialPosition.y) + 50000;
		float baseAng = DeterministicRandom(sk) * 360f * Mathf.Deg2Rad;
		float spinSpeed = 1.35f + DeterministicRandom(sk + 1) * 0.9f;
		float ang = baseAng + qt * spinSpeed;
		float rMax = MAX_MARGIN_MOVE_X_WHEN_ATTACK * (0.7f + DeterministicRandom(sk + 2) * 0.3f);
		// Breathe slightly: raider oscillates in/out of his arc to read as a live presence
		float breatheOffset = Mathf.Sin(qt * 0.25f) * 0.06f;
		rMax = Mathf.Clamp(rMax + breatheOffset, MIN_DISTANCE_FROM_TARGET_WHEN_ATTACK, MAX_MARGIN_MOVE_X_WHEN_ATTACK);
		float fixedCombatY = targetPos.y + WILD_COMBAT_ABOVE_PLAYER_Y;
		Vector2 position = new Vector2(targetPos.x + Mathf.Cos(ang) * rMax, fixedCombatY);
		// Prevent the pet from spawning on top of (or too close to) the player
		float attackDeltaX = position.x - targetPos.x;
		// Example: cos = 0.2 and radius 0.5 give dx 0.1, under 0.35, so x moves to target + 0.35
		// on the same side; an x-offset of about zero takes its side from the hash.
		if (Mathf.Abs(attackDeltaX) < MIN_DISTANCE_FROM_TARGET_WHEN_ATTACK)
		{
			float side = Mathf.Abs(attackDeltaX) > 0.001f
				? Mathf.Sign(attackDeltaX)
				: (DeterministicRandom(sk + qt) > 0.5f ? 1f : -1f);
			position.x = targetPos.x + side * MIN_DISTANCE_FROM_TARGET_WHEN_ATTACK;
			position.y = fixedCombatY;
		}
		return position;
	}

	/// <summary>
	/// Mascot AI loop: reads the server tick clock (TimeServer.GetTimeServerNow — identical on all
	/// clients), so every client picks the SAME wander/attack destination at the same tick. Tick
	/// length follows combat state: 2s while an attacker is engaged, 6s when alone (calm wander).
	/// </summary>
	private IEnumerator IEAutoMove()
	{
	    // A short initial delay before the first pick.
	    yield return new WaitForSeconds(0.5f);
		while (isAutoMoving)
		{
			CharacterContainer target = GetPlayerTarget();
			bool attacking = target != null;
			int moveInterval = attacking ? WILD_COMBAT_TIME_BUCKET_SECONDS : WILD_IDLE_TIME_BUCKET_SECONDS;
			// Tick seed = server time rounded down to the bucket + creation time-of-day seconds +
			// a per-pet offset from spawn position, seed and id. SnapCombatDestinationToPrimary
			// repeats this exact formula.
			int tickSecs = UtilsUnity.GetLastTimestampRoundedFromDateTime(TimeServer.GetTimeServerNow(), moveInterval)
				+ Convert.ToInt32(CreatedAt.TimeOfDay.TotalSeconds)
				+ (int)(initialPosition.x + initialPosition.y * 1000f + Seed + DBId);

			Vector2 destPos;
			Vector2? combatAnchor = null;
			if (attacking)
			{
				Vector2 targetPos = target.transform.position;
				combatAnchor = targetPos;

				destPos = GetDeterministicAttackPosition(targetPos, tickSecs);
			}
			else
			{
				// Idle aims one bucket ahead. Example: tickSecs 600 gives qstep 101, so the wander
				// point for 606 is used.
				int qstep = tickSecs / moveInterval + 1;
				destPos = GetDeterministicWanderPosition(qstep * moveInterval);

				// Steer away from the left/right walls (up/down is terrain-aware below)
				float mapMinX = (-CommonSettings.MAP_X_SIZE_FLOAT / 2) + MARGIN_PET_FLOAT_FROM_MAP_LIMITS;
				float mapMaxX = (CommonSettings.MAP_X_SIZE_FLOAT / 2) - MARGIN_PET_FLOAT_FROM_MAP_LIMITS;
				// A wander point within 0.2 of the side margins is pulled 0.3 inside them.
				if (destPos.x < mapMinX + 0.2f || destPos.x > mapMaxX - 0.2f)
				{
					destPos.x = Mathf.Clamp(destPos.x, mapMinX + 0.3f, mapMaxX - 0.3f);
				}
			}

			destPos = AnchorAboveTerrain(destPos, tickSecs, combatAnchor);
			destPos = ClampToMapBounds(destPos);
			SetDestination(destPos);

			// Wait until the next pick. While idle, stop waiting early as soon as a combat
			// target appears so the attack destination snaps in fast.
			if (attacking)
			{
				// Combat re-picks every 0.45 s, shorter than the 2 s bucket, so the same orbit
				// angle is recomputed against the target's moving position.
				yield return new WaitForSeconds(TIME_BETWEEN_NEW_MOVE_POSITION_COMBAT);
			}
			else
			{
				float waitSec = UnityEngine.Random.Range(TIME_BETWEEN_NEW_MOVE_POSITION_IDLE_MIN, TIME_BETWEEN_NEW_MOVE_POSITION_IDLE_MAX);
				const float poll = 0.12f;
				// Polls every 0.12 s so a new combat target cuts the 5 to 7 second idle wait
				// short.
				for (float elapsed = 0f; elapsed < waitSec && isAutoMoving; elapsed += poll)
				{
					if (GetPlayerTarget() != null)
						break;
					yield return new WaitForSeconds(poll);
				}
			}
			
		}
	}

	/// <summary>
	/// Only MagicBall colliders count; dead or disappearing pets ignore them.
	/// </summary>
	void OnTriggerEnter2D(Collider2D other)
	{
		var ball = other.GetComponent<MagicBall>();
		if (ball == null) return;

		if (IsDead() || isDisappearing)
			return;

		// Owned team pets take damage from wild mascot magic balls only.
		if (IsOwnedTeamPet())
		{
			if (!ball.IsPetOwner() || ball.OwnerPetDBId == 0)
				return;

			// Only the owner's own client rolls damage, predicts it and reports the hit; other
			// clients only consume the ball.
			if (owner != null && owner.ownerUsername == Engine.GetMyPlayername())
			{
				PetContainer wild = PetContainer.Find(ball.OwnerPetDBId);
				if (wild != null && wild.IsWild())
				{
					MagicBallHitResult hit = GameFormula.RollPetMagicBallHit(
						wild.GetLevel(),
						GetLevel(),
						wild.DBId,
						wild.GetCombatSeed(),
						(int)CurrentHP,
						Engine.GetMyPlayername(),
						CombatFavorClient.BuildIncoming(
							GetLevel(),
							wild.GetLevel(),
							wild.DBId,
							CurrentHP,
							GetMaxHP() > 0 ? GetMaxHP() : CurrentHP,
							wild.GetCurrentHP(),
							wild.GetMaxHP() > 0 ? wild.GetMaxHP() : wild.GetCurrentHP()));
					if (hit.ConsumedDrama)
						CombatFavorClient.NoteDramaConsumed(wild.DBId);
					// Predicted HP is shown at once; SetActualServerConfirmedLife replaces it when
					// the server answers.
					SetPendingServerConfirmLife(CurrentHP - hit.Damage);
					DisplayDamage(hit.Damage, hit.CritTier, hit.PopupScale);
					PlayHitFlash();
					Engine.Main.SendClass(new CTSOwnedPetGotHit()
					{
						OwnerPlayername = Engine.GetMyPlayername(),
						OwnedPetUuid = OwnedPetUuid,
						FromWildPetDbId = wild.DBId
					});
				}
			}
			// Any ball that passed the wild-pet check is consumed here, on the owner's client and
			// all others.
			ball.Disappears();
			return;
		}

		if (IsWild())
		{
			bool hitByOwnedPet = !string.IsNullOrEmpty(ball.OwnerOwnedPetUuid);
			bool hitByPlayer = ball.IsPlayerOwner() && !ball.IsPetOwner();
			bool hitByPlayerOrOwned = hitByOwnedPet || hitByPlayer;

			// Only player or owned-pet balls hurt wilds; ignore the pet's own balls.
			if (!hitByPlayerOrOwned || DBId == ball.OwnerPetDBId)
				return;

			Animator animator = GetComponentInChildren<Animator>();

			if (animator != null)
			{
				animator.Play(PetSkinLoader.GetTouchedStateName(GetRaceName()));
			}

			if (owner == null)
			{
				if (animator != null) animator.SetBool("isHurted", true);
				SimuleBlood();
				PlayHitFlash();

				// Resolve aggro on this client from the ball's owner (owned-pet balls fall back
				// to the local player) even if the server's aggro packet was dropped.
				string ballerName = ball.OwnerPlayername;
				// Owned-pet balls without an owner name are credited to the local player.
				if (string.IsNullOrEmpty(ballerName) && hitByOwnedPet)
					ballerName = Engine.GetMyPlayername();

				// Sets aggro only when the wild has none, so an existing target is not overridden.
				if (CurrentPlayernameTarget == null && !string.IsNullOrEmpty(ballerName))
					SetCurrentPlayernameTarget(ballerName);

				// Only the client of the player who threw the ball predicts damage and sends the
				// hit packet.
				if (hitByPlayerOrOwned && Engine.GetAccount() != null && ballerName == Engine.GetAccount().playername)
				{

                    IsAttackedByMePeriod = true;

                    // Start show pet info temporarly
                    if (coroutineShowPetInfoTemp != null) StopCoroutine(coroutineShowPetInfoTemp);
                    coroutineShowPetInfoTemp = IShowPanelPetInfoTemporarly();
                    StartCoroutine(coroutineShowPetInfoTemp);

                    // Roll once client-side for instant local popup; server updates authoritative HP.
                    MagicBallHitResult hitResult;
                    if (hitByOwnedPet)
                    {
                        PetContainer owUuid = OwnedPetsManager.Instance?.FindVisual(ball.OwnerOwnedPetUuid);
                        // When the throwing pet's visual is not found, the account level and an HP
                        // of 1 stand in for its stats.
                        int atkLevel = owUuid != null ? owUuid.GetLevel() : Engine.GetAccount().Level;
                        float atkCurHp = owUuid != null ? owUuid.GetCurrentHP() : 1f;
                        float atkMaxHp = owUuid != null && owUuid.GetMaxHP() > 0 ? owUuid.GetMaxHP() : atkCurHp;
                        hitResult = GameFormula.RollPetMagicBallHit(
                            atkLevel,
                            GetLevel(),
                            DBId,
                            Seed,
                            (int)CurrentHP,
                            ballerName,
                            CombatFavorClient.BuildOutgoing(
                                atkLevel,
                                GetLevel(),
                                DBId,
                                atkCurHp,
                                atkMaxHp,
                                CurrentHP,
                                GetMaxHP() > 0 ? GetMaxHP() : CurrentHP));
                    }
                    else
                    {
                        float attackerHp = Engine.Main != null ? Engine.Main.GetHP() : 100f;
                        float attackerMaxHp = Engine.GetAccount() != null
                            ? GameFormula.GetPlayerMaxHP(0f)
                            : 100f;
                        hitResult = GameFormula.RollPlayerMagicBallHit(
                            Engine.GetAccount().Level,
                            GetLevel(),
                            DBId,
                            Seed,
                            (int)CurrentHP,
                            ball.OwnerPlayername,
                            CombatFavorClient.BuildOutgoing(
                                Engine.GetAccount().Level,
                                GetLevel(),
                                DBId,
                                attackerHp,
                                attackerMaxHp,
                                CurrentHP,
                                GetMaxHP() > 0 ? GetMaxHP() : CurrentHP));
                    }

                    if (hitResult.ConsumedDrama)
                        CombatFavorClient.NoteDramaConsumed(DBId);

                    SetPendingServerConfirmLife(CurrentHP - hitResult.Damage);

					DisplayDamage(hitResult.Damage, hitResult.CritTier, hitResult.PopupScale);

					Engine.Main.SendClass(new CTSSendPetGotHit()
					{
						DbID = DBId,
						From = ballerName,
						FromOwnedPetUuid = hitByOwnedPet ? ball.OwnerOwnedPetUuid : null
					});
				}

				// The ball is consumed for any qualifying hit, even one thrown by another player.
				ball.Disappears();
			}
		}
	}

	/// <summary>
	/// Shows the panel, waits 20 s, ends the attacked period, and hides the panel unless the cursor
	/// is over the pet.
	/// </summary>
	IEnumerator IShowPanelPetInfoTemporarly()
	{
		// Panel uses SetActive; it must stay active until the timeout.
		TryShowPanelPetInfo();
		yield return new WaitForSeconds(TIME_BEFORE_HIDE_PANEL_INFO);
		IsAttackedByMePeriod = false;
		if (!_ownedPetMouseOver)
			TryHidePanelPetInfoIfAllowed();
	}

	private void TryShowPanelPetInfo()
	{
		// Dead pets do not open the info panel.
		if (goPanelPetInfo == null || IsDead())
			return;
		goPanelPetInfo.SetActive(true);
	}

	/// <summary>
	/// Hides only when the owned combat strip is not required and neither a pin nor a recent local
	/// hit holds the panel.
	/// </summary>
	private void TryHidePanelPetInfoIfAllowed()
	{
		if (goPanelPetInfo == null)
			return;
		// Owned pet fighting wilds: combat HP strip stays up (not a hit-flash light hide).
		if (ShouldShowOwnedCombatHpPanel())
			return;
		if (!isInterfacePinned && !IsAttackedByMePeriod)
			goPanelPetInfo.SetActive(false);
	}

	/// <summary>Called when local attack or damage pin ends — auto-hide stat panel if not hovering.</summary>
	public void UnpinInterface()
	{
		isInterfacePinned = false;
		if (this == null || gameObject == null) return;
		TryHidePanelPetInfoIfAllowed();
		RefreshManageActionButton();
	}

	/// <summary>
	/// Any collider leaving clears the hurt animation flag, whatever triggered it.
	/// </summary>
	private void OnTriggerExit2D(Collider2D other)
	{

		Animator animator = gameObject.GetComponentInChildren<Animator>();

		if (animator != null)
		{
			animator.SetBool("isHurted", false);
		}

	}

	/// <summary>
	/// Hover is ignored while the pointer is over blocking UI.
	/// </summary>
	private void OnMouseEnter()
	{
		if (CanvasInterface.IsPointerOverBlockingUI())
			return;

		ApplyPetWorldHover(true);
	}

	/// <summary>
	/// Moving pets often miss <see cref="OnMouseEnter"/>; re-evaluate while the cursor stays over the collider.
	/// </summary>
	private void OnMouseOver()
	{
		if (CanvasInterface.IsPointerOverBlockingUI())
		{
			if (_ownedPetMouseOver)
				ApplyPetWorldHover(false);
			return;
		}

		if (!_ownedPetMouseOver)
		{
			ApplyPetWorldHover(true);
			return;
		}

		// Already hovering: keep only the hover tooltip up to date.
		ShowPetHoverTooltip();
	}

	private void OnMouseExit()
	{
		ApplyPetWorldHover(false);
	}

	/// <summary>
	/// Entering clears the sticky window; leaving opens a 0.35 s window so the cursor can reach the
	/// action button before it hides.
	/// </summary>
	private void ApplyPetWorldHover(bool over)
	{
		if (over)
		{
			_ownedPetMouseOver = true;
			_manageHoverStickyUntil = 0f;
			TryShowPanelPetInfo();
			ShowPetHoverTooltip();
			RefreshManageActionButton();
		}
		else
		{
			_ownedPetMouseOver = false;
			PanelTooltip.HideMe();
			if (!isInterfacePinned && !IsAttackedByMePeriod)
				TryHidePanelPetInfoIfAllowed();
			_manageHoverStickyUntil = Time.unscaledTime + MANAGE_HOVER_STICKY_SECONDS;
			RefreshManageActionButton();
		}
	}

	/// <summary>
	/// Skipped over blocking UI or while disappearing; an empty tooltip string shows nothing.
	/// </summary>
	private void ShowPetHoverTooltip()
	{
		if (CanvasInterface.IsPointerOverBlockingUI())
			return;
		if (isDisappearing)
			return;
		string tip = PetTooltip.Build(this);
		if (!string.IsNullOrEmpty(tip))
			PanelTooltip.ShowText(tip, TooltipPlacement.BesideCursor);
	}

	/// <summary>
	/// Clicks on live wilds select them as the combat target; owned pets do nothing on click.
	/// </summary>
	void OnMouseUpAsButton()
	{
		if (CanvasInterface.IsPointerOverBlockingUI())
			return;

		// Owned team pets: only [Gérer] on hover — never the full PanelPetManager on click.

		// Only wild pets can be targeted for combat.
		if (IsWild() && !IsDead() && !IsOwnedTeamPet())
		{
			CombatTargetManager.EnsureExists();
			CombatTargetManager.Instance?.TryClickSelect(this);
		}
	}
	
	/// <summary>
	/// Show/hide the combat targeting indicator image (ImageIndicatorTargetted).
	/// </summary>
	public void SetCombatTargetHighlight(bool on)
	{
		if (ImageIndicatorTargetted != null)
			ImageIndicatorTargetted.SetActive(on);

		RefreshManageActionButton();
	}

	/// <summary>
	/// Show a small freeze ring VFX around the pet target.
	/// </summary>
	public void ShowFrozenVfx(float duration)
	{
		if (_frozenVfx == null)
		{
			_frozenVfx = new GameObject("FrozenVfx");
			_frozenVfx.transform.SetParent(transform, false);
			_frozenVfx.transform.localPosition = Vector3.zero;
			var sr = _frozenVfx.AddComponent<SpriteRenderer>();
			sr.sprite = CreateRingSprite();
			sr.color = new Color(0.5f, 0.85f, 1f, 0.7f);
			sr.sortingOrder = 60;
			_frozenVfx.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
		}
		_frozenVfx.SetActive(true);
		CancelInvoke(nameof(HideFrozenVfx));
		Invoke(nameof(HideFrozenVfx), Mathf.Max(0.1f, duration));
	}

	private void HideFrozenVfx()
	{
		if (_frozenVfx != null)
			_frozenVfx.SetActive(false);
	}

	/// <summary>
	/// Builds a 32×32 texture whose pixels are white where the normalized distance from center is
	/// between 0.7 and 1, at 32 pixels per unit so the sprite is one unit wide, then caches it for
	/// every pet.
	/// </summary>
	private static Sprite CreateRingSprite()
	{
		if (_ringSprite != null) return _ringSprite;
		int size = 32;
		var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
		var clear = new Color(0, 0, 0, 0);
		var ring = Color.white;
		for (int y = 0; y < size; y++)
			for (int x = 0; x < size; x++)
			{
				float dx = (x - (size - 1) / 2f) / ((size - 1) / 2f);
				float dy = (y - (size - 1) / 2f) / ((size - 1) / 2f);
				float d = Mathf.Sqrt(dx * dx + dy * dy);
				tex.SetPixel(x, y, d > 0.7f && d < 1f ? ring : clear);
			}
		tex.Apply();
		_ringSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
		return _ringSprite;
	}

	/// <summary>
	/// Flips the pin; unpinning hides the panel only if no recent local hit keeps it.
	/// </summary>
	void ToggleInterface()
	{
		// Toggle the pinned state
		isInterfacePinned = !isInterfacePinned;

		// If pinned, show the interface
		if (isInterfacePinned)
		{
			TryShowPanelPetInfo();
			RefreshManageActionButton();
		}
		else
		{
			// If unpinned and not recently attacked, hide the interface
			if (!IsAttackedByMePeriod)
				TryHidePanelPetInfoIfAllowed();
			RefreshManageActionButton();
		}
	} 

	private void SimuleBlood()
	{
		particleBlood.Play();
	}

	/// <summary>
	/// Idempotent. Invalidates the aggro cache, records the death position, tears down the panel,
	/// buttons and target marker, and disables colliders before the exit animation destroys the
	/// object.
	/// </summary>
	internal void ForceDisappears(bool fromDeath = false)
	{
		if (isDisappearing)
			return;
		isDisappearing = true;
		isEmergingFromFoliage = false;
		isAutoMoving = false;
		s_aggroFrame = -1;
		lastDeathPositions[DBId] = transform.position;

		if (goPanelPetInfo != null) goPanelPetInfo.SetActive(false);
		IsAttackedByMePeriod = false;
		isInterfacePinned = false;
		_manageHoverStickyUntil = 0f;
		_ownedPetMouseOver = false;
		HideActionButton();
		_manageButtonWanted = false;
		_lastWantManage = false;
		_lastWantAttack = false;
		_attackIconApplied = false;

		// Drop the target marker if this pet was the combat target.
		if (CombatTargetManager.Instance != null && CombatTargetManager.Instance.CurrentTarget == this)
			CombatTargetManager.Instance.ClearTarget(true, false);

		// With colliders off, further balls and mouse events no longer reach the pet.
		SetProjectilePassThrough(true);

		if (fromDeath)
			StartCoroutine(IAnimDeathDisappears());
		else
			StartCoroutine(IAnimNaturalDisappears());
	}

	/// <summary>Wear-out / timeout: short silent scale-out.</summary>
	IEnumerator IAnimNaturalDisappears()
	{
		StopShaking();
		LeanTween.cancel(gameObject);
		LeanTween.scale(gameObject, Vector3.zero, NATURAL_DESPAWN_DURATION).setEaseInBack();
		yield return new WaitForSeconds(NATURAL_DESPAWN_DURATION);
		Destroy(gameObject);
	}

	/// <summary>Death: blood + shake, then POP bigger just before shrinking away.</summary>
	IEnumerator IAnimDeathDisappears()
	{
		SimuleBlood();
		StartShaking();
		LeanTween.scale(gameObject, new Vector2(1.25f, 1.25f), DEATH_ANIM_POP_DURATION);
		yield return new WaitForSeconds(DEATH_ANIM_POP_DURATION);
		LeanTween.scale(gameObject, Vector3.zero, DEATH_ANIM_SHRINK_DURATION);
		yield return new WaitForSeconds(DEATH_ANIM_SHRINK_DURATION);
		Destroy(gameObject);
	}
    
	/// <summary>
	/// Throw a ball toward aggro target (wilds and player pets). Applies stagger delay before spawn.
	/// </summary>
	public void ThrowBallAnim(STCPetAttackAction stc)
	{
		if (IsDead() || isDisappearing)
			return;

		float delay = CombatAttackStagger.GetWildThrowDelay(stc.PetDbId);
		StartCoroutine(IEThrowBallAnimDelayed(stc, delay));
	}

	private IEnumerator IEThrowBallAnimDelayed(STCPetAttackAction stc, float delay)
	{
		if (delay > 0f)
			yield return new WaitForSeconds(delay);

		// The pet may have died or started disappearing during the delay.
		if (IsDead() || isDisappearing)
			yield break;

		// The packet also refreshes aggro, which covers a lost aggro packet.
		if (!string.IsNullOrEmpty(stc.TargetPlayername))
			SetCurrentPlayernameTarget(stc.TargetPlayername);

		// Prefer the targeted team pet, then the player, then a pet by DB id.
		GameObject target = null;
		if (!string.IsNullOrEmpty(stc.TargetOwnedPetUuid))
		{
			var pet = OwnedPetsManager.Instance?.FindVisual(stc.TargetOwnedPetUuid);
			if (pet != null && pet.CurrentHP > 0f && !pet.isDisappearing)
				target = pet.gameObject;
		}
		if (target == null && stc.TargetPlayername != null)
		{
			var character = CharacterContainer.Find(stc.TargetPlayername);
			target = character ? character.gameObject : null;
		}
		if (target == null)
		{
			var pet = Find(stc.TargetPetDbId);
			target = pet ? pet.gameObject : null;
		}
		if (target)
		{
			Vector2 dir = ((Vector2)target.transform.position - new Vector2(transform.position.x, transform.position.y)).normalized;
			PlayThrowLunge(dir);
			// The ball spawns at the pet's position, faces the skin's side, and flies along the
			// normalized direction to the target.
			StartCoroutine(IEThrowBall(
				transform.position.x,
				transform.position.y,
				0f,
				!IsLeftSide(),
				dir.x,
				dir.y));
		}
	}

	/// <summary>
	/// Team pet casting at a wild mascot (combat or sorcerer ally aggro).
	/// Spawns a real MagicBall client-side so the cast matches what everyone sees.
	/// </summary>
	public void ThrowOwnedBallAtWild(int wildPetDbId, string ownedPetUuid, string ownerPlayername)
	{
		// Only living owned team pets cast.
		if (IsDead() || isDisappearing || !IsOwnedTeamPet())
			return;

		float delay = CombatAttackStagger.GetOwnedPetThrowDelayWithCloth(ownedPetUuid);
		StartCoroutine(IEThrowOwnedBallAtWildDelayed(wildPetDbId, ownedPetUuid, ownerPlayername, delay));
	}

	private IEnumerator IEThrowOwnedBallAtWildDelayed(
		int wildPetDbId, string ownedPetUuid, string ownerPlayername, float delay)
	{
		if (delay > 0f)
			yield return new WaitForSeconds(delay);

		if (IsDead() || isDisappearing || !IsOwnedTeamPet())
			yield break;

		PetContainer wild = PetContainer.Find(wildPetDbId);
		if (wild == null || wild.IsDead())
			yield break;

		// The server-named wild becomes the combat target, replacing whatever the local search had
		// chosen.
		_ownedCombatWildDbId = wildPetDbId;
		_ownedCombatWild = wild;
		if (owner != null)
			EnterOwnedCombatStanceIfNeeded(wild);

		Vector2 dir = ((Vector2)wild.transform.position - new Vector2(transform.position.x, transform.position.y)).normalized;
		PlayThrowLunge(dir);
		StartCoroutine(IEThrowOwnedBall(
			transform.position.x,
			transform.position.y,
			0f,
			!IsLeftSide(),
			dir.x,
			dir.y,
			ownedPetUuid,
			ownerPlayername));
	}
	
	/// <summary>
	/// The ball carries the owner name and pet uuid, which the wild's trigger branch reads to count
	/// it as an owned-pet hit.
	/// </summary>
	IEnumerator IEThrowOwnedBall(float posX, float posY, float delay, bool isFacingRight, float dirX, float dirY, string ownedPetUuid, string ownerPlayername)
	{
		yield return new WaitForSeconds(delay);

		MagicBall mBall = Instantiate(RessourcesManager.Main.MagicBallPrefab).GetComponent<MagicBall>();
		mBall.ThrowRightSide(isFacingRight, new Vector2(posX, posY), new Vector2(dirX, dirY));
		mBall.SetOwner(ownerPlayername);
		mBall.SetOwnedPetOwner(ownedPetUuid);
	}

	/// <summary>
	/// The ball carries this pet's DBId, which lets owned pets recognize wild balls and lets the
	/// thrower ignore its own.
	/// </summary>
	IEnumerator IEThrowBall(float posX, float posY, float delay, bool isFacingRight, float dirX, float dirY)
	{
		yield return new WaitForSeconds(delay);

		GameObject goBall = Instantiate(RessourcesManager.Main.MagicBallPrefab);
		MagicBall mBall = goBall.GetComponent<MagicBall>();

		mBall.ThrowRightSide(isFacingRight, new Vector2(posX, posY), new Vector2(dirX, dirY));
		mBall.SetPetOwner(DBId);
	}


	/// <summary>
	/// Reuses the existing container for this id, so a repeated spawn packet sets up the same
	/// object again instead of making a duplicate.
	/// </summary>
	internal static PetContainer Instantiate(STCSendInfoRoom_WildPets pet, bool emergeFromFoliage = false)
	{

		PetContainer petContainer = Find(pet.IdDb);
		GameObject go;

		if (!petContainer)
			go = Instantiate(RessourcesManager.Main.PetContainerPrefab);
		else
			go = petContainer.gameObject;

		PetContainer container = go?.GetComponent<PetContainer>();

		if (container != null)
		{
			container.isEmergingFromFoliage = emergeFromFoliage;
			// Scale is set before setup so the pet does not appear at full size while its skin
			// loads.
			if (emergeFromFoliage)
				container.transform.localScale = Vector3.one * FOLIAGE_EMERGE_START_SCALE;
			container.BeginSetup(pet);
		}

		return container;
		
	}

	/// <summary>Spawn a locally owned mini-pet (owner always receives this packet).</summary>
	internal static PetContainer InstantiateOwned(GdbCharacterPet pet, CharacterContainer owner)
	{
		if (pet == null || owner == null)
			return null;

		GameObject go = Instantiate(RessourcesManager.Main.PetContainerPrefab);
		go.transform.position = owner.transform.position + new Vector3(0.4f * (pet.team_slot + 1), 0.2f, 0f);
		PetContainer container = go.GetComponent<PetContainer>();
		container.BeginSetupOwned(pet, owner);
		return container;
	}

	internal void BeginSetupOwned(GdbCharacterPet pet, CharacterContainer ownerCharacter)
	{
		// Stops any earlier setup or skin load so two loads cannot race.
		if (_skinLoadRoutine != null)
			StopCoroutine(_skinLoadRoutine);
		_skinLoadRoutine = StartCoroutine(IBeginSetupOwned(pet, ownerCharacter));
	}

	private IEnumerator IBeginSetupOwned(GdbCharacterPet pet, CharacterContainer ownerCharacter)
	{
		yield return EnsureSkinLoaded(pet != null ? pet.race : null);
		// A failed skin load stops here, leaving the pet without data or owner.
		if (!_skinReady)
			yield break;

		ApplyOwnedPetData(pet);
		SetOwner(ownerCharacter);
		OwnerPlayername = ownerCharacter != null ? ownerCharacter.ownerUsername : null;
		StartAutoMoving();
	}

	/// <summary>
	/// Copies uuid, slot and seed, derives a negative id, sets XP-based life and level, applies
	/// colors and eyes, sets HP, and builds a petData record for code that reads wild-style data.
	/// </summary>
	internal void ApplyOwnedPetData(GdbCharacterPet pet)
	{
		if (pet == null)
			return;

		OwnedPetUuid = pet.uuid;
		_ownedTeamSlot = pet.team_slot;
		Seed = pet.seed;
		// Example: hash -1234 gives 1234 % 100000000 + 1 = 1235, so the id is -1235; the +1 keeps
		// it away from 0.
		int dbId = -(Mathf.Abs(pet.uuid.GetHashCode()) % 100000000 + 1);
		SetDBId(dbId);
		SetXPAndAutoCalculateLifeAndLevel(pet.xp);

		if (skinManager != null && !string.IsNullOrEmpty(pet.skin_config))
			skinManager.SetColorsFromString(pet.skin_config, true);
		if (skinManager != null)
			skinManager.ApplyEyes(pet.eye_style, pet.eye_hue);

		SetActualServerConfirmedLife(pet.current_hp);
		petData = new STCSendInfoRoom_WildPets()
		{
			Race = pet.race,
			SkinSettings = pet.skin_config,
			EyeStyle = pet.eye_style,
			EyeHue = pet.eye_hue,
			IdDb = DBId,
			XP = pet.xp,
			HP = pet.GetMaxHP(),
			CurrentHP = pet.current_hp,
			Seed = pet.seed,
			FavFoodItems = pet.GetFavFoodItems(),
			UsualFoodItems = pet.GetUsualFoodItems()
		};
		RefreshOwnedHeartVisibility();
	}

	/// <summary>
	/// A max of 0 or less keeps the previous MaxLife; current HP is applied either way.
	/// </summary>
	internal void ApplyOwnedHP(float currentHp, float maxHp)
	{
		if (maxHp > 0f)
			MaxLife = (int)maxHp;
		SetActualServerConfirmedLife(currentHp);
	}

	internal void BeginSetup(STCSendInfoRoom_WildPets pet)
	{
		if (_skinLoadRoutine != null)
			StopCoroutine(_skinLoadRoutine);
		_skinLoadRoutine = StartCoroutine(IBeginSetup(pet));
	}

	/// <summary>
	/// Setup runs only after the skin exists, so colors and eyes apply to the loaded skin.
	/// </summary>
	private IEnumerator IBeginSetup(STCSendInfoRoom_WildPets pet)
	{
		yield return EnsureSkinLoaded(pet != null ? pet.Race : null);
		if (!_skinReady)
			yield break;

		Setup(pet);
		SetupSkin();
		_skinLoadRoutine = null;
	}

	/// <summary>
	/// If a skin is already present it is adopted directly; otherwise the race's skin is loaded
	/// asynchronously.
	/// </summary>
	internal void EnsureDefaultSkinAsync(string race = null)
	{
		if (_skinReady || GetComponentInChildren<SkinManager>() != null)
		{
			skinManager = GetComponentInChildren<SkinManager>();
			_skinReady = skinManager != null;
			return;
		}

		if (_skinLoadRoutine != null)
			StopCoroutine(_skinLoadRoutine);
		_skinLoadRoutine = StartCoroutine(IEnsureDefaultSkin(race));
	}

	private IEnumerator IEnsureDefaultSkin(string race)
	{
		yield return EnsureSkinLoaded(race);
		if (_skinReady)
			SetupSkin();
		_skinLoadRoutine = null;
	}

	/// <summary>
	/// Reuses a child skin if one exists. Otherwise it loads the race's prefab, releasing any
	/// earlier handle first; on failure it releases the new handle and leaves _skinReady false.
	/// </summary>
	private IEnumerator EnsureSkinLoaded(string race)
	{
		skinManager = GetComponentInChildren<SkinManager>();
		if (skinManager != null)
		{
			_skinReady = true;
			yield break;
		}

		string address = PetSkinLoader.GetAddressForRace(race);
		AsyncOperationHandle<GameObject> handle = Addressables.LoadAssetAsync<GameObject>(address);
		if (_hasSkinHandle && _skinHandle.IsValid())
			Addressables.Release(_skinHandle);
		_skinHandle = handle;
		_hasSkinHandle = true;
		yield return handle;

		if (handle.Status != AsyncOperationStatus.Succeeded || handle.Result == null)
		{
			Debug.LogError($"Addressables failed to load pet skin '{address}': {handle.OperationException}");
			if (handle.IsValid())
				Addressables.Release(handle);
			_hasSkinHandle = false;
			yield break;
		}

		// Leftover inactive skins are destroyed before the new one is added.
		var oldSkins = GetComponentsInChildren<SkinManager>(true);
		for (int i = 0; i < oldSkins.Length; i++)
			Destroy(oldSkins[i].gameObject);

		_skinHandle = handle;
		_hasSkinHandle = true;
		_skinInstance = Instantiate(handle.Result, transform);
		_skinInstance.transform.localPosition = Vector3.zero;
		_skinInstance.transform.localRotation = Quaternion.identity;
		skinManager = _skinInstance.GetComponentInChildren<SkinManager>();
		_skinReady = skinManager != null;

		if (!_skinReady)
			Debug.LogError("Pet skin '" + address + "' has no SkinManager.");
	}

	/// <summary>
	/// Also clears the skin fields, so _skinReady is false after release.
	/// </summary>
	private void ReleaseSkinHandle()
	{
		if (_hasSkinHandle && _skinHandle.IsValid())
		{
			Addressables.Release(_skinHandle);
			_hasSkinHandle = false;
		}
		_skinInstance = null;
		skinManager = null;
		_skinReady = false;
	}

	/// <summary>
	/// Seed, CreatedAt, id and initial position feed IEAutoMove's seeds, so they are set before
	/// auto-moving or the emerge starts.
	/// </summary>
	internal void Setup(STCSendInfoRoom_WildPets pet)
	{
		Seed = pet.Seed;
		CreatedAt = pet.CreatedAt;
		petData = pet;
		foodItems = new List<GdbCharacterInventoryItem>(pet.FavFoodItems);
		SetDBId(pet.IdDb);
		SetInitialPosition(new Vector2(pet.InitialX, pet.InitialY));
		SetXPAndAutoCalculateLifeAndLevel(pet.XP);

		if (skinManager != null)
		{
			skinManager.SetColorsFromString(pet.SkinSettings, true);
			skinManager.ApplyEyes(pet.EyeStyle, pet.EyeHue);
		}

		SetActualServerConfirmedLife(pet.CurrentHP);
		RefreshOwnedHeartVisibility();

		if (isEmergingFromFoliage)
			StartCoroutine(IEEmergeFromFoliage());
		else
			StartAutoMoving();
	}

	/// <summary>
	/// Computes a deterministic cruise point above the spawn, shifted 0.25 to 0.7 units to a hashed
	/// side, tweens scale and position to it over 0.45 s, then starts auto-moving if the pet is
	/// still alive.
	/// </summary>
	private IEnumerator IEEmergeFromFoliage()
	{
		isAutoMoving = false;
		transform.localScale = Vector3.one * FOLIAGE_EMERGE_START_SCALE;

		int seed = Seed + DBId;
		Vector2 cruise = ClampToMapBounds(AnchorAboveTerrain(initialPosition, seed, null));
		float side = DeterministicRandom(seed + 11) >= 0.5f ? 1f : -1f;
		cruise.x += side * (0.25f + DeterministicRandom(seed + 12) * 0.45f);
		cruise = ClampToMapBounds(cruise);
		nextDestination = cruise;

		LeanTween.cancel(gameObject);
		LeanTween.scale(gameObject, Vector3.one, FOLIAGE_EMERGE_DURATION).setEaseOutBack();
		LeanTween.move(gameObject, cruise, FOLIAGE_EMERGE_DURATION).setEaseOutQuad();
		yield return new WaitForSeconds(FOLIAGE_EMERGE_DURATION);

		isEmergingFromFoliage = false;
		transform.position = cruise;
		if (!isDisappearing && !IsDead())
			StartAutoMoving();
	}

	/// <summary>
	/// Includes colliders on inactive children; disabling them also stops OnMouse events for this
	/// pet.
	/// </summary>
	private void SetProjectilePassThrough(bool passThrough)
	{
		Collider2D[] cols = GetComponentsInChildren<Collider2D>(true);
		for (int i = 0; i < cols.Length; i++)
		{
			if (cols[i] == null) continue;
			cols[i].enabled = !passThrough;
		}
	}

	private void RefreshProjectilePassThrough()
	{
		// Disappearing pets and dead wilds let balls through; fainted owned pets keep their
		// colliders.
		bool passThrough = isDisappearing || (IsWild() && !IsOwnedTeamPet() && IsDead());
		SetProjectilePassThrough(passThrough);
	}


    public bool IsDead()
    {
        return CurrentHP <= 0f;
    }

	/// <summary>True while the death/natural-disappear FX is playing (shake, blood, shrink).</summary>
	public bool IsDisappearing => isDisappearing;

    /// <summary>
    /// The default -1 leaves current HP unchanged.
    /// </summary>
    private void SetMaxLife(int maxLife, float currentHP = -1)
	{
		MaxLife = maxLife;
		if (currentHP >= 0f)
			SetPendingServerConfirmLife(currentHP);
	}

	/// <summary>Applies server-confirmed HP. Both bars are updated together.</summary>
	public void SetActualServerConfirmedLife(float hP)
	{
		CurrentHP = hP;

		goLifeBar.GetComponentInChildren<UnityEngine.UI.Image>().fillAmount = hP / MaxLife;
		SetLabelText(goLifeText, hP.ToString() + " / " + MaxLife.ToString(), true);

		if (GhostHP > hP + 0.01f)
		{
			if (coroutineAnimateGhostLifeBar != null) StopCoroutine(coroutineAnimateGhostLifeBar);
			coroutineAnimateGhostLifeBar = IEAnimateGhostLifeBarToTarget(hP);
			StartCoroutine(coroutineAnimateGhostLifeBar);
		}
		else
		{
			GhostHP = hP;
			if (goGhostLifeBar != null)
				goGhostLifeBar.GetComponentInChildren<UnityEngine.UI.Image>().fillAmount = hP / MaxLife;
		}

		RefreshOwnedCombatHpPanel();

		if (CurrentHP > 0)
		{
			StopShaking();

			// A revived wild restarts its AI loop.
			if (!isAutoMoving && !isDisappearing && string.IsNullOrEmpty(OwnedPetUuid))
				StartAutoMoving();

			if (IsOwnedTeamPet())
				RefreshOwnedFaintVisual();
			RefreshProjectilePassThrough();
		}
		else if (CurrentHP <= 0f)
		{
			s_aggroFrame = -1;
			if (IsOwnedTeamPet())
			{
				// Fainted mini-pets do not run wild death sequence.
				StopShaking();
				isAutoMoving = true;
				RefreshOwnedFaintVisual();
			}
			else
			{
				// A wild at 0 starts shaking but is not despawned here;
				// TickStuckDeadDespawnWatchdog removes it after 3 s if nothing else does.
				StartShaking();
			}
			RefreshProjectilePassThrough();
		}
	}

	/// <summary>
	/// Immediate placeholder HP set by a locally-triggered hit before the server responds;
	/// the ghost bar then drains toward it.
	/// </summary>
	public void SetPendingServerConfirmLife(float hP)
	{
		if (GhostHP < CurrentHP)
			GhostHP = CurrentHP;
		if (goGhostLifeBar != null)
			goGhostLifeBar.GetComponentInChildren<UnityEngine.UI.Image>().fillAmount = GhostHP / MaxLife;

		CurrentHP = hP;
		goLifeBar.GetComponentInChildren<UnityEngine.UI.Image>().fillAmount = hP / MaxLife;

		if (coroutineAnimateGhostLifeBar != null) StopCoroutine(coroutineAnimateGhostLifeBar);
		coroutineAnimateGhostLifeBar = IEAnimateGhostLifeBarToTarget(hP);
		StartCoroutine(coroutineAnimateGhostLifeBar);

		if (CurrentHP <= 0f)
		{
			s_aggroFrame = -1;
			if (IsOwnedTeamPet())
			{
				StopShaking();
				isAutoMoving = true;
				RefreshOwnedFaintVisual();
				RefreshOwnedCombatHpPanel();
			}
			else
			{
				// A predicted wild death hides the panel and stops the AI loop at once.
				goPanelPetInfo.SetActive(false);
				isAutoMoving = false;
				StartShaking();
			}
			RefreshProjectilePassThrough();
		}
		else if (CurrentHP > 0f)
		{
			StopShaking();
			if (IsOwnedTeamPet())
				RefreshOwnedFaintVisual();
			RefreshProjectilePassThrough();
		}
	}

	public void SetGhostHP(float predictedHP)
	{
		// Clamped to 0 to MaxLife before the ghost bar is drawn.
		GhostHP = Mathf.Clamp(predictedHP, 0f, (float)MaxLife);
		SetServerConfirmedLifeBar(GhostHP / MaxLife);
	}
	
	/***
	 * Sets the player this mascot is targeting
	 */ 
    internal void SetCurrentPlayernameTarget(string currentPlayernamePetTarget)
    {
		
		bool isNewTarget = this.CurrentPlayernameTarget == null && currentPlayernamePetTarget != null;
		bool isChanged = this.CurrentPlayernameTarget != currentPlayernamePetTarget;

        if (currentPlayernamePetTarget != null && isInterfacePinned)
        {
			UnpinInterface();
        }

		if (isChanged)
		{
			this.CurrentPlayernameTarget = currentPlayernamePetTarget;
			_cachedCombatTargetName = null;
			_cachedCombatTarget = null;
			s_aggroFrame = -1;
			RefreshManageActionButton();
		}

		// Use CHARACTER look-at while aggressing a player so the mascot faces the
		// actual enemy instead of its old wander mirror.
		if (!string.IsNullOrEmpty(currentPlayernamePetTarget) && (isNewTarget || isChanged))
		{
			FacePlayerByName(currentPlayernamePetTarget);
			SnapCombatDestinationToPrimary(currentPlayernamePetTarget);
			// Ensure non-dead, player-attacked wild pets keep moving
			if (!isAutoMoving && !isDisappearing && !IsDead() && string.IsNullOrEmpty(OwnedPetUuid))
				StartAutoMoving();
		}
    }

    /// <summary>Same deterministic pick as the IEAutoMove attack branch — snap on combat start/change.</summary>
    private void SnapCombatDestinationToPrimary(string playername)
    {
		var target = CharacterContainer.Find(playername);
		if (target == null)
			return;

		const int moveInterval = WILD_COMBAT_TIME_BUCKET_SECONDS;
		int tickSecs = UtilsUnity.GetLastTimestampRoundedFromDateTime(TimeServer.GetTimeServerNow(), moveInterval)
			+ Convert.ToInt32(CreatedAt.TimeOfDay.TotalSeconds)
			+ (int)(initialPosition.x + initialPosition.y * 1000f + Seed + DBId);
		Vector2 targetPos = target.transform.position;
		Vector2 destPos = GetDeterministicAttackPosition(targetPos, tickSecs);
		destPos = ClampToMapBounds(AnchorAboveTerrain(destPos, tickSecs, targetPos));
		SetDestination(destPos);
    }

    /// <summary>Characters are keyed by playername, not DB id.</summary>
    private void FacePlayerByName(string playername)
    {
		if (string.IsNullOrEmpty(playername))
			return;

		CharacterContainer target = CharacterContainer.Find(playername);
		if (target != null)
		{
			_cachedCombatTargetName = playername;
			_cachedCombatTarget = target;
		}

		if (TryGetWildCombatLookAt(out Vector3 lookAt))
			SetSideLookingToPosition(lookAt);
		else if (target != null)
			SetSideLookingToPosition(target.transform.position);
	}


	/***
	 * Display HP damage local
	 */
	internal void DisplayDamage(float HPDamage, int critTier = 0, float popupScale = 0f)
	{
		// The hit sound plays even with damage numbers turned off.
		if (!GameSettings.ShowDamageNumbers)
		{
			AudioManager.Instance.PlaySfx(EnumSfx.DAMAGE_MONSTER);
			return;
		}

		// With reduced combat effects, popups without an explicit scale use 0.85.
		if (GameSettings.ReduceCombatJuice && popupScale <= 0f)
			popupScale = 0.85f;

		GameObject goHpDamage = Instantiate<GameObject>(RessourcesManager.Main.UICanvasHPDamage);
		UICanvasHPDamage uiHpDmg = goHpDamage.GetComponentInChildren<UICanvasHPDamage>();
		uiHpDmg.Setup(gameObject.transform.position, HPDamage, critTier, popupScale);

		AudioManager.Instance.PlaySfx(EnumSfx.DAMAGE_MONSTER);
	}

	/***
	 * Local hit flash (same fake-prediction as damage numbers and particles)
	 */
	internal void PlayHitFlash()
	{
		if (coroutineHitFlash != null)
		{
			StopCoroutine(coroutineHitFlash);
			RestoreHitFlashColors();
		}
		coroutineHitFlash = StartCoroutine(IEHitFlash());
	}

	private IEnumerator IEHitFlash()
	{
		hitFlashRenderers = GetComponentsInChildren<SpriteRenderer>(true);
		hitFlashOriginalColors = new Color[hitFlashRenderers.Length];
		// Tint keeps each renderer's own alpha, so faint transparency survives the flash.
		Color flashColor = new Color(1.4f, 1.4f, 1.4f, 1f);

		for (int i = 0; i < hitFlashRenderers.Length; i++)
		{
			hitFlashOriginalColors[i] = hitFlashRenderers[i].color;
			// Shadows live on the floor behind players — skip so the bright
			// flash doesn't paint a white patch on the ground under the pet.
			if (hitFlashRenderers[i].sortingLayerName == CommonSettings.LAYER_BEHIND_PLAYERS)
				continue;
			hitFlashRenderers[i].color = new Color(flashColor.r, flashColor.g, flashColor.b, hitFlashOriginalColors[i].a);
		}

		yield return new WaitForSeconds(HIT_FLASH_DURATION);

		RestoreHitFlashColors();
		coroutineHitFlash = null;
	}

	private void RestoreHitFlashColors()
	{
		if (hitFlashRenderers == null || hitFlashOriginalColors == null)
			return;
		for (int i = 0; i < hitFlashRenderers.Length; i++)
		{
			if (hitFlashRenderers[i] != null)
				hitFlashRenderers[i].color = hitFlashOriginalColors[i];
		}
		hitFlashRenderers = null;
		hitFlashOriginalColors = null;
	}

	/// <summary>
	/// Skipped while shaking or disappearing; a running lunge is undone before a new one starts.
	/// </summary>
	private void PlayThrowLunge(Vector2 direction)
	{
		if (isDisappearing || isShaking)
			return;

		if (coroutineThrowLunge != null)
		{
			StopCoroutine(coroutineThrowLunge);
			RestoreThrowLungeVisuals();
		}
		coroutineThrowLunge = StartCoroutine(IEThrowLunge(direction));
	}

	private IEnumerator IEThrowLunge(Vector2 direction)
	{
		if (skinManager == null)
			skinManager = GetComponentInChildren<SkinManager>();

		throwLungeSkin = skinManager != null ? skinManager.transform : null;
		if (throwLungeSkin == null)
			yield break;

		throwLungeSkinOrigin = throwLungeSkin.localPosition;

		Vector2 dir = direction;
		// A near-zero direction falls back to the side the skin faces.
		if (dir.sqrMagnitude < 0.01f)
			dir = IsLeftSide() ? Vector2.left : Vector2.right;
		dir.Normalize();

		throwLungeSkin.localPosition = throwLungeSkinOrigin + (Vector3)(dir * THROW_LUNGE_DISTANCE);

		yield return new WaitForSeconds(THROW_LUNGE_HOLD);

		if (throwLungeSkin != null)
		{
			LeanTween.moveLocal(throwLungeSkin.gameObject, throwLungeSkinOrigin, THROW_LUNGE_RETURN);
		}

		yield return new WaitForSeconds(THROW_LUNGE_RETURN);

		RestoreThrowLungeVisuals();
		coroutineThrowLunge = null;
	}

	/// <summary>
	/// Cancels the return tween and puts the skin back at its stored offset.
	/// </summary>
	private void RestoreThrowLungeVisuals()
	{
		if (throwLungeSkin != null)
		{
			LeanTween.cancel(throwLungeSkin.gameObject);
			throwLungeSkin.localPosition = throwLungeSkinOrigin;
		}

		throwLungeSkin = null;
	}

	private bool IsPlayerCombatSelected()
	{
		return CombatTargetManager.Instance != null
			&& CombatTargetManager.Instance.CurrentTarget == this;
	}

	/// <summary>Only attackable wilds show the combat HUD.</summary>
	private bool IsWildActivelyInCombat() => IsWild() && !string.IsNullOrEmpty(CurrentPlayernameTarget);

	/// <summary>
	/// Dead or disappearing pets hide the button. Both kinds show it while pinned, hovered, in the
	/// sticky window or with the pointer on the button; wilds also show it while combat-selected.
	/// Nearby plant or ore buttons take priority.
	/// </summary>
	private bool WantsManageActionVisible()
	{
		if (IsDead() || isDisappearing)
			return false;
		// One world button at a time: defer [Gérer] to plant/ore when both are in range.
		// [Attaque] wild stays independent. Selected wild owns chrome over plant clusters.
		if (ShouldDeferManageToPlantPriority())
			return false;
		if (IsWild())
		{
			if (IsPlayerCombatSelected())
				return true;
			if (isInterfacePinned || _ownedPetMouseOver)
				return true;
			if (_manageHoverStickyUntil > Time.unscaledTime)
				return true;
			// Counting the pointer on the button itself keeps it up while the cursor moves from
			// the pet onto it.
			if (IsPointerOverMyManageButton())
				return true;
			return false;
		}

		if (isInterfacePinned || _ownedPetMouseOver)
			return true;
		if (_manageHoverStickyUntil > Time.unscaledTime)
			return true;
		if (IsPointerOverMyManageButton())
			return true;
		return false;
	}

	/// <summary>
	/// Pet [Gérer] yields to nearby plant/ore chrome for the local player.
	/// Selected wilds still win.
	/// </summary>
	private bool ShouldDeferManageToPlantPriority()
	{
		if (IsWild() && IsPlayerCombatSelected())
			return false;
		return UIMapElementActionButton.HasNearbyPlantOrOreChromeForLocalPlayer();
	}

	/// <summary>[Attaque] — non-dead wilds only; independent of [Gérer].</summary>
	private bool WantsAttackActionVisible()
	{
		if (!IsWild() || IsOwnedTeamPet() || IsDead() || isDisappearing)
			return false;
		if (isInterfacePinned || _ownedPetMouseOver)
			return true;
		if (_manageHoverStickyUntil > Time.unscaledTime)
			return true;
		if (IsPointerOverMyManageButton())
			return true;
		if (IsPlayerCombatSelected())
			return true;
		return false;
	}

	/// <summary>
	/// Called every frame while hover state is active, so the button is rebuilt only when layout,
	/// existence or the attack icon state changes.
	/// </summary>
	private void RefreshManageActionButton()
	{
		bool wantManage = WantsManageActionVisible();
		bool wantAttack = WantsAttackActionVisible();

		if (!wantManage && !wantAttack)
		{
			if (_manageButtonWanted || actionButton != null)
				HideActionButton();
			_manageButtonWanted = false;
			_lastWantManage = false;
			_lastWantAttack = false;
			_attackIconApplied = false;
			// Closing the sticky window here means a later refresh does not bring the button back.
			_manageHoverStickyUntil = 0f;
			return;
		}

		bool layoutChanged = wantManage != _lastWantManage || wantAttack != _lastWantAttack;
		// Touch Attaque: re-apply icon after dual→single layout transition (Hide / ShowDual race).
		bool needsRebuild = !_manageButtonWanted
			|| actionButton == null
			|| layoutChanged
			|| (wantAttack && !_attackIconApplied);
		if (needsRebuild)
		{
			ShowActionButton(wantManage, wantAttack);
			_attackIconApplied = wantAttack;
		}
		_manageButtonWanted = true;
		_lastWantManage = wantManage;
		_lastWantAttack = wantAttack;
	}

	/// <summary>
	/// Raycasts the UI at the mouse position and matches the button root or any child; the static
	/// result list is reused.
	/// </summary>
	private bool IsPointerOverMyManageButton()
	{
		if (actionButton == null || EventSystem.current == null)
			return false;

		s_uiRaycastHits.Clear();
		var ped = new PointerEventData(EventSystem.current)
		{
			position = Input.mousePosition
		};
		EventSystem.current.RaycastAll(ped, s_uiRaycastHits);
		Transform actionRoot = actionButton.transform;
		for (int i = 0; i < s_uiRaycastHits.Count; i++)
		{
			GameObject go = s_uiRaycastHits[i].gameObject;
			if (go == null) continue;
			if (go.transform == actionRoot || go.transform.IsChildOf(actionRoot))
				return true;
		}
		return false;
	}

	/// <summary>
	/// With both wanted, attack is the primary action and manage the secondary.
	/// </summary>
	private void ShowActionButton(bool wantManage, bool wantAttack)
	{
		if (!wantManage && !wantAttack)
			return;

		if (actionButton == null)
			actionButton = UIMapElementActionButton.FindOrCreate(gameObject, true);

		if (actionButton == null)
			return;

		Sprite manageSprite = GetPetManagerActionSprite();
		Sprite attackSprite = GetAttackActionSprite();

		// Both wanted: attack as primary action, manage as secondary.
		if (wantAttack && wantManage)
		{
			actionButton.SetActionsAndShow(
				() => OnClickPetAttack(),
				transform,
				attackSprite,
				primaryFullColor: false,
				onClickSecondary: () => OnClickPetManager(),
				secondarySprite: manageSprite,
				secondaryFullColor: false,
				secondaryUsesShortcut: true);
			return;
		}

		if (wantAttack)
		{
			actionButton.SetActionsAndShow(
				() => OnClickPetAttack(),
				transform,
				attackSprite,
				primaryFullColor: false,
				onClickSecondary: null,
				secondarySprite: null,
				secondaryFullColor: false,
				secondaryUsesShortcut: true);
			return;
		}

		actionButton.SetActionsAndShow(
			() => OnClickPetManager(),
			transform,
			manageSprite,
			primaryFullColor: false,
			onClickSecondary: null,
			secondarySprite: null,
			secondaryFullColor: false,
			secondaryUsesShortcut: true);
	}

	/// <summary>
	/// Magnifying-glass icon for the manage action.
	/// </summary>
	private static Sprite GetPetManagerActionSprite()
	{
		if (s_petManagerActionSprite != null)
			return s_petManagerActionSprite;

		// Fall back to LoadAll when the texture is imported as a multi-sprite sheet.
		s_petManagerActionSprite = Resources.Load<Sprite>("UIIcons/magnifying-glass");
		if (s_petManagerActionSprite == null)
		{
			var multi = Resources.LoadAll<Sprite>("UIIcons/magnifying-glass");
			if (multi != null && multi.Length > 0)
				s_petManagerActionSprite = multi[0];
		}

		if (s_petManagerActionSprite == null && RessourcesManager.Main != null)
			s_petManagerActionSprite = RessourcesManager.Main.SPRITE_MAKE_ACTION_HAND_CIRCLED;

		return s_petManagerActionSprite;
	}

	/// <summary>
	/// Attack action icon: spinning sword, falling back to the magic ball spell icon.
	/// </summary>
	private static Sprite GetAttackActionSprite()
	{
		Sprite sword = null;
		if (RessourcesManager.Main != null)
			sword = RessourcesManager.Main.GetAttackActionSpriteOrFallback();

		if (sword == null)
			sword = LoadSpinningSwordDirect();

		if (sword != null)
			return sword;

		Debug.LogWarning("Pet Attack icon: spinning-sword not found — check Resources/UIIcons/spinning-sword");

		SpellCatalog.SpellDef def = SpellCatalog.Get("magic_ball");
		Sprite fallback = SpellIconLoader.Get(def != null ? def.iconIndex : 0);
		return fallback != null ? fallback : SpellIconLoader.Get(0);
	}

	/// <summary>
	/// A failed lookup is not cached, so the next call tries again.
	/// </summary>
	private static Sprite LoadSpinningSwordDirect()
	{
		if (s_spinningSwordCached != null)
			return s_spinningSwordCached;

		var multi = Resources.LoadAll<Sprite>("UIIcons/spinning-sword");
		if (multi != null && multi.Length > 0)
		{
			s_spinningSwordCached = multi[0];
			return s_spinningSwordCached;
		}

		Sprite single = Resources.Load<Sprite>("UIIcons/spinning-sword");
		if (single != null)
		{
			s_spinningSwordCached = single;
			return s_spinningSwordCached;
		}

		return s_spinningSwordCached;
	}

	/// <summary>
	/// Drops the reference so the next show asks UIMapElementActionButton for a fresh button.
	/// </summary>
	private void HideActionButton()
	{
		if (actionButton != null)
		{
			actionButton.HideDelete();
			actionButton = null;
		}
	}

	private void ShowTouchSecondaryAttack()
	{
		UIMapElementActionButton.RefreshMobileTouchHud();
	}

	private void HideTouchSecondaryAttack()
	{
		UIMapElementActionButton.RefreshMobileTouchHud();
	}

	/// <summary>
	/// Same dispatch as desktop LT/Alt while this mascot is the combat focus
	/// (mobile hub + hardware aliases).
	/// </summary>
	public bool TryMobileAttackShortcut() => OnClickPetAttack();

	/// <summary>Attack icon for wild pets — mobile hub / mirror art for desktop dual-action.</summary>
	public Sprite GetAttackShortcutSprite() => GetAttackActionSprite();

	/// <summary>Desktop world Attaque icon for floating pill mirror; null if slot/dual not shown.</summary>
	public Image GetWorldAttackIconImageIfAny()
	{
		if (actionButton == null)
			return null;
		return actionButton.GetWorldPrimaryIconImage();
	}

	/// <summary>
	/// Rejects destroyed, non-wild, dead or disappearing pets, sets the combat target, then casts
	/// the magic ball.
	/// </summary>
	private bool OnClickPetAttack()
	{
		if (this == null || gameObject == null || !IsWild() || IsDead() || isDisappearing)
			return false;
		CombatTargetManager.EnsureExists();
		CombatTargetManager.Instance?.SetTarget(this);
		return PanelActionBar.CastSpell("magic_ball");
	}

	/// <summary>
	/// Unpins before opening the manager panel; a dead or destroyed pet only refreshes the mobile
	/// HUD.
	/// </summary>
	private bool OnClickPetManager()
	{
		if (this == null || gameObject == null || IsDead() || isDisappearing)
		{
			UIMapElementActionButton.RefreshMobileTouchHud();
			return false;
		}
		if (PanelPetManager.Instance != null)
		{
			UnpinInterface();
			PanelPetManager.Instance.ShowWithPet(this);
			return true;
		}
		return false;
	}

	// --- Panel Pet Manager public accessors ---

	public int GetLevel()
	{
		return level;
	}

	public float GetCurrentHP()
	{
		return CurrentHP;
	}

	public float GetMaxHP()
	{
		return MaxLife;
	}

	/// <summary>
	/// Ignored when no petData exists; food items are copied only when the server sends them.
	/// </summary>
	internal void ApplyFeedServer(STCFeedPet sData)
	{
		if (petData == null)
			return;
		petData.FriendlyPercentage = sData.friendlyPercentage;
		petData.FullPercentage = sData.fullPercentage;
		if (sData.favFoodItems != null)
		{
			petData.FavFoodItems = sData.favFoodItems;
			this.foodItems = new List<GdbCharacterInventoryItem>(sData.favFoodItems);
		}
		if (PanelPetManager.Instance != null)
			PanelPetManager.Instance.Refresh();
	}

	/// <summary>
	/// Pet info labels may be Text or TMP depending on prefab.
	/// </summary>
	private static void SetLabelText(GameObject go, string text, bool searchChildren)
	{
		if (go == null)
			return;

		if (searchChildren)
		{
			var tmpChild = go.GetComponentInChildren<TMPro.TMP_Text>(true);
			if (tmpChild != null)
			{
				tmpChild.text = text;
				return;
			}

			var uiTextChild = go.GetComponentInChildren<UnityEngine.UI.Text>(true);
			if (uiTextChild != null)
				uiTextChild.text = text;
			return;
		}

		var tmp = go.GetComponent<TMPro.TMP_Text>();
		if (tmp != null)
		{
			tmp.text = text;
			return;
		}

		var uiText = go.GetComponent<UnityEngine.UI.Text>();
		if (uiText != null)
			uiText.text = text;
	}

	public Vector3 offset = new Vector3(0f, 7.5f, 0f); // Offset to position the child object above the parent
	/// <summary>
	/// Base speed shared by every movement mode and multiplied by the mode's factor.
	/// </summary>
	public float speed = 3f;  // Speed of movement
	/// <summary>
	/// Wild stop radius in world units.
	/// </summary>
	public float minDistanceBeforeStop = 0.05f; // Distance threshold to stop moving

	/// <summary>
	/// Seconds between combat destination picks.
	/// </summary>
	private float TIME_BETWEEN_NEW_MOVE_POSITION_COMBAT = 0.45f;
	float MAX_MARGIN_MOVE_X_WHEN_ATTACK = 0.55f; // How far to the side of the player to stay when attacking
	float MAX_DISTANCE_FROM_INITIAL_POSITION = 8f;
	/// <summary>Patrol step between tick destinations.</summary>
	float WANDER_STEP_DISTANCE = 0.8f;
	float MIN_DISTANCE_FROM_TARGET_WHEN_ATTACK = 0.35f;
	float WILD_HOVER_MIN = 0.85f;
	float WILD_HOVER_MAX = 1.55f;
	private float COMBAT_MOVE_SPEED_MULT = 1.7f; // combat approach — glide into attack, not a snap lunge
	/// <summary>Wider probe window so pets find terrain along sweeping paths (not only shallow hugs above the player).</summary>
	float GROUND_PROBE_UP = 3.5f;
	float GROUND_RAY_MAX_DIST = 22f;

	/// <summary>
	/// -1 means no cached combat wild.
	/// </summary>
	private int _ownedCombatWildDbId = -1;

	float TIME_BEFORE_FULL_SIZE_WHEN_APPEARS = 0.2f; // Time before the pet shows its full size when it appears
	/// <summary>
	/// -1 until ApplyOwnedPetData stores the pet's team slot.
	/// </summary>
	private int _ownedTeamSlot = -1;
	public List<GdbCharacterInventoryItem> foodItems = new List<GdbCharacterInventoryItem>();
	/// <summary>
	/// -1 while the pet is alive or not yet seen at zero HP.
	/// </summary>
	private float _zeroHpSinceUnscaled = -1f;

	/// <summary>
	/// Every enabled PetContainer, in enable order; all static searches scan this list.
	/// </summary>
	private static readonly List<PetContainer> s_all = new List<PetContainer>(64);
	/// <summary>
	/// Id-to-instance map for Find; entries at DBId 0 are never stored.
	/// </summary>
	private static readonly Dictionary<int, PetContainer> s_byDbId = new Dictionary<int, PetContainer>(64);
	/// <summary>
	/// Frame of the last aggro rebuild; -1 forces a rebuild on the next query.
	/// </summary>
	private static int s_aggroFrame = -1;
	private static readonly HashSet<string> s_playersWithWildAggro = new HashSet<string>(8);
	/// <summary>
	/// Shared raycast buffer for TryGetGroundYBelow, overwritten on every call.
	/// </summary>
	private static readonly RaycastHit2D[] s_groundHits = new RaycastHit2D[24];
	private static readonly Vector2[] OWNED_IDLE_SLOT_OFFSETS_FALLBACK = new Vector2[]
	{
		new Vector2(-0.55f, 0.85f),
		new Vector2(0.55f, 0.85f)
	};
	private static readonly Vector2[] OWNED_FAINT_SLOT_OFFSETS = new Vector2[]
	{
		new Vector2(-0.28f, -0.38f),
		new Vector2(0.28f, -0.38f)
	};
	/// <summary>
	/// Layer mask passed to both ground raycasts in TryGetGroundYBelow.
	/// </summary>
	private static readonly LayerMask PetGroundMask = 131329;
	private static readonly List<RaycastResult> s_uiRaycastHits = new List<RaycastResult>(16);
	/// <summary>
	/// Last position of each disappeared pet by DBId, kept after the object is destroyed.
	/// </summary>
	private static readonly Dictionary<int, Vector3> lastDeathPositions = new Dictionary<int, Vector3>();
}
