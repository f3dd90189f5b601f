/*
 * Armor item data built from JSON. The constructor reads the gear slot, attribute bonuses and
 * vanity flag, and tags the item define as "Armor". The tooltip adds a vanity note and a preview
 * of the local player's body with this piece in its slot. It also adds a line for each attribute
 * with a nonzero value.
 */
using System.Runtime.CompilerServices;
using LitJson;
using UnityEngine;

[Factory("Tangibles", "armor")]
public class ArmorData : BodyPartData
{
    public GearSlot gearSlot;

    public PlayerAttributes attributes;

    public bool isVanity;

    public ArmorData(JsonData json) : base(json)
    {
        TangibleData.getEnum<GearSlot>(this.rootJson, "gearslot", out this.gearSlot);
        TangibleData.getPlayerAttributes(this.rootJson, "attributes", out this.attributes);
        // A missing isvanity entry leaves the piece counted as non-vanity.
        if (!TangibleData.getBoolean(json, "isvanity", out this.isVanity))
        {
            this.isVanity = false;
        }
        this.itemDefine = "Armor";
    }

    protected override ElementLayout _GetToolTip(Item item, bool addIcon)
    {
        ElementLayout elementLayout = base._GetToolTip(item, addIcon);
        if (EGame.i.getLocalPlayer() == null)
        {
            return elementLayout;
        }
        // Slot, sprite and attributes come from the item's own tangible data. An item whose data
        // is not ArmorData gets only the base tooltip.
        ArmorData armorData = item.getTangibleData() as ArmorData;
        if (armorData == null)
        {
            return elementLayout;
        }
        if (this.isVanity)
        {
            elementLayout.AddParagraph("Vanity", "Has no effect on your character's statistics.");
        }
        AvatarInfo avatarInfo = new AvatarInfo();
        avatarInfo.isMale = EGame.i.getLocalPlayer().IsMale;
        // Any slot other than the four listed leaves the preview without the piece.
        switch (armorData.gearSlot)
        {
        case GearSlot.Back:
            avatarInfo.back = armorData.sprite;
            break;
        case GearSlot.Chest:
            avatarInfo.chest = armorData.sprite;
            break;
        case GearSlot.Legs:
            avatarInfo.legs = armorData.sprite;
            break;
        case GearSlot.Helmet:
            avatarInfo.helmet = armorData.sprite;
            break;
        }
        elementLayout.AddArmorPreview(avatarInfo);
        PlayerAttributes playerAttributes = armorData.attributes;
        // Walks attribute indices 0 through 48 and lists only those with nonzero values.
        for (int i = 0; i < 49; i++)
        {
            PlayerAttribute attribute = (PlayerAttribute)i;
            if (playerAttributes[attribute] != 0f)
            {
                elementLayout.AddAttribute(PlayerAttributes.attributeName[i] + string.Empty, playerAttributes.Get(attribute), null);
            }
        }
        return elementLayout;
    }
}
