/*
 * Reads an NPC definition from JSON on top of the sprite data. It holds collider size and offset,
 * an optional conversation and anchor GUID, attack damage and type, and the ordered list of state
 * names.
 */
using UnityEngine;
using Lidgren.Network;
using System;
using LitJson;

[Factory("Tangibles", "npc")]
public class NPCData : SpritedData {
    public Vector2 size;
    public Vector2 offset;
    public string[] states;
    public string conversationGUID;
    public string anchorPlaceableGUID;

    public int attackDamage;
    public DamageType attackDamageType;

    public NPCData(JsonData data) : base(data) {
        TangibleData.getVector2(data, "size", out size);
        TangibleData.getVector2(data, "offset", out offset);
        TangibleData.getString(data, "conversation", out conversationGUID);
        TangibleData.getString(data, "anchor", out anchorPlaceableGUID);
        //hit
        if (!TangibleData.getInt(data, "hitdmg", out this.attackDamage))
        {
            // Damage defaults to 100 and type to Kinetic when the keys are missing.
            this.attackDamage = 100;
        }
        if (!TangibleData.getEnum<DamageType>(data, "hitdmgtype", out this.attackDamageType))
        {
            this.attackDamageType = DamageType.Kinetic;
        }
        // Without a "states" array, states stays null.
        if (data.Contains("states") && data["states"].IsArray)
        {
            JsonData states = data["states"];
            int keyCount = states.Count;
            this.states = new string[keyCount];
            for (int i = 0; i < keyCount; i++)
            {
                TangibleData.getString(states, i, out this.states[i]);
            }

        }
    }
}
