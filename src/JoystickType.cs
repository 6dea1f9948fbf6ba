/// <summary>
/// Three joystick modes, numbered by declaration order: Fixed 0, Floating 1, Dynamic 2.
/// </summary>
public enum JoystickType { Fixed, Floating, Dynamic }
