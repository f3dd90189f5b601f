/*
 * Sends party changes to the UI view as named events. Each call returns quietly when there is no
 * UIManager view, and it queues the TriggerEvent through ThreadEvents.Main rather than raising it
 * directly. The member calls skip the local player's own id, and GetMemberInfo builds the payload
 * for added or updated members.
 */
using System;
using System.Linq;
using Coherent.UI;
using Coherent.UI.Binding;
using UnityEngine;

public class PartyUIAPI {
    private static onCallback bindAction;

    public static void Bind() {
    }

    /// <summary>
    /// Clears the member list contained in the UI.
    /// </summary>
    public static void ClearMembers() {
        if (UIManager.v == null) {
            return;
        }
        ThreadEvents.Main(delegate {
            UIManager.v.TriggerEvent("PartyClear");
        });
    }

    /// <summary>
    /// Add a new party member to the partyframe.
    /// </summary>
    /// <param name="playerID">
    /// The unique player ID of the new member.
    /// </param>
    public static void AddMember(ushort playerID, bool leader) {
        if (UIManager.v == null) {
            return;
        }

        // No frame entry is made for the local player.
        if (playerID == EGame.i.getLocalPlayer().info.uniqueID) {
            return;
        }
        ThreadEvents.Main(delegate {
            UIManager.v.TriggerEvent("PartyAdd", GetMemberInfo(playerID, leader));
        });
    }

    /// <summary>
    /// Removes a party member from the partyframe.
    /// </summary>
    /// <param name="playerID">
    /// The unique player ID of the member to remove.
    /// </param>
    public static void RemoveMember(ushort playerID) {
        if (UIManager.v == null) {
            return;
        }

        if (playerID == EGame.i.getLocalPlayer().info.uniqueID) {
            return;
        }
        ThreadEvents.Main(delegate {
            UIManager.v.TriggerEvent("PartyRemove", (int)playerID);
        });
    }

    /// <summary>
    /// Updates a member in the partyframe.
    /// </summary>
    /// <param name="playerID">
    /// The unique player ID of the member to update.
    /// </param>
    public static void UpdateMember(ushort playerID, bool leader) {
        if (UIManager.v == null) {
            return;
        }

        if (playerID == EGame.i.getLocalPlayer().info.uniqueID) {
            return;
        }
        ThreadEvents.Main(delegate {
            UIManager.v.TriggerEvent("PartyUpdate", GetMemberInfo(playerID, leader));
        });
    }

    /// <summary>
    /// Builds the data for one frame entry. A member with no known subject gets only the id, the
    /// leader flag and outOfRange set to true.
    /// </summary>
    private static PartyMemberInfo GetMemberInfo(ushort playerID, bool leader) {
        PlayerEntity player = (PlayerEntity)gc.net.GetNetworkSubject(playerID);

        if (player == null) return new PartyMemberInfo {
            id = playerID,
            outOfRange = true,
            leader = leader
        };

        // Distance is taken before normalizing. The angle is in degrees from the local player
        // toward the member, measured with Atan2 from the +x axis; for example, a member straight
        // along +y gives 90 and one along -x gives 180.
        Vector2 direction = player.pos - EGame.i.getLocalPlayer().pos;
        float distance = direction.magnitude;
        direction.Normalize();
        float rotation = (180.0f / Mathf.PI) * Mathf.Atan2(direction.y, direction.x);

        ElementLayout layout = new ElementLayout();
        layout.AddTitle(player.name);

        return new PartyMemberInfo {
            name = player.name,
            id = player.info.uniqueID,
            tooltip = layout.GetInfoObject(),
            currentHealth = player.health,
            maxHealth = player.maxHealth,
            currentShield = player.shield,
            maxShield = player.maxShield,
            currentEnergy = player.energy,
            maxEnergy = player.maxEnergy,
            direction = rotation,
            distance = distance,
            leader = leader,
            avatar = GetHeadAvatar(player)
        };
    }

    /// <summary>
    /// Looks up the hair color and the head, hair and accessory customization entries by the
    /// player's GUIDs. hairColor is sent as the color's priority number turned into a string.
    /// </summary>
    private static AvatarInfo GetHeadAvatar(PlayerEntity player) {
        HairColorData colorData = EGame.i.getDatabase().getTangible<HairColorData>(player.hairColorGUID);

        AvatarInfo info = new AvatarInfo {
            isMale = player.IsMale
        , head = EGame.i.getDatabase().getTangible<CustomizationData>(player.headGUID).sprite
        , hair = EGame.i.getDatabase().getTangible<CustomizationData>(player.hairGUID).sprite
        , accessory = EGame.i.getDatabase().getTangible<CustomizationData>(player.accessoryGUID).sprite
        , hairColor = colorData.priority + string.Empty
        , hue = colorData.hue
        , sat = colorData.saturation
        , val = colorData.value
        };

        return info;
    }
}
