/*
 * Connects the avatar screens of the Coherent UI layer to AvatarSave: Bind registers six named
 * events, and each handler turns UI arguments into save operations or AvatarInfo display objects.
 * Single-player handlers reload the list from disk with LoadAvatars on every call. Multiplayer
 * handlers use the cached AvatarSave.NetworkAvatars and forward create, select and delete to
 * ENet's local player link. An index from the UI is resolved against that fresh or cached list, so
 * it names the intended avatar only if the order matches the list the UI last received.
 * getAvatarBlob builds display data either from raw customization indexes for previews or from a
 * stored save.
 */
using Coherent.UI;
using Coherent.UI.Binding;

public class AvatarSaveUIAPI {
    public static void Bind() {
       UIManager.RegisterEvent("CreateAvatar", new System.Action<bool, string, bool, int[]>(CreateAvatar));
       UIManager.RegisterEvent("GetAvatarList", new System.Func<bool, AvatarInfo[]>(GetAvatarList));
       UIManager.RegisterEvent("SelectAvatar", new System.Func<bool, int, int>(SelectAvatar));
       UIManager.RegisterEvent("GetAvatarPreview", new System.Func<bool, int[], AvatarInfo>(GetAvatarPreview));
       UIManager.RegisterEvent("DeleteAvatar", new System.Func<bool, int, AvatarInfo[]>(DeleteAvatar));
       UIManager.RegisterEvent("GetPlayerAvatar", new System.Func<AvatarInfo>(GetPlayerAvatar));
    }

    /// <summary>
    /// Single player deletes the file at once. Multiplayer only sends the request on, so the
    /// returned list is built from NetworkAvatars as it stands.
    /// </summary>
    static AvatarInfo[] DeleteAvatar(bool singlePlayer, int index) {
        AvatarSave[] list = null;
        if (singlePlayer) {
            list = AvatarSave.LoadAvatars();
        } else {
            list = AvatarSave.NetworkAvatars;
        }
        if (singlePlayer) {
            AvatarSave.DeleteAvatar(list[index]);
        } else {
            ENet.i.localPlayerLink.DeleteAvatar(list[index].name);
        }
        return GetAvatarList(singlePlayer);   
    }
    
    /// <summary>
    /// customizations holds head, hair, hair colour and accessory indexes in that order, the same
    /// order GetAvatarPreview passes on.
    /// </summary>
    static void CreateAvatar(bool singlePlayer, string name, bool isMale, int[] customizations) {
        int head = customizations[0];
        int hair = customizations[1];
        int hairColor = customizations[2];
        int aces = customizations[3];
        
        
        // Mathf.Repeat wraps each index into its list, so stepping past either end cycles: head -1
        // with 5 heads gives 4, and 5 gives 0. Head and hair lists depend on isMale.
        var hIndex = (int) UnityEngine.Mathf.Repeat (head, isMale ? Customizations.maleHeads.Count : Customizations.femaleHeads.Count);
        var hrIndex = (int) UnityEngine.Mathf.Repeat (hair, isMale ? Customizations.maleHairs.Count : Customizations.femaleHairs.Count);
        var acIndex = (int) UnityEngine.Mathf.Repeat (aces, Customizations.accessories.Count);
        var hcIndex = (int) UnityEngine.Mathf.Repeat (hairColor, Customizations.hairColors.Count);

        var hData = isMale ? Customizations.maleHeads[hIndex] : Customizations.femaleHeads[hIndex];
        var hrData = isMale ? Customizations.maleHairs[hrIndex] : Customizations.femaleHairs[hrIndex];
        var acData = Customizations.accessories[acIndex];
        var hcData = Customizations.hairColors[hcIndex];

        // The save keeps the chosen entries' guids rather than their indexes.
        var save = new AvatarSave() {
            name = name,
            isMale   = isMale,
            head     = hData.guid,
            hair     = hrData.guid,
            hairColor= hcData.guid,
            accessory= acData.guid,
        };

        // A non-client creates the avatar locally and notifies the UI on the main thread; a client
        // sends the save to the server instead.
        if (!gc.net.IsClient) {
            EGame.i.CreateNewAvatar(save);
            ThreadEvents.Main(() => UIManager.v.TriggerEvent("CreateAvatar"));
        } else {
            ENet.i.localPlayerLink.CreateAvatar(save);
        }
    }

    static AvatarInfo GetAvatarPreview(bool isMale, int[] customizations) {
        return getAvatarBlob(isMale, customizations[0], customizations[1], customizations[2], customizations[3]);
    }

    /// <summary>
    /// Returns an empty AvatarInfo when no avatar is loaded, so the UI always gets an object.
    /// </summary>
    static AvatarInfo GetPlayerAvatar() {
        if (EGame.i.GetAvatarSave() == null) {
            return new AvatarInfo();
        }
        return getAvatarBlob(EGame.i.GetAvatarSave());
    }

    public static AvatarInfo[] GetAvatarList(bool singleplayer) {
        AvatarSave[] list = null;
        if (singleplayer) {
            list = AvatarSave.LoadAvatars();
        } else {
            list = AvatarSave.NetworkAvatars;
        }

        AvatarInfo[] avatars = new AvatarInfo[list.Length];
        for (var i = 0; i < list.Length; i++) {
            avatars[i] = getAvatarBlob(list[i]);
        }

        return avatars;
    }

    /// <summary>
    /// Multiplayer both asks the server to select the avatar and sets it as the local save straight
    /// away; single player loads it by name through EGame.
    /// </summary>
    public static int SelectAvatar(bool singlePlayer, int index) {
        AvatarSave[] list = null;
        if (singlePlayer) {
            list = AvatarSave.LoadAvatars();
        } else {
            list = AvatarSave.NetworkAvatars;
        }
        var save = list[index];

        if (!singlePlayer) {
            ENet.i.localPlayerLink.SelectAvatar(save.name);
            EGame.i.SetAvatarSave(save);
        } else {
            EGame.i.LoadAvatarSave(save.name);
        }

        return index;
    }

    /// <summary>
    /// Uses the same wrapping as CreateAvatar, so a preview shows the entries a create with the
    /// same indexes would store. Gear fields are empty; hairColor carries the colour entry's
    /// priority as text.
    /// </summary>
    public static AvatarInfo getAvatarBlob(bool isMale, int headIndex, int hairIndex, int hairColorIndex, int accessoryIndex) {
        var hIndex = (int) UnityEngine.Mathf.Repeat (headIndex, isMale ? Customizations.maleHeads.Count : Customizations.femaleHeads.Count);
        var hrIndex = (int) UnityEngine.Mathf.Repeat (hairIndex, isMale ? Customizations.maleHairs.Count : Customizations.femaleHairs.Count);
        var acIndex = (int) UnityEngine.Mathf.Repeat (accessoryIndex, Customizations.accessories.Count);
        var hcIndex = (int) UnityEngine.Mathf.Repeat (hairColorIndex, Customizations.hairColors.Count);

        var hData = isMale ? Customizations.maleHeads[hIndex] : Customizations.femaleHeads[hIndex];
        var hrData = isMale ? Customizations.maleHairs[hrIndex] : Customizations.femaleHairs[hrIndex];
        var acData = Customizations.accessories[acIndex];
        var hcData = Customizations.hairColors[hcIndex];

        var avatar = new AvatarInfo {
            isMale = isMale,
            head = hData.sprite,
            accessory = acData.sprite,
            hair = hrData.sprite,
            hairColor = hcData.priority.ToString(),

            helmet = "",
            back = "",
            chest = "",
            legs = "",
            
            hue = hcData.hue,
            sat = hcData.saturation,
            val = hcData.value,
        };
        return avatar;
    }

    /// <summary>
    /// Resolves the stored guids through the game database. completed is the research ratio and
    /// upgrade count joined by a comma: 250 of 1000 XP with 3 upgrades gives "0.25,3".
    /// </summary>
    public static AvatarInfo getAvatarBlob(AvatarSave localSave) {
        var d = EGame.i.getDatabase();
        var h = d.getTangible<CustomizationData>(localSave.head);
        var hr = d.getTangible<CustomizationData>(localSave.hair);
        var ac = d.getTangible<CustomizationData>(localSave.accessory);
        var hc = d.getTangible<HairColorData>(localSave.hairColor);
        var avatar = new AvatarInfo {
            name = localSave.name,
            isMale = localSave.isMale,
            head = h.sprite,
            accessory = ac.sprite,
            hair = hr.sprite,
            hairColor = hc.priority.ToString(),

            helmet = getGearSprite(GearSlot.Helmet, localSave),
            back   = getGearSprite(GearSlot.Back, localSave),
            chest   = getGearSprite(GearSlot.Chest, localSave),
            legs   = getGearSprite(GearSlot.Legs, localSave),

            hue = hc.hue,
            sat = hc.saturation,
            val = hc.value,

            completed = $"{localSave.research.GetTotalXPAquired() / (float)localSave.research.GetTotalXPRequired()},{localSave.upgradeSet.TotalAquired()}"
        };
        return avatar;
    }

    /// <summary>
    /// The gear slot four places after the given one is checked first and wins when filled;
    /// otherwise the base slot is used. An empty item or one that is not ArmorData yields an empty
    /// string.
    /// </summary>
    static string getGearSprite(GearSlot slot, AvatarSave save) {
        Item item = save.gear[((int)slot) + 4];
        if (item.isEmpty()) {
            item = save.gear[(int) slot];
        }
        if (item.isEmpty() || item.getTangibleData() == null || !(item.getTangibleData() is ArmorData)) {
            return "";
        }
        return ((ArmorData)item.getTangibleData()).sprite;
    }
}
