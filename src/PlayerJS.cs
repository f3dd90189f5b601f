/*
 * Provides the script-side player API for the Jurassic JavaScript engine. Each [JSFunction] static
 * method becomes a callable on this object and acts on GlobalHook.currentPlayer, returning false
 * or doing nothing when no player is set. Quest flags live in the player's CustomData under
 * "Flag_" keys. Daily and hourly cooldowns live under "TimerPuppetDaily_" keys that hold DateTime
 * tick deadlines. Calls that grant quests or change items return early on clients, so scripts only
 * take effect through the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jurassic;
using Jurassic.Library;
using UnityEngine;

public class PlayerJS : ObjectInstance
{
    public PlayerJS(ScriptEngine engine)
        : base(engine)
    {
        // Registers the attributed static methods with the engine so scripts can call them by
        // their Name.
        this.PopulateFunctions();
    }

    #region Quest
    [JSFunction(Name = "HasFlag")]
    public static bool HasFlag(string flag)
    {
        if (GlobalHook.currentPlayer == null)
            return false;
        // Only the key's presence counts, not its stored value.
        return GlobalHook.currentPlayer.CustomData._data.ContainsKey("Flag_" + flag);
    }

    [JSFunction(Name = "SetFlag")]
    public static void SetFlag(string flag)
    {
        if (GlobalHook.currentPlayer == null)
            return;
        GlobalHook.currentPlayer.CustomData.@set("Flag_" + flag, true);
    }

    [JSFunction(Name = "UnsetFlag")]
    public static void UnsetFlag(string flag)
    {
        if (GlobalHook.currentPlayer == null)
            return;
        // Removes the key from the raw dictionary so HasFlag then returns false; a flag that was
        // never set is ignored.
        if (GlobalHook.currentPlayer.CustomData._data.ContainsKey("Flag_" + flag))
            GlobalHook.currentPlayer.CustomData._data.Remove("Flag_" + flag);
    }

    [JSFunction(Name = "GiveTask")]
    public static void GiveTask(string guid)
    {
        if (GlobalHook.currentPlayer == null)
            return;

        // Quests are only added on the server, and client calls are silently dropped.
        if (gc.net.IsClient)
            return;

        GlobalHook.currentPlayer.Stats.quests.AddQuest(guid, 0);
    }

    [JSFunction(Name = "HasTaskComplete")]
    public static bool HasTaskComplete(string guid)
    {
        if (GlobalHook.currentPlayer == null)
            return false;
        // The guid is resolved to its QuestData, and completion is checked by membership of that
        // object; unknown guids count as incomplete.
        QuestData quest = EGame.i.getDatabase().getTangible<QuestData>(guid);
        if (quest == null)
            return false;
        return GlobalHook.currentPlayer.Stats.quests.completedQuests.Contains(quest);
    }

    [JSFunction(Name = "HasTaskActive")]
    public static bool HasTaskActive(string guid)
    {
        if (GlobalHook.currentPlayer == null)
            return false;
        foreach(Quest q in GlobalHook.currentPlayer.Stats.quests.activeQuests)
        {
            // Active quests are matched by guid string rather than looked up in the database.
            if (q.data.guid == guid)
                return true;
        }
        return false;
    }

    #endregion
    
    [JSFunction(Name = "TeleportToMasterCryopod")]
    public static void TeleportToMasterCryopod()
    {
        if (GlobalHook.currentPlayer == null)
            return;
        // Warps the player to the middle of the master cryopod's placeable in the overworld.
        EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, GlobalHook.currentPlayer, EGame.i.getOverworld(), false, true);
    }

    #region Daily Stuff

    [JSFunction(Name = "IsDailyAvailable")]
    public static bool IsDailyAvailable(string npcGUID)
    {
        if (GlobalHook.currentPlayer == null)
            return false;

        long savedtimer = 0;

        GlobalHook.currentPlayer.CustomData.get<long>("TimerPuppetDaily_" + npcGUID, out savedtimer);

        Debug.Log("COMPARISON: " + DateTime.Now.Ticks + " is larger than " + savedtimer + "; result " + (savedtimer - DateTime.Now.Ticks) );

        // The daily is available once the current local tick count passes the stored deadline;
        // DateTime.Now is local time, so clock changes shift it.
        if (DateTime.Now.Ticks > savedtimer)
        {
            return true;
        }
        return false;
    }

    [JSFunction(Name = "SetDailyTime")]
    public static void SetDailyTime(string npcGUID)
    {
        if (GlobalHook.currentPlayer == null)
            return;
        Debug.Log("Setting: TimerPuppetDaily_" + npcGUID + " to " + (DateTime.Now.Ticks + 792000000000));
        // Deadlines are tick counts of 100 ns each, so 792000000000 ticks is 79200 s.
        GlobalHook.currentPlayer.CustomData.set("TimerPuppetDaily_" + npcGUID , DateTime.Now.Ticks + 792000000000);    // adds 22 hours
    }

    [JSFunction(Name = "SetHourlyTime")]
    public static void SetHourlyTime(string npcGUID)
    {
        if (GlobalHook.currentPlayer == null)
            return;
        Debug.Log("Setting: TimerPuppetDaily_" + npcGUID + " to " + (DateTime.Now.Ticks + 36000000000));
        // Writes the same TimerPuppetDaily_ key as SetDailyTime, so whichever ran last sets the
        // deadline that IsDailyAvailable checks.
        GlobalHook.currentPlayer.CustomData.set("TimerPuppetDaily_" + npcGUID, DateTime.Now.Ticks + 36000000000);    // adds 1 hour
    }
    #endregion

    #region Shop Env
    [JSFunction(Name = "HasScienceXP")]
    public static bool HasScienceXP(int amount)
    {
        if (GlobalHook.currentPlayer == null)
            return false;
        // Unlike the item calls, this check also runs on clients.
        return GlobalHook.currentPlayer.Stats.attributes[PlayerAttribute.ScienceXP] >= amount;
    }

    [JSFunction(Name = "AddRewardItem")]
    public static void AddRewardItem(string itemGUID, int charges)
    {
        if (gc.net.IsClient || GlobalHook.currentPlayer == null)
            return;
        // The reward item is described only by its guid and charge count.
        Item itemTemplate = new Item() { TangibleGUID = itemGUID, Charges = charges };
        if (itemTemplate != null)
            GlobalHook.currentPlayer.Container.AddReward(itemTemplate);
    }


    #endregion

    #region Things that aren't implemented api side yet
    [JSFunction(Name = "HasItem")]
    public static bool HasItem(string itemGUID, int charges)
    {
        if (gc.net.IsClient || GlobalHook.currentPlayer == null)
            return false;
        // Compares the inventory total for the guid with the requested charges; clients always get
        // false whatever the player holds.
        if (GlobalHook.currentPlayer.Container.inventory.getTotal(itemGUID) >= charges)
            return true;
        return false;
    }

    [JSFunction(Name = "TakeItem")]
    public static void TakeItem(string itemGUID, int charges)
    {
        if (gc.net.IsClient || GlobalHook.currentPlayer == null)
            return;
        // Removes the given number of charges for the guid, on the server only.
        GlobalHook.currentPlayer.Container.inventory.RemoveCharge(itemGUID, charges);
    }
    #endregion
}
