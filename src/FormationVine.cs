/*
 * Models a vine as a linked list of chunks, root first and tip last, with stage plus one chunks in
 * all. Init and growth rebuild the list through CalculateVineParts, which then registers formation
 * tiles up the column from the host's first area tile. A failed registration trims the vine back
 * to the chunk at that tile. Damage finds the chunk by tile height; a chunk at zero health either
 * removes the whole placeable, when it is the root, or cuts away everything above it and becomes
 * the new tip. Draw bends the chain with a wind angle and drops occasional debris.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//This formation handles roots, stems, and tips
public class FormationVine : Formation
{
    LinkedList<FormationChunk> vineParts = new LinkedList<FormationChunk>();

    /// <summary>
    /// Gates debris drops in Draw; after each expiry it is set again to 3 to 5.
    /// </summary>
    Timer particleDrop = new Timer(3);


    protected override void OnInit()
    {
        // Builds the chunk list for the current growthStage, and also registers tiles once the
        // host has a placeable.
        CalculateVineParts(growthStage);
    }

    //override for fully grown state
    public override bool IsFullyGrown()
    {
        return growthStage >= MaxGrowth();
    }

    //override for max growth
    public override int MaxGrowth()
    {
        return data.maxGrowth;
    }

    //override for growth callback
    protected override void OnGrew(int newStage)
    {
        CalculateVineParts(newStage);
        // Saved after the rebuild, so the stored data matches the new stage.
        Save(host.placeable.customData);
    }

    //override for wake callback
    protected override void OnWake(float sleepTime)
    {
        // Re-registering on wake lets terrain that filled in meanwhile trim the vine back.
        CalculateFormationTiles();
        particleDrop.randomize();
    }


    //overrride for applying damage
    protected override void OnApplyDamage(int index, int amount, Humanoid owner = null)
    {
        int souroundingStageIndex = 0;

        // souroundingStageIndex receives the hit chunk's position in the list, 0 for the root.
        LinkedListNode<FormationChunk> hit = GetChunkFromTileIndex(index, out souroundingStageIndex);

        if (hit == null) {
            Debug.LogError("ERROR: null chunk at point(" + index + ", " + growthStage);
            return;
        }

        hit.Value.health -= amount;

        if (hit.Value.health <= 0) {
            //destroy, or cut?
            if (hit == vineParts.First) {
                //whole vine destroyed
                host.placeable.world.placeableLayer.RemovePlaceable(host.placeable, true, false); //The formation host is not bothered to finish the square

                //spawn items at every chuck
                int i = 0;
                for (LinkedListNode<FormationChunk> next = vineParts.First; next != null; next = next.Next){

                    int tempI = i;

                    host.SpawnLoot(host.placeable.area[0].x, host.placeable.area[0].y + tempI);
                    FormationHost.SpawnDebrisParticles(host.placeable.area[0].x,
                                                       host.placeable.area[0].y + tempI,
                                                       10 , 2.0f, this);
                    i++;
                }
            }
             else {//partial growth destroyed!

                //spawn items at everychuck that has been cut
                int i2 = 0;

                // Every chunk above the hit one is removed; loot rows start at the hit chunk's own
                // index, so cutting chunk 2 of 5 drops at rows 2, 3 and 4.
                while(hit.Next != null){
                    int tempI = souroundingStageIndex + i2;

                    host.SpawnLoot(host.placeable.area[0].x, host.placeable.area[0].y + tempI);
                    FormationHost.SpawnDebrisParticles(host.placeable.area[0].x, host.placeable.area[0].y + tempI,
                                                   10, 2.0f, this);
                    i2++;

                    vineParts.Remove(hit.Next);
                }

                //cutting off the top
                hit.Value.ClearImages();
                // The cut chunk becomes the new top, with a randomly picked tip sprite.
                hit.Value.AddImage(new Image("Formations_OLD/" + data.sprite + "_tip_" + RandomExtensions.Range(random, 0, data.tips)));

                // With chunks past the hit one gone, the count is index plus one, which keeps
                // count minus one equal to the stage.
                growthStage = souroundingStageIndex;

                Save(host.placeable.customData);
                // Tiles are registered again to match the shorter vine.
                CalculateFormationTiles();
            }

            // XP is granted for both a full kill and a cut, only to player owners.
            if (owner != null) {
                if (owner.entityTypeID == EntityType.Player) {
                    PlayerEntity player = (PlayerEntity)owner;
                    player.Stats.AddScienceXP(data.grantXP);
                }
            }
        }
    }

    protected override void OnRemoved()
    {
        //play cut sound
        gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("4373_cutting_knife_snick_temp_2"), host.placeable.GetPosition());

        int i = 0;
        // One loot drop and one debris burst per chunk, one row apart from the area's base tile.
        for (LinkedListNode<FormationChunk> chunk = vineParts.First; chunk != null; chunk = chunk.Next){

            int tempI = i;
            host.SpawnLoot(host.placeable.area[0].x, host.placeable.area[0].y + tempI);
            FormationHost.SpawnDebrisParticles(host.placeable.area[0].x, host.placeable.area[0].y + tempI,
                                                10, 2.0f, this);
            i++;
        }               
    } 

    //gets the chunk (and it's index) of the hit tile
    LinkedListNode<FormationChunk> GetChunkFromTileIndex(int index, out int growthIndex)
    {
        // Walks the chunks adding each one's height until the total passes index. With root 1,
        // middle 3 and tip 2 over three chunks, the totals are 1, 4 and 6. Index 4 returns the tip
        // with growthIndex 2, and index 0 returns the root with 0. An index at or past the total
        // height returns null.
        int heightIndex = 0;
        growthIndex = 0;

        LinkedListNode<FormationChunk> chunk = vineParts.First;

        while (chunk != null){
            // At stage 0 the single chunk is a tip, so it uses the tip height even though it is
            // also First.
            if (growthStage == 0){
                heightIndex += data.tipHeight;
            }else if (chunk == vineParts.Last){
                heightIndex += data.tipHeight;
            }else if (chunk == vineParts.First){//Root element before growth
                heightIndex += data.rootHeight;
            }else{
                heightIndex += data.middleHeight;
            }
            

            if (heightIndex > index){
                return chunk;
            }

            chunk = chunk.Next;
            growthIndex++;

       }

        return null;
    }


    //overrride for planting
    protected override bool ValidatePlant(int x, int y, ITerrain world)
    {   //VINES grew up until they hut something
        // Both loops cover the same rows. Nothing is marked until every row is checked, so a
        // failed plant leaves the terrain untouched.
        int heightToCheck = GetTileHeightFromGrowth(growthStage);

        for (int i = 0; i < heightToCheck; i++) {
            //check the foreground!!
            //if the foreground has colison, then this isn't valid?
            if (world.GetForeground(x, y + i) != TerrainType.Empty) {
                return false;
            }
        }

        for (int i = 0; i < heightToCheck; i++){
            world.SetForeground(x, y + i, TerrainType.Formation);
        }


        return true;
    }

    //overrride for growing
    protected override bool OnTryGrow()
    {
        int x = host.placeable.area[0].x;
        int y = host.placeable.area[0].y;

        // Only the rows the next stage adds are checked. With root 1, middle 3 and tip 2, stage 1
        // covers 3 rows and stage 2 covers 5, so rows 3 and 4 are tested. Nothing is marked here.
        int heightLastGrowth = GetTileHeightFromGrowth(growthStage);
        int heightToCheck = GetTileHeightFromGrowth(growthStage + 1);

        for (int i = heightLastGrowth; i < heightToCheck; i++) {
            //check the foreground
            TerrainType type = host.placeable.world.GetForeground(x, y + i);
            //if we can't plant here, stop now
            if (type != TerrainType.Empty) {
                return false;
            }
        }
        return true;
    }

    public int GetTileHeightFromGrowth(int growth)
    {
        // Stage 0 is the tip alone and stage 1 is root plus tip. Later stages add middles and
        // subtract one. With root 1, middle 3 and tip 2, stage 3 gives 1 + 2 + 3 * (3 - 1) - 1 = 8
        // rows.
        int heightAdjust = 0;
        if(growth == 0) {//just a tip
            heightAdjust += data.tipHeight;
        }else if(growth == 1) {//One root + 1 tip
            heightAdjust += data.rootHeight;
            heightAdjust += data.tipHeight;
        } else { //more than 1 growth root + stuff + tip 
            heightAdjust += data.rootHeight;
            heightAdjust += data.tipHeight;
            heightAdjust += data.middleHeight * (growth - data.rootHeight);
            heightAdjust -= 1;
        }

        return heightAdjust;
    }

    void CalculateFormationTiles()
    {
        // All old tiles are dropped first, so a shrunken vine keeps no stale registrations.
        UnregisterFormationTiles();
        int heightToCheck = GetTileHeightFromGrowth(growthStage);

        for (int i = 0; i < heightToCheck; i++) {
            //register the tiles
            bool success = RegisterFormationTile(host.placeable.area[0].x, host.placeable.area[0].y + i, i);
            // The first row that fails decides the new top: the chunk covering that row loses
            // everything above it, becomes a tip, and growthStage drops to its index. This path
            // does not save.
            if (!success) {

                int borderDex = 0;
                //back up to previous chuck
                LinkedListNode<FormationChunk> chunk = GetChunkFromTileIndex(i, out borderDex);

                while (chunk.Next != null) {
                    vineParts.Remove(chunk.Next);
                }

                chunk.Value.ClearImages();
                chunk.Value.AddImage(new Image("Formations_OLD/" + data.sprite + "_tip_" + RandomExtensions.Range(random, 0, data.tips)));

                growthStage = borderDex;
                break;
            }
        }
    }


    void CalculateVineParts(int stage)
    {       
        // The list is only built up here; a stage below count minus one adds nothing, and
        // shrinking is left to the cutting code.
        if (vineParts.Count == 0 && stage == 0) {//height change from nothing to stage zeroBAM
            FormationChunk vineTip = new FormationChunk();
            vineTip.health = data.boneHealth;
            vineTip.AddImage(new Image("Formations_OLD/" + data.sprite + "_tip_" + RandomExtensions.Range(random, 0, data.tips)));
            vineParts.AddLast(vineTip);

        } else if (vineParts.Count - 1 == stage) {//height is the same BAM
            return;

        } else { //height has changed BAM                        
                 //Zero case, make blob root and tip
            if (vineParts.Count <= 1) {
                //root
                FormationChunk vineBlob = new FormationChunk();
                vineBlob.health = data.boneHealth;
                vineBlob.AddImage(new Image("Formations_OLD/" + data.sprite + "_root_" + RandomExtensions.Range(random, 0, data.roots)));//All other sprite pieces are set via 'middle' logic
                //roots
                FormationChunk vineTip = new FormationChunk();
                vineTip.AddImage(new Image("Formations_OLD/" + data.sprite + "_tip_" + RandomExtensions.Range(random, 0, data.tips)));

                if (vineParts.Count == 0) {
                    vineParts.AddLast(vineTip);
                }
                vineParts.AddFirst(vineBlob);
            }


            // After the root step there are count minus two middles. The loop adds stage minus
            // that count minus one more. From an empty list at stage 3 that is two middles, for
            // four chunks in all.
            int numberOfMiddles = stage - (vineParts.Count - 2);
            for (int i = 0; i < numberOfMiddles - 1; i++){
                FormationChunk vineBlob = new FormationChunk();
                vineBlob.health = data.boneHealth;
                vineBlob.AddImage(new Image("Formations_OLD/" + data.sprite + "_mid_" + RandomExtensions.Range(random, 0, data.middles)));



                // Inserting before Last keeps the tip at the end, which GetChunkFromTileIndex and
                // the cut code rely on.
                vineParts.AddBefore(vineParts.Last, vineBlob);//the tip must always be last

            }
        }

        if (host.placeable != null) {
            CalculateFormationTiles();
        }
    }

    public override void Draw(float x, float y)
    {              
        Vector2 drawPos = new Vector2(x, y);

        float windAngleBonus = 90.0f;

        // This is integer division before the cast. With MaxGrowth 10 at stage 3, 10 / 4 gives
        // 2.0, so young vines sway more.
        float speed = (float)(MaxGrowth() / (growthStage + 1)); // the less growth the faster it moves

        float waveHeight = Mathf.Cos(Time.time + x * y )*(speed*0.3f);

        bool dropParticles = particleDrop.expired();
        if (dropParticles){
            // Next(3, 6) yields 3, 4 or 5.
            particleDrop.set(random.Next(3, 6));}



        for (LinkedListNode<FormationChunk> chunk = vineParts.First; chunk != null; chunk = chunk.Next){

            // The first chunk draws at angle 0, and each later one at the wind deflection summed
            // so far.
            chunk.Value.Draw(drawPos.x + 0.5f, drawPos.y, windAngleBonus - 90);

            //spawn a few particles
            if (dropParticles){
                float val = (float)random.NextDouble();
                // Each chunk has a one in five chance to spawn debris, two pieces above 0.9.
                // Clearing the flag allows one spawn per expiry.
                if(val > 0.8f){
                    int sizeX = (int) drawPos.x;
                    int sizeY = (int) drawPos.y;

                    int quantity;
                    if(val > 0.9){
                        quantity = 2;
                    }else{
                        quantity = 1;
                    }           

                    FormationHost.SpawnDebrisParticles(sizeX, sizeY, quantity, 1.0f, this);
                    dropParticles = false;
                }
                
            }


            //calculate next chunk + offsets 
            windAngleBonus += waveHeight;

            float nextx = Mathf.Cos(windAngleBonus * Mathf.Deg2Rad);
            float nexty = Mathf.Sin(windAngleBonus * Mathf.Deg2Rad);


            drawPos += new Vector2(nextx, nexty);
        }
    }
}
