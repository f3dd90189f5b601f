/*
 * Status effect that adds its attribute bonus to a player for each stack. Each time a stack is
 * added, it also tries to spawn twelve creatures in a row near the player. Removing a stack
 * subtracts one bonus; removing the whole effect subtracts one bonus per remaining stack.
 */
using UnityEngine;
using LitJson;

[Factory("StatusEffects", "Whoopus")]
public class WhoopusEffect : StatusEffect
{
    protected override void OnStackAdded() // on added
    {
        PlayerEntity owner = (PlayerEntity)this.owner;
        StatusEffectData data = this.data;

        owner.Stats.attributes.Add(data.addAttributes);

        string[] typeNames = new string[4] { "WhoopusPenguin", "KunILD", "WilLER-Worm", "Whoopus" };

        // Types cycle through the four names by c % 4, and x steps by 4 from owner x - 24, at y -
        // 3. For example, c = 5 gives "KunILD" at x - 4. A creature is made only where
        // GetValidSpawn accepts the position, which it may adjust through ref.
        for (int c = 0; c < 12; c++)
        {
            CreatureData cData = EGame.i.getDatabase().getTangible<CreatureData>(typeNames[c % 4]);
            Vector2 pos = new Vector2(owner.pos.x - 24f + c * 4, owner.pos.y - 3f);

            if (owner.EOSWorld.GetValidSpawn(ref pos, cData.size, false))
            {
                Creature ore = EGame.i.getCreatureFactory().Create(cData, owner.currentWorld, pos.x, pos.y);
            }
        }
    }

    protected override void OnStackRemoved() // on removed
    {
        PlayerEntity owner = (PlayerEntity)this.owner;
        StatusEffectData data = this.data;

        owner.Stats.attributes.Subtract(data.addAttributes);
    }

    protected override void OnReady() // on duplicated effect
    {
        PlayerEntity owner = (PlayerEntity)this.owner;
        StatusEffectData data = this.data;

        if (owner != null)
            owner.Stats.attributes.Add(data.addAttributes);
    }

    protected override void OnRemoved()
    {
        for (int i = 0; i < Stacks; i++)
        {
            PlayerEntity owner = (PlayerEntity)this.owner;
            StatusEffectData data = this.data;

            if (owner != null)
                owner.Stats.attributes.Subtract(data.addAttributes);
        }
    }
}
