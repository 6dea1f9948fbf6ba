/*
 * Serializable data class with username, room name, initial position and average FPS.
 */
using System;

[Serializable]
public class CTSJoinRoom
{
	public string Username;
    public string Room;
    public float InitialX;
    public float InitialY;
    public float AverageFPSSinceGameStart;
}
