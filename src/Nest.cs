/*
 * A stationary creature script that releases waves of other creatures through its owning rift. On
 * init it sets its sprite, a 5x5 body, its health and no collisions. On the host it also reads up
 * to three waves, each a creature type and a count, from custom data. On the host, every hit calls
 * SpawnWave for the first wave, and a hit that leaves health below half calls it for the half
 * wave. NestRift calls it for the finale wave when the nest is murdered. Each wave can spawn once.
 * Damage from a player is also reported to the rift, so rift must be set before any damage
 * arrives.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Factory("Creatures","Nest")]
public class Nest:BaseCreature
{
    public Rift rift;
    /// <summary>
    /// Indexed by casting a CreatureWaveTime to int, so every wave value used must be below 3. A
    /// slot stays null when its custom-data pair is missing.
    /// </summary>
    private CreatureWave[] waves = new CreatureWave[3];
    public Nest()
    {
    }
    public override void BaseCreature_OnInit()
    {
        CreatureData cr_data=(CreatureData)scriptedEntity.data;
        // A new sheet of 157x157 frames is built only when a sprite name is given; otherwise the
        // existing sheet is kept.
        if(cr_data.sprite!=string.Empty)
        {
            scriptedEntity.animSheet=new AnimationSheet("Textures/Creatures/"+cr_data.sprite,157,157,"Nest");
        }
        // The six-frame default animation is added only when the data gives no frame layout.
        if(cr_data.animFrames==Vector2.zero)
        {
            scriptedEntity.addAnim("Tall",0.11f,new int[]{0,1,2,3,4,5}, false);
        }
        scriptedEntity.size=new Vector2(5.0f,5.0f);
        // An offset of minus half the size centres the 5x5 body on pos.
        scriptedEntity.offset=new Vector2(-2.5f,-2.5f);
        scriptedEntity.maxHealth=cr_data.Health;
        scriptedEntity.health=scriptedEntity.maxHealth;
        scriptedEntity.collides=Collides.Never;
        scriptedEntity.ignoreTerrain=true;
        scriptedEntity.mask=CollisionType.B;
        (scriptedEntity as Creature).allowKnockback=false;
        (scriptedEntity as Creature).allowAutoCleanup=false;
        // Waves are built only on the host. Clients keep all-null slots, so SpawnWave returns null
        // there.
        if(!gc.net.IsClient)
        {
            for(int i=0;i<waves.Length;i++)
            {
                string accepted="";
                int amount=0;
                // Both the "WaveN" and "Wave_AmountN" keys must read successfully, with N running
                // from 1 to 3. If either read fails, the slot stays null.
                if(cr_data.customData.getString("Wave"+(i+1),out accepted)&&cr_data.customData.getInt("Wave_Amount"+(i+1),out amount, 0))
                {
                    waves[i]=new CreatureWave();
                    waves[i].creatureData=EGame.i.getDatabase().getTangible<CreatureData>(accepted);
                    waves[i].amount=amount;
                }
            }
        }
    }
    public override void receiveDamage(DamageType damageType, int amount, Entity from) {
        if(!gc.net.IsClient)
        {
            // Runs before the damage is applied. A single hit that takes health from full to below
            // half therefore spawns the first wave and then the half wave.
            SpawnWave(CreatureWaveTime.First);
        }
        base.receiveDamage(damageType,amount,from);
        if(!gc.net.IsClient)
        {
            //check wave 2
            float healthPercent=scriptedEntity.health/(float)scriptedEntity.maxHealth;
            if(healthPercent<0.5f)
            {
                SpawnWave(CreatureWaveTime.Half);
            }

            if(from.entityTypeID==EntityType.Player)
            {
                ((NestRift)rift.Script).NestDamaged((PlayerEntity)from);
            }
        }
    }
    public List<Creature> SpawnWave(CreatureWaveTime wave)
    {
        if(waves[(int)wave]==null)
        {
            return null;
        }
        if(waves[(int)wave].spawned)
        {
            return null;
        }
        // The wave is marked as spawned before the creature data is checked, so a wave whose
        // creature type did not resolve is used up and returns null from then on.
        waves[(int)wave].spawned=true;
        if(waves[(int)wave].creatureData==null)
        {
            return null;
        }
        if(((CreatureData)scriptedEntity.data).fireSound!=""){
            PlaySound(((CreatureData)scriptedEntity.data).fireSound,true);
        }
        List<Creature> ret=new List<Creature>();
        for(int i=0;i<waves[(int)wave].amount;i++)
        {
            // Creatures appear half a width right of pos and one full height below it: with pos
            // (100,50) and size 5x5 they appear at (102.5,45).
            Creature cr=rift.SafeSpawn(waves[(int)wave].creatureData.guid,0,10,scriptedEntity.pos.x+scriptedEntity.size.x/2,scriptedEntity.pos.y-scriptedEntity.size.y);
            if(cr!=null)
            {
                BaseCreature blc=(BaseCreature)cr.script;
                blc.spawnPosition=scriptedEntity.pos;
                // Failed spawns are skipped, so the returned list can be shorter than amount, or
                // even empty.
                rift.RegisterCreature(cr);
                ret.Add(cr);
            }
        }
        return ret;
    }
}
