/*
 * Loads outfit set bonuses from JSON. These are keyed by the number of pieces worn, read from keys
 * "outfit0" through "outfit31" into outfitAttributes. GetAttributes looks up a count and falls
 * back to a shared empty PlayerAttributes. The tooltip lists, for each defined count, the
 * attributes that are not zero.
 */
using System;
using System.Collections.Generic;
using LitJson;

[Factory("Tangibles", "outfit")]
public class OutfitData : TangibleData {

	private const int MAX_OUTFIT_COUNT = 32;
	private const int ATTRIBUTE_COUNT = 49;

	public Dictionary<int, PlayerAttributes> outfitAttributes = new Dictionary<int, PlayerAttributes>();

	/// <summary>
	/// One instance is shared by every outfit and returned for every count that has no entry.
	/// </summary>
	private static PlayerAttributes emptyAttributes = new PlayerAttributes();

	public OutfitData( JsonData data ) : base( data )
	{
		for(int count = 0; count < MAX_OUTFIT_COUNT; count++) {
			// For example, the key "outfit3" holds the bonuses for three pieces worn, stored under
			// key 3. Counts of 32 or more are never read.
			string key = "outfit" + count;
			if(!data.Contains(key)) {
				continue;
			}
			PlayerAttributes attributes = null;
			// An entry is added only when the parse succeeds, so a key that is present but
			// malformed behaves like an unknown count.
			if(TangibleData.getPlayerAttributes(data, key, out attributes)) {
				outfitAttributes.Add(count, attributes);
			}
		}
	}

	public PlayerAttributes GetAttributes(int outfitCount)
	{
		PlayerAttributes attributes = null;
		if(outfitAttributes.TryGetValue(outfitCount, out attributes)) {
			return attributes;
		}
		return emptyAttributes;
	}

	protected override ElementLayout _GetToolTip(Item item, bool addIcon)
	{
		OutfitData outfit = item.getTangibleData() as OutfitData;
		ElementLayout layout = new ElementLayout();

		int wornCount = 0;
		if(EGame.i.getLocalPlayer() != null) {
			wornCount = EGame.i.getLocalPlayer().Container.GetOutfitCount(outfit.guid);
		}

		layout.AddParagraph(outfit.name, "title");
		layout.AddParagraph(outfit.desc, "description");

		// Scanning every count in order lists the bonus tiers from fewest to most pieces.
		for(int count = 0; count < MAX_OUTFIT_COUNT; count++) {
			PlayerAttributes attributes = null;
			if(!outfit.outfitAttributes.TryGetValue(count, out attributes)) {
				continue;
			}
			layout.AddParagraph("Pieces worn: " + count, "subtitle");
			for(int index = 0; index < ATTRIBUTE_COUNT; index++) {
				// Each index from 0 to 48 is cast to the PlayerAttribute enum, so ATTRIBUTE_COUNT
				// must match that enum's size.
				PlayerAttribute attribute = (PlayerAttribute)index;
				if(attributes[attribute] != 0f) {
					layout.AddAttribute(PlayerAttributes.attributeName[index] + string.Empty, attributes.Get(attribute), "attribute");
				}
			}
		}
		return layout;
	}
}
