/*
 * Turns keyboard, mouse and on-screen joystick input into movement, jump and magic-ball requests
 * for the character component on the same object. Update polls jump and throw input each frame,
 * charges jump energy when a jump is accepted, and stores the request in m_Jump and m_Attacking.
 * FixedUpdate reads direction and crouch, passes everything to Move, then clears both flags. Both
 * loops stop early while the engine is soft-reconnecting. The direction, jump and pass-below
 * queries return false while a UI input field has focus.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(PlatformerCharacter2DCustom))]
public class Platformer2DUserControlCustom : MonoBehaviour
{
    private PlatformerCharacter2DCustom m_Character;
    private bool m_Jump;
    private bool m_Attacking;
    public AudioSource audioSourceEmotion;

    [SerializeField]
    private float slopeForce; //slope force to make our player stick to the ground when placed on the slope
    [SerializeField]
    private float slopeForceRayLength; // length of the slope force ray length from the player center point   

    [SerializeField]
    private float characterHeight; // the height of the players collider

    /// <summary>
    /// Milliseconds from DateTime ticks, set at construction, so even the first jump must wait out
    /// the 50 ms gap.
    /// </summary>
    public long lastJumpTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

    private void Awake()
    {
        m_Character = GetComponent<PlatformerCharacter2DCustom>();
    }

    private void Update()
    {
        if (Engine.IsSoftReconnecting)
        {
            return;
        }

        long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        // Minimum gap in milliseconds between accepted jumps: with a last jump at 1000, a press at
        // 1040 is not polled, while one at 1051 is.
        long jumpdelta = 50;

        // While a jump is still pending for FixedUpdate, no new jump input is polled, so one key press
        // cannot queue two jumps.
        if (!m_Jump
            && lastJumpTime< now - jumpdelta
            && !CanvasInterface.IsUserBusyWithInterfaceInputfield())
        {
            m_Jump = IsUserWantJump();

            // Energy is deducted here, once per accepted jump, before FixedUpdate applies the jump
            // itself.
            if (m_Jump
                && m_Character.IsOnGroundBelowAndNotTouchingRoof()
                && !m_Character.IsEnteringWater)
            {
                float jumpCost = CommonSettings.AMOUNT_ENERGY_JUMP;
                if (PlayerProgressionManager.Instance != null)
                {
                    // Without a progression manager the base jump cost is charged unchanged.
                    jumpCost = PlayerProgressionManager.Instance.AdjustedJumpEnergyCost(jumpCost);
                }

                Engine.Main.RemoveMyEnergyFullFlow(jumpCost);

                lastJumpTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
            else
            {
                // Rejected jumps are cleared so FixedUpdate never receives them.
                m_Jump = false;
            }
        }

        if (FeaturesManager.Instance.ThrowBallEnabled && !PanelCraftingTable.IsCraftMiniGameConsumingInput()
            && !CanvasInterface.IsUserBusyWithInterfaceInputfield())
        {
            bool throwStarted = (Engine.Main.isCursorHitEnabled && Input.GetMouseButtonUp(0))
                               || (CanvasInterface.Instance != null && CanvasInterface.Instance.IsJoystickThrowBallTriggered());

            bool chargeStarted = Input.GetKeyDown(KeyCode.Space);
            bool chargeHeld = Input.GetKey(KeyCode.Space);

            // Any of the three counts as attacking, so holding space keeps the flag set each frame
            // until FixedUpdate consumes it.
            m_Attacking = throwStarted || chargeStarted || chargeHeld;

            // A mouse release or joystick trigger casts at once; otherwise the space key state
            // drives the charge polling.
            if (throwStarted)
            {
                PanelActionBar.CastSpell("magic_ball");
            }
            else
            {
                PanelActionBar.PollMagicBallThrow(chargeStarted, chargeHeld);
            }
        }
    }


    private void FixedUpdate()
    {
        if (Engine.IsSoftReconnecting)
        {
            m_Jump = false;
            m_Attacking = false;
            // A neutral Move call keeps the character from getting any direction, jump or attack
            // while reconnecting.
            m_Character.Move(0f, false, false, false, false, false);
            return;
        }

        bool m_IsUserWantCrouch = Input.GetKey(KeyCode.LeftShift);

       

        bool isUserWantMove = false;
        float directionMovingX = 0f;
        // Left is checked first, so it wins when both directions are held.
        if (IsUserWantGoLeft())
        {
            directionMovingX = -1f;
            isUserWantMove = true;
        }
        else if (IsUserWantGoRight())
        {
            directionMovingX = 1f;
            isUserWantMove = true;

        }
        else
        {
            directionMovingX = 0; // You are not moving
        }
        bool isUserWantPassBelow = IsUserWantPassBelow();

        // Horizontal direction and pass-below are cleared here, but crouch is not.
        if (CanvasInterface.IsUserBusyWithInterfaceInputfield())
        {
            directionMovingX = 0;
            isUserWantPassBelow = false;
        }

        m_Character.Move(directionMovingX, m_IsUserWantCrouch, m_Jump, m_Attacking, isUserWantMove: isUserWantMove, isUserWantPassBelow: isUserWantPassBelow);
        // The jump and attack requests are consumed once per physics step so they cannot fire twice.
        m_Jump = false;
        m_Attacking = false;
    }

    private bool OnSlope()
    {
        if (IsUserWantJump())
            return false;

        RaycastHit hit;
        // A 3D downward ray of length characterHeight / 2 × slopeForceRayLength, for example 2 / 2
        // × 1.5 = 1.5. Any hit normal that is not exactly up counts as a slope. The method returns
        // false outright while jump is held.
        if (Physics.Raycast(this.transform.position, Vector3.down, out hit, (characterHeight / 2) * slopeForceRayLength))
            if (hit.normal != Vector3.up)
            {
                print("OnSlope");
                return true;
            }
        return false;

    }


    public bool IsUserWantGoLeft()
    {
        return !CanvasInterface.IsUserBusyWithInterfaceInputfield() && (Input.GetKey(KeyCode.LeftArrow) || (CanvasInterface.Instance && CanvasInterface.Instance.IsUserWantGoLeft()));
    }

    public bool IsUserWantGoRight()
    {
        return !CanvasInterface.IsUserBusyWithInterfaceInputfield() && (Input.GetKey(KeyCode.RightArrow) || (CanvasInterface.Instance  && CanvasInterface.Instance.IsUserWantGoRight()));
    }

    public bool IsUserWantJump()
    {
        return !CanvasInterface.IsUserBusyWithInterfaceInputfield() && (Input.GetKey(KeyCode.UpArrow) || (CanvasInterface.Instance && CanvasInterface.Instance.IsUserWantJump()));
    }

    public bool IsUserWantPassBelow()
    {
        return !CanvasInterface.IsUserBusyWithInterfaceInputfield() && (Input.GetKey(KeyCode.DownArrow) || (CanvasInterface.Instance && CanvasInterface.Instance.IsUserWantPassBelow()));
    }
}
