/*
 * Serializable data class with the sender name and a smiley index.
 */
using System;

[Serializable]
public class CTSSendPlayerSmiley
{
	public string From;
    public int IndexSmiley;
}
