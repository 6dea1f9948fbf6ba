/*
 * Keeps one static character array, supplied from outside through SetNPCS, and answers lookups
 * against it. It can list every character on a given tile or return the first character whose name
 * matches without regard to case. Lookups return an empty list or null until SetNPCS has been
 * called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

using TMPro;
public class GameManager : MonoBehaviour
{
    public static RaNPCS[] npcs;

    internal static void SetNPCS(RaNPCS[] npcsToSet)
    {
        // Stores the caller's array reference, so later changes to that array's elements show up
        // in lookups.
        npcs = npcsToSet;
    }
    private static bool hasNPCNameInRoom(RoomNameInfoData roomInfo, string npcName)
    {
        return npcs.ToList().Any(npc => npc.name == npcName && npc.tile_y == roomInfo.tileY && npc.tile_x == roomInfo.tileX);
    }

    /// <summary>所有 tile_x/tile_y 与传入一致的 NPC；无则返回空列表。</summary>
    public static List<RaNPCS> GetNPCSForRoom(int tileX, int tileY)
    {
        List<RaNPCS> list = new List<RaNPCS>();
        // Lookups made before SetNPCS return an empty list instead of throwing.
        if (npcs == null)
            return list;

        // Array order is kept. For example, with characters at (2,3), (2,4) and (2,3), the call
        // (2,3) returns the first and the third.
        foreach (var npc in npcs)
        {
            if (npc.tile_x == tileX && npc.tile_y == tileY)
            {
                list.Add(npc);
            }
        }
        return list;
    }
    /// <summary>
    /// 根据名字精准查找 NPC 数据
    /// </summary>
    /// <param name="npcName">NPC 的名字</param>
    /// <returns>找到返回 RaNPCS，没找到返回 null</returns>
    public static RaNPCS FindNpcByName(string npcName)
    {
        if (npcs == null || string.IsNullOrEmpty(npcName))
            return null;

        // The first match wins, so when names differ only in case, the character earlier in the
        // array is returned.
        foreach (var npc in npcs)
        {
            // 使用 OrdinalIgnoreCase 忽略大小写，让策划填错时也能找到
            if (npc != null && string.Equals(npc.name, npcName, StringComparison.OrdinalIgnoreCase))
            {
                return npc;
            }
        }
        return null;
        }


// Start is called once before the first execution of Update after the MonoBehaviour is created
void Start()
    {

        
    }

    // Update is called once per frame
    void Update()
    {

    }
  
}
