/*
 * Serializable guild messages. Each CTS class carries the arguments of one guild action (create,
 * invite, answer an invite, leave, kick, set role, set message of the day, disband, transfer
 * leadership, sync), and several have no fields at all. The STC classes return a guild snapshot, a
 * received invite or an error text.
 */
using Newtonsoft.Json;

[System.Serializable]
public class CTSGuild_Create { public string name; public string tag; }

[System.Serializable]
public class CTSGuild_Invite { public string targetPlayername; }

[System.Serializable]
public class CTSGuild_RespondInvite { public string guildUuid; public bool accept; }

[System.Serializable]
public class CTSGuild_Leave { }

[System.Serializable]
public class CTSGuild_Kick { public string targetPlayername; }

[System.Serializable]
public class CTSGuild_SetRole { public string targetPlayername; public int role; }

[System.Serializable]
public class CTSGuild_SetMotd { public string motd; }

[System.Serializable]
public class CTSGuild_Disband { }

[System.Serializable]
public class CTSGuild_TransferLeader { public string targetPlayername; }

[System.Serializable]
public class CTSGuild_Sync { }

[System.Serializable]
public class STCGuild_Sync
{
    public GdbGuild guild;
    public GdbGuildMember[] members;
    public GdbGuildInvite[] pendingInvites;
    /// <summary>
    /// Roles are plain ints here and in CTSGuild_SetRole, not an enum type.
    /// </summary>
    public int myRole;
}

[System.Serializable]
public class STCGuild_InviteReceived { public GdbGuildInvite invite; }

[System.Serializable]
public class STCGuild_Error { public string message; }
