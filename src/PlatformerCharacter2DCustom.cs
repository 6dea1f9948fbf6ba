using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Drives the 2D character body: ground, water, jail and paint-bucket detection, slope handling,
/// platform drop-through and the idle freeze that stops sliding.
/// </summary>
public class PlatformerCharacter2DCustom : MonoBehaviour
{
    [SerializeField]
	private float m_MaxSpeed = 10f;
    [SerializeField]
    private float m_JumpForce = 400f;
    [Range(0, 1)]
    [SerializeField]
    private float m_CrouchSpeed = .36f;
    [SerializeField]
    private bool m_AirControl;
    [SerializeField]
    private LayerMask m_WhatIsGround;

    private Transform m_GroundCheck;
    const float k_GroundedRadius = .2f;

    public bool IsGrounded;
    public bool IsHittingLeft = false;
    public bool IsHittingRight = false;
    public bool IsFacingRight = true;  
    public bool IsRunning = false;
    public bool IsUserWantPassBelow = false;
    public bool IsSwimming = false;
    public bool IsEnteringWater = false;
    public bool IsInJail = false;
    public bool WasInJail = false;
    public bool IsSitting = false;
    public bool IsSleeping = false;
    public bool IsMakingAction = false;
    public AudioSource audioSourceMovement;
    public AudioSource audioSourceEmotion;

    private Transform m_CeilingCheck;
    const float k_CeilingRadius = .01f;
    private Animator m_Anim;
    private Rigidbody2D m_Rigidbody2D;

    // Slope detection variables
    private bool isOnSlope = false;
    private float slopeAngle = 0f;
    private Vector2 slopeNormalPerp;
    public float slopeFriction = 0.5f; // Friction applied when on slopes

    public Vector2 customForce = Vector2.zero;
    private float enteringWaterTimer = 0f;
    private const float ENTERING_WATER_BLOCK_JUMP_TIME = 0.2f;
    private float passBelowTimer = 0f;
    private const float PASS_BELOW_MIN_TIME_PRESSED_SIMULATION = 0.2f;
    private bool previousIsUserWantPassBelow = false;
    private bool simulatedIsUserWantPassBelow = false;
    private float lastJumpSoundTime = -1f;
    private const float JUMP_SOUND_COOLDOWN = 0.25f;
    private bool wasInWaterPreviousFixedUpdate = false;
    private Vector2 previousVelocity = Vector2.zero;
    private Vector2 previousPosition = Vector2.zero;
    private bool isMovingByHisOwn = false;
    private bool isPhysicsDisabled = false;
    private RigidbodyType2D savedBodyType;
    private bool wasGrounded;

    private SkinManager skinManager;

    public const int LayerColliderPassover = 8;


    public void PlayThrowBall()
    {
        m_Anim.Play("ThrowBall");
    }

    private void Awake()
    {
        // Setting up references.
        m_GroundCheck = transform.Find("GroundCheck");
        m_CeilingCheck = transform.Find("CeilingCheck");
        m_Anim = GetComponentInChildren<Animator>();
        m_Rigidbody2D = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Example with m_MaxSpeed 10: a 20% bonus gives 12, a dash gives 19.2, and being at the weight
    /// limit halves that to 9.6 before the overweight skill bonus.
    /// </summary>
    public float GetSpeed()
    {
        float result = m_MaxSpeed;

        if (PlayerProgressionManager.Instance != null)
        {
            float bonusPct = PlayerProgressionManager.Instance.GetSkillBonusPercent("move_speed");
            bonusPct += PlayerProgressionManager.Instance.GetClothAffixBonusPercent("move_speed");
            result *= SkillCatalog.MultFromPercentBonus(bonusPct);

            if (Time.unscaledTime < PlayerProgressionManager.Instance.DashBonusUntil)
            {
                result *= 1.6f;
            }
        }

        Account account = Engine.GetAccount();
        int invCapBonus = PlayerProgressionManager.Instance != null
            ? PlayerProgressionManager.Instance.GetInventoryCapacityBonus()
            : 0;
        if (account != null
            && CommonSettings.IsInventoryAtOrOverMaxWeight(account.ItemsInventory, account.Level, invCapBonus))
        {
            result *= 0.5f;
            if (PlayerProgressionManager.Instance != null)
            {
                float penaltyBonusPct = PlayerProgressionManager.Instance.GetSkillBonusPercent("overweight_move_speed");
                if (penaltyBonusPct > 0f)
                {
                    result *= SkillCatalog.MultFromPercentBonus(penaltyBonusPct);
                }
            }
        }

        return result;
    }

    public void SetSpeed(float speed)
    {
        this.m_MaxSpeed = speed;
    }


    /// <summary>
    /// The layer switch runs before the ground checks so this step's overlap tests already use the
    /// new layer.
    /// </summary>
    private void FixedUpdate()
    {
        ChangeLayerPassoverIfNeeded();
       
        // All contact flags are rebuilt from scratch every step; anything not found below is
        // false.
        IsGrounded = false;
        IsHittingLeft = false;
        IsHittingRight = false;
        IsSwimming = false;
        IsInJail = false;

        // The player is grounded if a circlecast to the groundcheck position hits anything designated as ground
        // This can be done using layers instead but Sample Assets will not overwrite your project settings.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(m_GroundCheck.position, k_GroundedRadius, m_WhatIsGround);
        bool isOnWater = false;
        for (int i = 0; i < colliders.Length; i++)
        {
            // Any overlap other than this object counts as ground, including water, jail and
            // bucket zones.
            if (colliders[i].gameObject != gameObject)
                IsGrounded = true;

            //If it is a trampoline
            if (colliders[i].bounciness > 1)
            {             
                // Bounciness above 1 marks a trampoline; the velocity is replaced by 15 units
                // straight up, dropping horizontal speed.
                m_Rigidbody2D.linearVelocity = Vector2.up * 10f *1.5f;
            }

            if (colliders[i].tag == "Water")
            {
                isOnWater = true;
                IsSwimming = true;
            }


            if (colliders[i].tag == "PaintBucket")
            {
                BucketPrefab bucket = colliders[i].gameObject.GetComponentInParent<BucketPrefab>();
                if (bucket)
                {
                    CTSApplyEffect cTSApplyEffect = new CTSApplyEffect()
                    {
                        Username = Engine.GetAccount().playername,
                        characterEffect = new CharacterEffect()
                        {
                            EffectType = ApplyEffectType.SET_COLOR,
                            stringValue = RecolorElement.colorToHtmlCode(bucket.color)
                        }
                    };
                    // Sent on every physics step the bucket is touched, not once per contact.
                    Engine.Main.SendClass(cTSApplyEffect);
                }   
            }

            if (colliders[i].tag == "Jail")
            {
                IsInJail = true;
                // The jail panel opens only on the step the player enters a jail zone.
                if (!WasInJail)
                {
                    CanvasInterface.Instance.panelSpecialMapInfo.DisplayJail();
                }
               
            }
        }

        // Detect when player JUST entered water (transition from not in water to in water)
        if (isOnWater && !wasInWaterPreviousFixedUpdate)
        {
            IsEnteringWater = true;
            // Jumping is blocked for 0.2 s after entering water.
            enteringWaterTimer = ENTERING_WATER_BLOCK_JUMP_TIME;
           
            if(Engine.GetAccount().Effects.Count > 0)
            {
                CTSApplyEffect cTSApplyEffect = new CTSApplyEffect()
                {
                    Username = Engine.GetAccount().playername,
                    characterEffect = new CharacterEffect()
                    {
                        EffectType = ApplyEffectType.SET_RESET,                    
                    }
                };
                Engine.Main.SendClass(cTSApplyEffect);
                
            }

            // We also need to send position to server to refresh player area of detection
            CTSCharacterEnterWater cTSCharacterEnterWater = new CTSCharacterEnterWater();
            cTSCharacterEnterWater.username = Engine.GetAccount().playername;
            Engine.Main.SendClass(cTSCharacterEnterWater);

            AudioManager.Instance.PlaySfx(EnumSfx.ENTER_WATER);

            // Auto-fill all buckets in inventory with water on water entry
            Account accountWater = Engine.GetAccount();
            if (accountWater?.ItemsInventory != null)
            {
                int totalBucketsFilled = 0;
                for (int i = 0; i < accountWater.ItemsInventory.Count; i++)
                {
                    GdbCharacterInventoryItem item = accountWater.ItemsInventory[i];
                    if (item != null && item.sprite_id == (int)EnumRessourcesSpriteId.BUCKET_EMPTY)
                        totalBucketsFilled += Math.Max(0, item.quantity);
                }
                if (totalBucketsFilled > 0)
                {
                    accountWater.RemoveInventoryItemFrontendOnly(
                        EnumRessourcesSpriteId.BUCKET_EMPTY, totalBucketsFilled);
                    accountWater.AddInventoryResourceItemFrontendOnly(
                        new SkChestGain[]
                        {
                            new SkChestGain
                            {
                                Type = "resource",
                                Value = ((int)EnumRessourcesSpriteId.BUCKET_FULL_WATER).ToString(),
                                Quantity = totalBucketsFilled
                            }
                        });
                    AudioManager.Instance.PlaySfx(EnumSfx.WATER_SPLASH);
                    PanelInventory.Instance?.Refresh();
                }
            }
        }
        
        // Tick down entering water timer
        if (IsEnteringWater)
        {
            enteringWaterTimer -= Time.fixedDeltaTime;
            if (enteringWaterTimer <= 0f)
            {
                IsEnteringWater = false;
            }
        }
        
        // Must be stored after the entry check above, or every step would look like a fresh entry.
        wasInWaterPreviousFixedUpdate = isOnWater;

        if (WasInJail && !IsInJail)
        {
            CanvasInterface.Instance.panelSpecialMapInfo.StopJail();
        }
        WasInJail = IsInJail;

        float raylength = 0.5f;
        Vector2 position = transform.position;
        position.y -= 0;

        //Check if in front if wall
        int layerNumber = 17; // 2^17 = 131072
        RaycastHit2D hit = Physics2D.Raycast(position, -Vector2.right, raylength, m_WhatIsGround);
        if (hit.collider != null && hit.transform.gameObject.layer == layerNumber)
        {
            IsHittingLeft = true;
        }
        hit = Physics2D.Raycast(position, Vector2.right, raylength, m_WhatIsGround);
        if (hit.collider != null )
        {

            Debug.Log("HitRight ");
            Debug.Log(hit.collider.tag);
            Debug.Log(hit.transform.gameObject.layer);
            Debug.Log(hit.transform.gameObject.tag);


            if (hit.transform.gameObject.layer == layerNumber)
            {
 
                IsHittingRight = true;
            }
            
        }

        m_Anim.SetBool("Ground", IsGrounded);
        m_Anim.SetBool("isSwimming", IsSwimming);

        m_Anim.SetFloat("vSpeed", m_Rigidbody2D.linearVelocity.y);
        
        // Detect if player is on a slope
        DetectSlope();

        // Avoid player sliding on slope when idle
        ManagePhysicsForSlidingPrevention();

        isMovingByHisOwn = false;
    }

    /// <summary>
    /// Idle on a slope between 0.5 and 89 degrees, speeds below 0.2 are zeroed so gravity cannot
    /// start a slide.
    /// </summary>
    private void DetectSlope()
    {
        // Reset slope state
        isOnSlope = false;
        slopeAngle = 0f;

        // Only check for slopes when player is grounded
        if (IsGrounded)
        {
            // Cast a ray downward to detect ground normal
            RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 1.2f, m_WhatIsGround);
            
            if (hit.collider != null)
            {
                // Calculate angle between surface normal and up vector
                slopeAngle = Vector2.Angle(hit.normal, Vector2.up);
                
                // Consider it a slope if angle is greater than threshold (0.5 to 89 degrees)
                if (slopeAngle > 0.5f && slopeAngle < 89f)
                {
                    isOnSlope = true;
                    
                    // Calculate perpendicular vector to the slope for movement direction
                    slopeNormalPerp = new Vector2(hit.normal.y, -hit.normal.x);
                    
                    // Apply slope handling:
                    // - When idle (no movement), stop the player on the slope
                    if (Mathf.Abs(m_Rigidbody2D.linearVelocity.x) < 0.2f && Mathf.Abs(m_Rigidbody2D.linearVelocity.y) < 0.2f)
                    {
                        // Zero out velocity to prevent sliding down slope when idle
                        m_Rigidbody2D.linearVelocity = Vector2.zero;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Anticipates the slope ahead of the player based on movement direction.
    /// Returns the Y offset to apply so the player smoothly transitions onto slopes
    /// instead of colliding with the slope side.
    /// </summary>
    private float DetectSlopeAhead(float directionX)
    {
        // Returns a vertical speed boost, not a distance; it is added to velocity.y in Move.
        if (Mathf.Abs(directionX) < 0.01f || !IsGrounded)
            return 0f;

        float castDistance = 0.4f;
        Vector2 origin = new Vector2(transform.position.x, transform.position.y - 0.3f);
        Vector2 castDir = directionX > 0 ? Vector2.right : Vector2.left;

        RaycastHit2D hit = Physics2D.Raycast(origin, castDir, castDistance, m_WhatIsGround);

        if (hit.collider != null)
        {
            float surfaceAngle = Vector2.Angle(hit.normal, Vector2.up);

            if (surfaceAngle > 1f && surfaceAngle < 70f)
            {
                // Example at speed 10 on a 30 degree slope: tan 30 is about 0.577 giving 5.77, and
                // the factor lerps to 0.8667, so about 5.0.
                float climbOffset = Mathf.Tan(surfaceAngle * Mathf.Deg2Rad) * Mathf.Abs(directionX) * GetSpeed();

                float steepnessFactor = 1f;
                if (surfaceAngle > 45f)
                {
                    steepnessFactor = 0.33f;
                }
                else if (surfaceAngle > 25f)
                {
                    steepnessFactor = Mathf.Lerp(1f, 0.33f, (surfaceAngle - 25f) / 20f);
                }

                return climbOffset * steepnessFactor;
            }
        }

        return 0f;
    }

    public void Move(float directionMovingX, bool IsUserWantCrouch, bool IsUserWantJump, bool attacking, bool isUserWantMove, bool isUserWantPassBelow)
    {
        // Apply air resistance force to slow down over time
        customForce.x = customForce.x / 1.2f; // Air resistance - tweak this value for different air resistance effects

        // Handle the "pass below" state: if user presses downArrow/S and the simulated flag was recently false, simulate hold for some time
        IsUserWantPassBelow = isUserWantPassBelow;

        // A single tap is stretched to at least 0.2 s of drop-through so brief presses still clear
        // the platform.
        if (IsUserWantPassBelow && !previousIsUserWantPassBelow)
        {
            // Start simulation timer when user first presses the button
            passBelowTimer = PASS_BELOW_MIN_TIME_PRESSED_SIMULATION;
            simulatedIsUserWantPassBelow = true;
        }

        if (passBelowTimer > 0f)
        {
            passBelowTimer -= Time.fixedDeltaTime;
            if (passBelowTimer <= 0f)
            {
                passBelowTimer = 0f;
                simulatedIsUserWantPassBelow = IsUserWantPassBelow; // Now allow real state
            }
            else
            {
                simulatedIsUserWantPassBelow = true; // Simulate hold
            }
        }
        else
        {
            simulatedIsUserWantPassBelow = IsUserWantPassBelow; // Normally use real state
        }
        previousIsUserWantPassBelow = IsUserWantPassBelow;

        // If crouching, check to see if the character can stand up
        if (!IsUserWantCrouch && m_Anim.GetBool("Crouch"))
        {
            // Crouch is forced on while the ceiling check overlaps ground, so the character cannot
            // stand up into a roof.
            if (Physics2D.OverlapCircle(m_CeilingCheck.position, k_CeilingRadius, m_WhatIsGround))
            {
                IsUserWantCrouch = true;
            }
        }

        // Any input wakes the character and restores physics frozen by the idle-slide prevention.
        if (IsUserWantJump | IsUserWantCrouch | isUserWantMove | simulatedIsUserWantPassBelow)
        {
            isMovingByHisOwn = true;
            GetComponent<CharacterContainer>().FallAsleep(false,true);

            if (isPhysicsDisabled)
            {
                ReEnablePhysics();
            }

        }

        // Set whether or not the character is crouching in the animator
        m_Anim.SetBool("Crouch", IsUserWantCrouch);


        if (IsUserWantJump | IsUserWantCrouch | isUserWantMove | simulatedIsUserWantPassBelow)
        {
            SetIsSitting(false);
        }
        //only control the player if grounded or airControl is turned on
        if (IsGrounded || m_AirControl)
        {
            // Reduce the speed if crouching by the crouchSpeed multiplier
            directionMovingX = (IsUserWantCrouch ? directionMovingX * m_CrouchSpeed : directionMovingX);

            if (IsHittingRight && directionMovingX > 0
                || IsHittingLeft && directionMovingX < 0
                )
            {
                directionMovingX = 0;
            }


            // The Speed animator parameter is set to the absolute value of the horizontal input.
            m_Anim.SetFloat("Speed", Mathf.Abs(directionMovingX));
            if (Mathf.Abs(directionMovingX) > 0f)
            {
                IsRunning = true;
            }
            else {
                IsRunning = false;
            }




            // Slope detection is now handled in FixedUpdate

            // If on slope, apply special movement handling
            float slopeClimbOffset = 0f;
            // No climb boost on the jump step so it does not add to the jump velocity.
            if (IsGrounded && !IsUserWantJump)
            {
                slopeClimbOffset = DetectSlopeAhead(directionMovingX);
            }

            // Move the character normally (with custom force includes bridge from every building)
            m_Rigidbody2D.linearVelocity = new Vector2(
                directionMovingX * GetSpeed() + customForce.x,
                m_Rigidbody2D.linearVelocity.y + slopeClimbOffset);

            // If the input is moving the player right and the player is facing left...
            if (directionMovingX > 0 && !IsFacingRight)
            {
                // ... flip the player.
                Flip();
            }
            // Otherwise if the input is moving the player left and the player is facing right...
            else if (directionMovingX < 0 && IsFacingRight)
            {
                // ... flip the player.
                Flip();
            }
        }
        // If the player should jump...
        if (IsGrounded & IsUserWantJump && m_Anim.GetBool("Ground"))
        {

            // Play jump sound only when entering jump animation, not during animation
            if (!IsEnteringWater && !IsSwimming && Time.time >= lastJumpSoundTime + JUMP_SOUND_COOLDOWN)
            {
                AudioManager.Instance.PlaySfx(EnumSfx.CHARACTER_JUMP);
                lastJumpSoundTime = Time.time;
            }

            // Add a vertical force to the player.
            IsGrounded = false;
            m_Anim.SetBool("Ground", false);
            // Swimming uses a fixed 300 instead of m_JumpForce; with 400 and mass 1 the set speed
            // is 8.
            float forceY = ((IsSwimming) ? 300f : m_JumpForce) / m_Rigidbody2D.mass * 0.02f;
            Vector2 velocity = m_Rigidbody2D.linearVelocity;
            velocity.y = forceY;
            m_Rigidbody2D.linearVelocity = velocity;
        }
    }

    public void SetIsSitting(bool isSitting = true)
    {
        IsSitting = isSitting;
        m_Anim.SetBool("isSitting", IsSitting);

    }
    public void SetIsSleeping(bool isSleeping = true)
    {
        IsSleeping = isSleeping;
        m_Anim.SetBool("isSleeping", isSleeping);

    }

    public void SetIsMakingAction(bool isMakingAction = true)
    {
        IsMakingAction = isMakingAction;
        if (m_Anim == null)
        {
            m_Anim = GetComponentInChildren<Animator>();
        }
        if (m_Anim != null)
        {
            m_Anim.SetBool("isMakingAction", IsMakingAction);
        }
    }

    public void Update()
    {

         // If we do jump, we need to send position to server to refresh player zone 
        if (previousVelocity.y > 0 && m_Rigidbody2D.linearVelocity.y < 0 && IsGrounded == false)
        {
            GetComponent<CharacterContainer>().SendPosition();
            GetComponent<CharacterContainer>().AddSnapshotSequencePositionToQueue();

        }
        // If we land, we need to send position to server to refresh player zone sp
        else if (wasGrounded == false && IsGrounded == true)
        {
            GetComponent<CharacterContainer>().SendPosition();
            GetComponent<CharacterContainer>().AddSnapshotSequencePositionToQueue();

        }

        GetComponent<CharacterContainer>().enableShadow(IsGrounded);

        // Keep track of previous velocity
        previousVelocity = m_Rigidbody2D.linearVelocity;
       
        // And previous position
        previousPosition = transform.position;

        // And if previous was grounded
        wasGrounded = IsGrounded;
    }

    public void Flip()
    {
        // No need to change FacingRight before since the value will be change over there
        GetComponent<CharacterContainer>().UpdateSide(!IsFacingRight);
    }

    private void ChangeLayerPassoverIfNeeded()
    {

        // Layer 10 while rising or dropping through, so passover platforms do not block; otherwise
        // layer 9 so they hold the player.
        if (m_Rigidbody2D.linearVelocity.y > 0 || (simulatedIsUserWantPassBelow && IsGrounded))
        {
            // Upper layer
            this.gameObject.layer = 10;

            // If user wants to pass below and can pass below the platform, apply downward velocity to actually pass through
            if (simulatedIsUserWantPassBelow && IsGrounded && CanPassBelowThroughPlatform())
            {
                Vector2 currentVelocity = m_Rigidbody2D.linearVelocity;
                // Pushes the body down so it leaves the platform before the layer switches back.
                currentVelocity.y = -5f; // Apply downward velocity to bypass platform
                m_Rigidbody2D.linearVelocity = currentVelocity;
            }
        }
        else
        {
            // Lower layer
            this.gameObject.layer = 9;
        }
    }

    public bool CanPassBelowThroughPlatform()
    {
        if (m_GroundCheck == null)
        {
            return false;
        }

        // Rising faster than 1.25 means mid-jump, not standing on a platform.
        if (m_Rigidbody2D != null && m_Rigidbody2D.linearVelocity.y > 1.25f)
        {
            return false;
        }

        // Prefer to allow passthrough only while effectively standing on the passover layer.
        Collider2D[] overlapColliders = Physics2D.OverlapCircleAll(m_GroundCheck.position, Mathf.Max(0.5f, 0.45f), m_WhatIsGround);
        foreach (Collider2D col in overlapColliders)
        {
            if (col == null || col.gameObject == gameObject)
            {
                continue;
            }

            if (col.gameObject.layer == LayerColliderPassover)
            {
                return true;
            }
        }

        // Fallback for grounded cases where the platform surface is slightly below the ground-check center.
        RaycastHit2D passoverRay = Physics2D.Raycast(m_GroundCheck.position, Vector2.down, 0.55f, m_WhatIsGround);
        if (passoverRay.collider != null
            && passoverRay.collider.gameObject != gameObject
            && passoverRay.collider.gameObject.layer == LayerColliderPassover)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Manages physics when the player is idle on an incline to prevent sliding.
    /// Only works for the local player (IsMine() = true), not for other MMO players.
    /// </summary>
    private void ManagePhysicsForSlidingPrevention()
    {
        // Ensure that it's only the local player
        CharacterContainer characterContainer = GetComponent<CharacterContainer>();
        // Only the local player is frozen; remote characters keep their physics.
        if (characterContainer == null || !characterContainer.IsMine())
        {
            return;
        }

        // Condition to trigger physics disabling:
        // - Must be grounded on the ground below
        // - No input (user not actively moving)
        // - Very low horizontal velocity
        // - Very low vertical velocity
        bool shouldDisablePhysics = 
            IsGrounded &&
            IsOnGroundBelowAndNotTouchingRoof() &&
            !isMovingByHisOwn &&
            Mathf.Abs(m_Rigidbody2D.linearVelocity.x) < 0.1f &&
            Mathf.Abs(m_Rigidbody2D.linearVelocity.y) < 0.1f;

        // Disable physics if conditions are met and physics are not already disabled
        if (shouldDisablePhysics && !isPhysicsDisabled)
        {
            DisablePhysics();
        }
        // Re-enable physics if player moves and physics are currently disabled
        else if (!shouldDisablePhysics && isPhysicsDisabled)
        {
            ReEnablePhysics();
        }
    }
    
    /// <summary>
    /// Temporarily disables physics on the Rigidbody2D to prevent sliding on inclines
    /// </summary>
    private void DisablePhysics()
    {
        // Only a Dynamic body is frozen; other body types leave the flag false so nothing is
        // restored later.
        if (m_Rigidbody2D.bodyType == RigidbodyType2D.Dynamic)
        {
            savedBodyType = RigidbodyType2D.Dynamic;
            m_Rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
            m_Rigidbody2D.linearVelocity = Vector2.zero;
            isPhysicsDisabled = true;
        }
    }

    /// <summary>
    /// Re-enables physics on the Rigidbody2D if it was previously disabled
    /// </summary>
    public void ReEnablePhysics()
    {
        if (isPhysicsDisabled)
        {
            // Restores only if still Kinematic, so a body type set elsewhere meanwhile is kept.
            if (m_Rigidbody2D.bodyType == RigidbodyType2D.Kinematic)
            {
                m_Rigidbody2D.bodyType = savedBodyType;
            }
            isPhysicsDisabled = false;
        }
    }

    /// <summary>
    /// Forces re-enabling of physics regardless of state (exposed for external use)
    /// </summary>
    public void ForceReEnablePhysics()
    {
        if (isPhysicsDisabled)
        {
            ReEnablePhysics();
        }
    }

    /// <summary>
    /// Checks that the player is on the ground below and not touching a static roof.
    /// - If the player is next to a structure with a roof, this method returns false.
    /// - Otherwise returns true when ground is found below the player.
    /// 
    /// This method uses a "wall" raycast above the player: at their sides, they can do whatever they want.
    /// This allows the player to move while touching a wall.
    /// </summary>
    public bool IsOnGroundBelowAndNotTouchingRoof()
    {
        if (m_GroundCheck == null || m_CeilingCheck == null)
        {
            return false;
        }

            // Get different parameters to make things modular
            // (if the character is bigger, its logical body will expand)
        float totalScaleY = Mathf.Abs(transform.lossyScale.y);
        // A near-zero scale falls back to 1 so the probes never collapse to zero length.
        if (totalScaleY < 0.01f)
        {
            totalScaleY = 1f;
        }

        // Lengths and widths are scaled by the character scale
        float hitHalfWidth = 0.30f * totalScaleY;
        float wallTopOffsetY = 0.00f; // No vertical offset from the player's center
        float wallHeight = 0.4f * totalScaleY;

        // Distance to check ground (raycast) below: short distance so the ground is just under the player
       float groundCheckHeight = 0.5f * totalScaleY;

        int passoverLayer = LayerColliderPassover;
        // The passover layer is left out of the roof check so one-way platforms overhead never
        // block a jump.
        LayerMask blockingMask = (int)m_WhatIsGround & ~(1 << passoverLayer);

        // "Wall" raycast: upward at the player's sides — checks that there is nothing above (roof or static wall)
        // In this case, IsOnGroundBelowAndNotTouchingRoof is false
        Vector2 origin = transform.position;
        string[] ignoreInSideCheck = new string[] { "Water", "JumpUpAllowed", "PaintBucket" };
        Vector2 leftSide = new Vector2(origin.x - hitHalfWidth, origin.y + wallTopOffsetY);
        RaycastHit2D hitTopLeft = Physics2D.Raycast(leftSide, Vector2.up, wallHeight, blockingMask);

        // Check if object is a blocking collider before Returning (thanks to LayerMask and Tags)
        if (hitTopLeft.collider != null && hitTopLeft.collider.gameObject != gameObject
            && !Array.Exists(ignoreInSideCheck, tag => tag == hitTopLeft.collider.tag))
        {
            return false;
        }

        Vector2 rightSide = new Vector2(origin.x + hitHalfWidth, origin.y + wallTopOffsetY);
        RaycastHit2D hitTopRight = Physics2D.Raycast(rightSide, Vector2.up, wallHeight, blockingMask);

        // Check if object is a blocking collider before Returning (thanks to LayerMask and Tags)
        if (hitTopRight.collider != null && hitTopRight.collider.gameObject != gameObject
            && !Array.Exists(ignoreInSideCheck, tag => tag == hitTopRight.collider.tag))
        {
            return false;
        }

       

        // Test several points across the player's width: at least one must have ground below
        bool groundBelow = false;
        // Nine rays across the width, 0.075 apart at scale 1, so standing on a ledge edge still
        // counts as grounded.
        int samples = 9;

        for (int i = 0; i < samples; i++)
        {
            float t = (samples > 1) ? (float)i / (samples - 1) : 0f;
            float offsetX = Mathf.Lerp(-hitHalfWidth, hitHalfWidth, t);
            Vector2 groundSample = new Vector2(origin.x + offsetX, origin.y - wallTopOffsetY);
            RaycastHit2D hitBottom = Physics2D.Raycast(groundSample, Vector2.down, groundCheckHeight, m_WhatIsGround);

            if (hitBottom.collider != null && hitBottom.collider.gameObject != gameObject)
            {
                groundBelow = true;
                break;
            }
        }

        return groundBelow;
    }
}
