/*
 * Adds nothing to VariableJoystick; it only gives that joystick a separate type.
 */
using UnityEngine;

public class JoystickThrowBall : VariableJoystick
{

}
