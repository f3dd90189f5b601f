/*
 * A rift behaviour that owns one Nest creature and ends based on what happens to it. On the host,
 * OnCreate creates the creature named by the "nestCreatureGUID" custom data at the rift point and
 * subscribes to its entity events. If the key is missing or creation fails, the rift is removed.
 * When the nest is murdered, the finale wave is spawned, and the rift completes successfully once
 * every finale creature has been killed, or at once when there is no finale. A kill without a
 * murder completes it unsuccessfully. A player's first hit on the nest moves the rift to phase 2
 * and restarts its lifetime. Tiles near the rift point are overridden to JellyGoo.
 */
using UnityEngine;
using System.Collections.Generic;

[Factory("Rifts","Nest")]
public class NestRift:RiftBehaviour
{
    private Timer playerSearchTimer=new Timer(5.0);
    private Timer updateTimer=new Timer(1.0);

    private Nest nest;
    private int finaleCreatures=0;
    /// <summary>
    /// Set once the nest is murdered, so a later kill event from the same nest does not end the
    /// rift unsuccessfully.
    /// </summary>
    private bool murdered=false;//evil laugh
    private Vector2 centerV2;
    public NestRift()
    {

    }
    public override TileState GetOverrideState(ushort x, ushort y)
    {
        // The squared distance is compared against Range² + Range, which is slightly wider than a
        // circle of radius Range. With a Range of 4 the limit is 20, so a tile 4.4 away (19.36) is
        // still covered.
        if((new Vector2(rift.Point.x,rift.Point.y)-new Vector2(x,y)).sqrMagnitude<rift.Range*rift.Range+rift.Range)
        {
            return TileState.JellyGoo;
        }
        return TileState.None;
    }
    public override void OnCreate()
    {
        Debug.Log("Nest "+rift.riftData.guid);
        rift.lockTiles=false;
        rift.ShowCircle=false;

        centerV2.x=rift.Point.x;
        centerV2.y=rift.Point.y;

        if(!gc.net.IsClient)
        {
            //Spawn a nest right away
            string nestCreatureGUID;
            if(rift.riftData.customData.getString("nestCreatureGUID",out nestCreatureGUID))
            {
                //create creature at the loc of the rift
                Creature cr=EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(nestCreatureGUID),rift.world,rift.Point.x-2.5f,rift.Point.y-3.5f);
                if(cr==null)
                {
                    Debug.Log("Error creating nest creature, what the hell kind of creature are you trying to make here?");
                    // Removing the rift and returning skips the event wiring below.
                    rift.Remove(true);
                    return;
                }
                // The rift is handed to the nest because Nest.SpawnWave and Nest.receiveDamage
                // call back through it.
                nest=(cr.script as Nest);
                nest.rift=rift;

                cr.onEntityEvent+=nest_onEntityEvent;
            }
            else
            {
                rift.Remove(true);
            }
        }
    }
    public override void OnRemove(){
        // After a murder nest is set to null, so an already dead nest is not killed a second time
        // here.
        if(nest!=null)
        {
            nest.scriptedEntity.kill();
        }
    }
    private bool nest_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if(evt==EntityEvent.murdered)
        {
            // SpawnWave returns null when no finale is configured, when it has already spawned, or
            // when its creature type did not resolve. Those cases complete the rift immediately.
            List<Creature> finale=nest.SpawnWave(CreatureWaveTime.Finale);
            if(finale!=null)
            {
                foreach(Creature c in finale)
                {
                    c.onEntityEvent+=creature_onEntityEvent;
                }
                // The count drives the countdown in creature_onEntityEvent.
                finaleCreatures=finale.Count;
            }
            else
            {
                Complete(true);
            }
            murdered=true;
            // The reference is dropped so OnRemove leaves the dead creature alone.
            nest=null;
        }
        else if(evt==EntityEvent.kill&&!murdered)
        {
            Complete(false);
        }
        return true;
    }

    private bool creature_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if(evt==EntityEvent.kill)
        {
            // Each finale creature's kill decrements the count: with 3 creatures, the third kill
            // completes the rift successfully.
            finaleCreatures--;
            if(finaleCreatures<=0)
            {
                Complete(true);
            }
        }
        return true;
    }

    private void Complete(bool success)
    {
        rift.Remove(success);
    }
    public override void OnUpdate(){
        base.OnUpdate();
        if(gc.net.IsClient)
        {
            return;
        }
        if(!updateTimer.expired())
        {
            //Item timer
            return;
        }
        updateTimer.reset();
    }
    public void NestDamaged(PlayerEntity player)
    {
        // Only the first move into phase 2 restarts the lifetime, so later hits do not extend it
        // again.
        if(GetPhase()<2)
        {
            rift.SetPhase(2);
            rift.SetTimeLeft(rift.riftData.maxLifetime);
        }
    }
}
