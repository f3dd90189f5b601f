/*
 * Wraps the native SteamVent library through P/Invoke and keeps a static cache of the user's Steam
 * inventory. Initialize starts the library and requests an inventory refresh. Each
 * RunSteamCallback call fetches one event, and on an inventory event OnSteamEvent rebuilds the
 * product-guid and item-definition lists, then calls ItemClaimAPI.SendList. HasItemDefinition,
 * HasDeveloperAccess and GetOwnedProducts read only this cache, so they report nothing owned until
 * the first inventory event has been handled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class SteamAPI
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void CSharpSteamEvent(SteamEventType steamEvent);

    /// <summary>
    /// Matched as a substring: an item string containing it is split on commas into several guids.
    /// </summary>
    private const string CSteamInventory_Whole = "WHOLE_PRODUCT";

    [DllImport(@"SteamVent")]
    private static extern bool CSteam_Init();

    [DllImport(@"SteamVent")]
    public static extern void CSteam_Shutdown();

    [DllImport(@"SteamVent")]
    private static extern SteamEventType CSteam_RunCallbacks();

    [DllImport(@"SteamVent")]
    public static extern UInt64 CSteam_GetUserSteamID();

    [DllImport(@"SteamVent")]
    private static extern IntPtr CSteam_GetUserSteamPersonaName();

    [DllImport(@"SteamVent")]
    private static extern IntPtr CSteamInventory_GetItemTangibleGUID(int index);

    [DllImport(@"SteamVent")]
    private static extern int CSteamInventory_GetCount();

    [DllImport(@"SteamVent")]
    private static extern int CSteamInventory_GetItemDefinition(int index);

    [DllImport(@"SteamVent")]
    public static extern void CSteamInventory_Refresh();

    [DllImport(@"SteamVent")]
    public static extern void CGameServer_Init(int port, string version);

    [DllImport(@"SteamVent")]
    public static extern void StartServer();

    // Achievements
    [DllImport(@"SteamVent")]
    public static extern long CSteamAchievements_GetAppID();

    [DllImport(@"SteamVent")]
    public static extern bool CSteam_GetHasDLC(long appID);

    [DllImport(@"SteamVent")]
    public static extern bool CSteamAchievements_SetAchievement(string achievementName);

    [DllImport(@"SteamVent")]
    public static extern bool CSteamAchievements_ProgressStat(string statName);

    [DllImport(@"SteamVent")]
    public static extern bool CSteamAchievements_ProgressStatAmount(string statName, int amount);

    // C# area
    private static List<string> ownedProductGUIDs = new List<string>();
    private static List<int> ownedItemDefintionIDs = new List<int>();

    public static string GetPersonaName()
    {
        // PtrToStringAnsi copies the native ANSI string into a managed string; a null pointer
        // yields null.
        return Marshal.PtrToStringAnsi(CSteam_GetUserSteamPersonaName());
    }

    public long GetAppID()
    {
        return CSteamAchievements_GetAppID();
    }

    public static bool Initialize()
    {
        // The inventory refresh is requested only when initialisation succeeded.
        bool result = CSteam_Init();


        if (result == true)
        {
            // We don't need a refresh but its good to prevent future bugs.
            CSteamInventory_Refresh();
        }

        return result;
    }

    // Returns true if we have access to developer features of the project.
    public static bool HasDeveloperAccess()
    {
        // Delegates to HasItemDefinition, so it is false until an inventory event has filled the
        // cache.
        return HasItemDefinition(101);
    }

    public static bool HasItemDefinition(int id)
    {
        foreach (int i in ownedItemDefintionIDs)
        {
            if (i == id)
                return true;
        }

        return false;
    }

    public static List<string> GetOwnedProducts()
    {
        // Returns the live cached list itself, so callers see it cleared and refilled on the next
        // inventory event.
        return ownedProductGUIDs;
    }

    public static void RunSteamCallback()
    {
        SteamEventType evt = CSteam_RunCallbacks();

        // no event
        if (evt == SteamEventType.None)
            return;

        OnSteamEvent(evt);
    }

    private static void OnSteamEvent(SteamEventType steamEvent)
    {
        switch (steamEvent)
        {
            case SteamEventType.Inventory_FullUpdate:
            case SteamEventType.Inventory_Result:

                // Clearing both lists first makes the cache reflect only the inventory reported by
                // this event.
                ownedProductGUIDs.Clear();
                ownedItemDefintionIDs.Clear();

                // The native count is queried again on every iteration.
                for (int i = 0; i < CSteamInventory_GetCount(); i++)
                {
                    string tangibleGUIDs = Marshal.PtrToStringAnsi(CSteamInventory_GetItemTangibleGUID(i));

                    if (tangibleGUIDs != string.Empty)
                    {
                        string[] guids = null;
                        // whole product
                        if (tangibleGUIDs.Contains(CSteamInventory_Whole))
                        {
                            // e.g. "WHOLE_PRODUCT,x,y" splits into three entries, the marker among
                            // them, and each is added only once.
                            guids = tangibleGUIDs.Split(new char[] { ',' }, StringSplitOptions.None);
                            foreach (string str in guids)
                            {
                                if (!ownedProductGUIDs.Contains(str))
                                {
                                    ownedProductGUIDs.Add(str);
                                }
                            }
                        }
                        // product or something else.
                        else
                        {
                            if (!ownedProductGUIDs.Contains(tangibleGUIDs))
                            {
                                ownedProductGUIDs.Add(tangibleGUIDs);
                            }
                        }
                    }

                    // The definition ID is recorded for every item, including items whose guid
                    // string is empty, and duplicates are kept.
                    ownedItemDefintionIDs.Add(CSteamInventory_GetItemDefinition(i));

                }


                ItemClaimAPI.SendList();
                break;
        }
    }
}
