/*
 * Holds a player's 49 numeric attributes as stored base values plus a multiplier for each, and
 * returns the base times the multiplier (never below zero) through the indexer. Every change goes
 * through the indexer setter or AddModifier, and both raise onChanged so listeners can react. Add,
 * Subtract and applyChanges merge another PlayerAttributes into this one key by key, for example
 * swapping one outfit's bonuses for another's. The two string arrays give each attribute a short
 * tag and a display name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAttributes
{
	/// <summary>
	/// Both string arrays below hold exactly this many entries, and init, Add, Subtract, clear and
	/// applyChanges all loop over keys 0 to 48.
	/// </summary>
	const int attributeCount = 49;

	public static string[] attributeTags = new string[]
	{
		"str",
		"damageBluntMax", "damageBluntMin",
		"damagePierceMax", "damagePierceMin",
		"damageSlashMax", "damageSlashMin",
		"defenseBluntMax", "defenseBluntMin",
		"defensePierceMax", "defensePierceMin",
		"defenseSlashMax", "defenseSlashMin",
		"dex",
		"damageElementLightningMax", "damageElementLightningMin",
		"damageElementLightMax", "damageElementLightMin",
		"damageElementHolyMax", "damageElementHolyMin",
		"damageElementFreezeMax", "damageElementFreezeMin",
		"damageElementIceMax", "damageElementIceMin",
		"damageElementWaterMax", "damageElementWaterMin",
		"damageElementFireMax", "damageElementFireMin",
		"damageElementEarthMax", "damageElementEarthMin",
		"damageElementDarkMax", "damageElementDarkMin",
		"damageElementPoisonMax", "damageElementPoisonMin",
		"defenseElementLightning",
		"defenseElementLight",
		"defenseElementHoly",
		"defenseElementFreeze",
		"defenseElementIce",
		"defenseElementWater",
		"defenseElementFire",
		"defenseElementEarth",
		"defenseElementDark",
		"defenseElementPoison",
		"int",
		"wis",
		"con",
		"percentManaAddedOnHit",
		"percentRegenManaEverySecond"
	};
	
public static string[] attributeName = new string[]
	{
		"Strength",
		"Blunt Maximum Damage", "Blunt Minimum Damage",
		"Pierce Maximum Damage", "Pierce Minimum Damage",
		"Slash Maximum Damage", "Slash Minimum Damage",
		"Blunt Armor Maximum", "Blunt Armor Minimum",
		"Pierce Armor Maximum", "Pierce Armor Minimum",
		"Slash Armor Maximum", "Slash Armor Minimum",
		"Dexterity",
		"Lightning Element Maximum Damage", "Lightning Element Minimum Damage",
		"Light Element Maximum Damage", "Light Element Minimum Damage",
		"Holy Element Maximum Damage", "Holy Element Minimum Damage",
		"Icy Element Maximum Damage", "Icy Element Minimum Damage",
		"Ice Element Maximum Damage", "Ice Element Minimum Damage",
		"Water Element Maximum Damage", "Water Element Minimum Damage",
		"Fire Element Maximum Damage", "Fire Element Minimum Damage",
		"Earth Element Maximum Damage", "Earth Element Minimum Damage",
		"Dark Element Maximum Damage", "Dark Element Minimum Damage",
		"Poison Element Maximum Damage", "Poison Element Minimum Damage",
		"Lightning Element Armor",
		"Light Element Armor",
		"Holy Element Armor",
		"Icy Element Armor",
		"Ice Element Armor",
		"Water Element Armor",
		"Fire Element Armor",
		"Earth Element Armor",
		"Dark Element Armor",
		"Poison Element Armor",
		"Intelligence",
		"Wisdom",
		"Constitution",
		"Percent Mana From Hit Damage",
		"Percent Mana Regeneration"
	};

	/// <summary>
	/// Base values, read back without modifiers inside Add, Subtract and applyChanges.
	/// </summary>
	Dictionary<PlayerAttribute, float> attributes;
	/// <summary>
	/// Multipliers that start at 1 and are changed additively by AddModifier.
	/// </summary>
	Dictionary<PlayerAttribute, float> modifiers;

	public event OnAttributeChange onChanged;

	public PlayerAttributes()
	{
		init();
	}

	public float this[PlayerAttribute attribute]
	{
		get
		{
			// A modifier total below zero counts as zero, so base 10 with modifier -0.5 reads as
			// 0. A key missing from either dictionary makes the Dictionary indexer throw.
			return attributes[attribute] * Mathf.Max(0, modifiers[attribute]);
		}
		set
		{
			if (!attributes.ContainsKey(attribute))
			{
				Debug.LogError("Attribute doesnt exists: " + attribute);
				return;
			}

			// The setter compares against the stored base, not the modified value, and fires
			// nothing when they are equal. The event gets that base as the old value and the
			// modified value read back through the getter as the new one.
			float oldValue = attributes[attribute];
			if (oldValue != value)
			{
				attributes[attribute] = value;
				if (onChanged != null)
				{
					onChanged(attribute, oldValue, this[attribute]);
				}
			}
		}
	}

	/// <summary>
	/// Modifiers add rather than multiply: starting at 1, adding 0.5 and then 0.25 gives 1.75, so
	/// base 8 reads as 14. The event fires even when the modifier is 0.
	/// </summary>
	public void AddModifier(PlayerAttribute attribute, float modifier)
	{
		float oldValue = this[attribute];

		modifiers[attribute] += modifier;

		if (onChanged != null)
		{
			onChanged(attribute, oldValue, this[attribute]);
		}
	}
	
	public float GetModifier(PlayerAttribute attribute)
	{
		return modifiers[attribute];
	}

	/// <summary>
	/// Formats the modified value for display with a "+" before positive numbers. Zero gets no
	/// sign, and negative numbers keep their own "-".
	/// </summary>
	public string Get(PlayerAttribute attribute)
	{
		float value = this[attribute];
		string prefix = value + "";
		if (value > 0)
		{
			prefix = "+" + prefix;
		}
		return prefix;
	}

	/// <summary>
	/// Adds keys for the integers 0 to 48 cast to PlayerAttribute, with base 0 and modifier 1.
	/// </summary>
	void init()
	{
		attributes = new Dictionary<PlayerAttribute, float>(attributeCount);

		for (int i = 0; i < attributeCount; i++)
		{
			attributes.Add((PlayerAttribute)i, 0f);
		}

		modifiers = new Dictionary<PlayerAttribute, float>(attributeCount);

		for (int i = 0; i < attributeCount; i++)
		{
			modifiers.Add((PlayerAttribute)i, 1f);
		}
	}

	public void Add(PlayerAttributes attr)
	{
		for (int i = 0; i < attributeCount; i++)
		{
			// This side uses its raw base, while the other side is read through its getter with
			// its modifiers applied. Each changed key fires its own onChanged.
			this[(PlayerAttribute)i] = attributes[(PlayerAttribute)i] + attr[(PlayerAttribute)i];
		}
	}

	public void Subtract(PlayerAttributes attr)
	{
		for (int i = 0; i < attributeCount; i++)
		{
			this[(PlayerAttribute)i] = attributes[(PlayerAttribute)i] - attr[(PlayerAttribute)i];
		}
	}

	public void clear()
	{
		for (int i = 0; i < attributeCount; i++)
		{
			this[(PlayerAttribute)i] = 0;
		}
	}

	/// <summary>
	/// For each key where the old and new outfit values differ, removes the old value and adds the
	/// new one in two setter calls, which can fire onChanged twice. Example: base 15 with the old
	/// outfit at 5 and the new one at 8 gives 10, then 18.
	/// </summary>
	public void applyChanges(PlayerAttributes oldOutfitAttributes, PlayerAttributes newOutfitAttributes)
	{
		for (int i = 0; i < attributeCount; i++)
		{
			PlayerAttribute key = (PlayerAttribute)i;

			if (oldOutfitAttributes[key] != newOutfitAttributes[key])
			{
				this[key] = attributes[key] - oldOutfitAttributes[key];
				this[key] = attributes[key] + newOutfitAttributes[key];
			}
		}
	}
}
