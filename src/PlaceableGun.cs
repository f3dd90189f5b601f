/*
 * A handheld tool that aims, previews and places the placeable described by its PlaceableData.
 * OnEquip must run first: it sets up the renderer, an aim laser and a preview image for the lowest
 * fixture bit the data allows. Each frame, OnDraw clamps the aim point against terrain and a
 * maximum range, asks the world whether the placeable fits there, and draws a green or red tinted
 * preview. OnMouseDown repeats the same aim steps, then places the placeable if the world, the
 * data and the inventory all allow it. OnReload toggles the flip used by both drawing and placing.
 */
using System.Collections.Generic;
using LibNoise;
using LitJson;
using UnityEngine;

[Factory("Tools", "PlaceableGun")]
public class PlaceableGun : Tool
{
    #region Constructors

    public PlaceableGun()
    { }
    #endregion
    #region Methods

    /// <summary>
    /// The farthest the aim point may be from the muzzle; both OnDraw and OnMouseDown clamp to it.
    /// </summary>
    private float placeableMaxDistance = 18f;

    PlaceableData placeableData;

    Image previewImage;

    /// <summary>
    /// The result of the last OnDraw fit test, used only to pick the preview tint.
    /// </summary>
    bool isValid;

    /// <summary>
    /// Set in the image load callback to the frame height divided by the system scale, minus one;
    /// it is subtracted from area[0].y when drawing.
    /// </summary>
    float scaleHeight;

    Laser aimLaser;

    Point size;

    /// <summary>
    /// Toggled by OnReload; it mirrors the preview and is also passed to Place.
    /// </summary>
    bool flipped;

    public override void OnEquip()
    {
        // Caches the typed data that OnDraw and OnMouseDown rely on.
        this.placeableData = (PlaceableData)this.data;

        this.toolRenderer.offset = new Vector2(-0.1f, -0.3f);
        this.toolRenderer.pivot = new Vector2(-0.1f, -0.8f);
        this.toolRenderer.muzzle = new Vector2(1.3f, -0.3f);
        this.toolRenderer.detailPivot = new Vector2(0.65f, 0f);

        this.toolRenderer.setToolPart(ToolPart.Frame, "handheld/placeable_frame");

        this.toolRenderer.setDetail("handheld/detail/" + data.icon);

        this.toolRenderer.setOverlayFX(new AnimationSheet("handheld/hologun_hologram",
            64, 32, "hologramflash"), 0.05f, new int[] { 0, 1, 2, 3, 4, 5 }, false);

        this.aimLaser = this.owner.EOSWorld.laserManager.AddLaser(
            EGame.i.getDatabase().getTangible<LaserData>("placeableusell"));


        FixtureType fixtures = this.placeableData.fixtures;

        // Picks the lowest set bit among the first eight. With fixtures = 10 (bits 1 and 3), i = 1
        // matches and the loop breaks, so that fixture's cursor image becomes the preview.
        for (int i = 0; i < 8; i++)
        {
            FixtureType fixtureBit = (FixtureType)(1 << i);

            if (((fixtures) & (fixtureBit)) == fixtureBit)
            {
                this.previewImage = new Image("cursors/placeable_" + this.placeableData.sprite
                    + "_" + fixtureBit.ToString());

                // Runs once the image has loaded. A 128x64 sheet with animFrames (4, 2) gives a
                // 32x32 frame.
                this.previewImage.loadCallback = (string path, bool successful) =>
                {
                    this.size.x = this.previewImage.width / (int)this.placeableData.animFrames.x;
                    this.size.y = this.previewImage.height / (int)this.placeableData.animFrames.y;
                    this.scaleHeight = this.size.y / gc.system.scale - 1;

                    // Copies the material so the tint set in OnDraw changes only this preview, not
                    // other users of the loaded material.
                    this.previewImage.material = new Material(this.previewImage.material);
                };

                break;
            }
        }
    }

    public override void OnDraw()
    {
        UnityEngine.Color debugColor;

        // With no world, or a world that forbids placement, the laser is hidden and nothing is
        // drawn.
        if (this.owner.EOSWorld == null)
        {
            if (this.aimLaser != null)
            {
                this.aimLaser.SetVisible(false);
            }

            return;
        }

        if (!this.owner.EOSWorld.allowPlaceablePlacement)
        {
            if (this.aimLaser != null)
            {
                this.aimLaser.SetVisible(false);
            }
            return;
        }

        Vector2 muzzlePos = owner.GetMuzzlePosition();
        Vector2 end = owner.GetTargetPosition();
        Vector2 dif = end - muzzlePos;

        float hitDistance;
        Point hitPoint;

        // A hit pulls the aim point back one unit short of the hit, so a hit 5 units out leaves
        // end 4 units from the muzzle. dif is recomputed so the range clamp below measures the
        // shortened ray.
        if (this.owner.EOSWorld.collisionMap.raycastCollision(muzzlePos.x, muzzlePos.y,
            dif.x, dif.y, out hitDistance, out hitPoint, CollisionType.None))
        {
            hitDistance -= 1;
            end = dif.normalized * hitDistance + muzzlePos;

            dif = end - muzzlePos;
        }

        // A target 30 units out ends up 18 units out along the same direction.
        if (dif.magnitude > this.placeableMaxDistance)
        {
            end = dif.normalized * this.placeableMaxDistance + muzzlePos;
        }

        Point[] area;
        Point[] fixture;
        FixtureType fixtureType;

        // Coordinates are truncated to ints. The area and fixtureType outputs drive the offset and
        // drawing steps below.
        this.isValid = this.owner.EOSWorld.CanPlace(this.placeableData,
                (int)end.x, (int)end.y, out area, out fixture, out fixtureType);

        Vector2 parentOffset = Vector2.zero;

        // Applies small y nudges by fixture side. For a table, the offset comes from the placeable
        // found at area[0] shifted by one in y, and stays zero if none is found there.
        switch (fixtureType)
        {
            case FixtureType.Floor: parentOffset.y += 0.1f; break;
            case FixtureType.Ceiling: parentOffset.y -= 0.1f; break;
            case FixtureType.Left: parentOffset.y -= 0.1f; break;
            case FixtureType.Right: parentOffset.y -= 0.1f; break;
            case FixtureType.Table:
                Placeable tableParent = this.owner.EOSWorld.placeableLayer.GetPlaceable(new Point(area[0].x, area[0].y + 1));

                if (tableParent != null)
                {
                    parentOffset.y = tableParent.data.tableOffset;
                }

                break;
        }

        if (this.aimLaser != null)
        {
            this.aimLaser.SetPosition(muzzlePos.x, muzzlePos.y, end.x, end.y);
            this.aimLaser.SetEndHit(false);
            this.aimLaser.SetVisible(true);
        }


        if (this.previewImage.material != null)
        {
            if (this.isValid)
            {
                debugColor = new UnityEngine.Color(0f, 0.25f, 0f, 0f);
            }
            else
            {
                debugColor = new UnityEngine.Color(0.25f, 0f, 0f, 0f);
            }

            GL.Begin(GL.QUADS);
            this.previewImage.material.SetPass(0);
            this.previewImage.material.color = debugColor;

            // Flipped drawing starts requiredArea.x further along x and passes true for the first
            // mirror flag, so the mirrored frame is anchored at the far side of the area.
            if (!flipped)
            {
                this.previewImage.drawTile(area[0].x + parentOffset.x, area[0].y - scaleHeight + parentOffset.y, 0, this.size.x, this.size.y, false, false);
            }
            else
            {
                this.previewImage.drawTile(area[0].x + parentOffset.x + this.placeableData.requiredArea.x, area[0].y - scaleHeight + parentOffset.y, 0, this.size.x, this.size.y, true, false);
            }

            GL.End();
        }
    }
    public override void OnReload()
    {
        if (this.owner.EOSWorld == null)
        { return; }
        if (!this.owner.EOSWorld.allowPlaceablePlacement)
        { return; }
        // Only the local player can flip, and only where placement is allowed; the flag persists
        // across frames and placements.
        if (EGame.i.getLocalPlayer() != this.owner)
        { return; }

        this.flipped = !this.flipped;
    }

    public override void OnUnequip()
    {
        // Removes the aim laser before the renderer is cleared.
        if (this.aimLaser != null)
        {
            Laser.Remove(this.aimLaser);
        }

        this.toolRenderer.clear();
    }
    bool rightWasTrigDown;
    public override void OnMouseDown()
    {
        if (this.owner.EOSWorld == null)
        { return; }
        if (!this.owner.EOSWorld.allowPlaceablePlacement)
        { return; }
        if (this.owner.RightTriggerDown)
        { return; }

        // Uses the same aim, hit pull-back and range clamp as OnDraw, so the placement point
        // matches the previewed one.
        Vector2 muzzlePos = owner.GetMuzzlePosition();
        Vector2 end = owner.GetTargetPosition();
        Vector2 dif = end - muzzlePos;

        float hitDistance;
        Point hitPoint;

        if (this.owner.EOSWorld.collisionMap.raycastCollision(muzzlePos.x, muzzlePos.y,
            dif.x, dif.y, out hitDistance, out hitPoint, CollisionType.None))
        {
            hitDistance -= 1;
            end = dif.normalized * hitDistance + muzzlePos;

            dif = end - muzzlePos;
        }

        if (dif.magnitude > this.placeableMaxDistance)
        {
            end = dif.normalized * this.placeableMaxDistance + muzzlePos;
        }

        Point[] area;
        Point[] fixture;
        FixtureType fixtureType;

        // The checks run in order: world fit, the data's own CanPlace rules, then removal of one
        // charge of this item from the inventory. Place runs only if all three pass.
        if (this.owner.EOSWorld.CanPlace(this.placeableData,
            (int)end.x, (int)end.y, out area, out fixture, out fixtureType))
        {
            //Check if the placer is allowed to place the tangible here
            if (this.placeableData.CanPlace((PlayerEntity)this.owner, this.owner.EOSWorld, (int)end.x, (int)end.y))
            {

                if ((((PlayerEntity)owner).Container.getInventory().RemoveCharge(this.item.TangibleGUID, 1)))
                {
                    //Place the tangible in the world
                    if (this.owner.EOSWorld.Place(this.placeableData,
                         (int)end.x, (int)end.y, this.flipped, true, this.owner as PlayerEntity))
                    {
                        // The achievement stat advances only for the local player's placements.
                        if (this.owner == EGame.i.getLocalPlayer())
                        {
                            //achievement progress
                            SteamAPI.CSteamAchievements_ProgressStat("BA_IN");
                        }

                        //Serialize the item info to the tangible
                        Placeable placeable = this.owner.EOSWorld.placeableLayer.GetPlaceable(new Point((int)end.x, (int)end.y));

                        // The placeable is looked up at the aim point. An existing name tag is
                        // kept, otherwise the item's name is used, and the item's serial ID is
                        // copied.
                        if (placeable != null)
                        {
                            if (placeable.NameTag == null || placeable.NameTag == string.Empty)
                                placeable.NameTag = this.item.Name;

                            placeable.SerialID = this.item.serialID;
                        }

                        //Send the change to other players
                        if (gc.net.IsClient)
                        {
                            // On a client, the new placeable is added to the network chunk that
                            // covers the aim point in the owner's current world, if such a chunk
                            // is found.
                            WorldNetChunk chunkAtPos = null;

                            if (ENet.i.getWorldNetChunk(end.x, end.y, this.owner.currentWorld.worldID, out chunkAtPos))
                            {
                                chunkAtPos.AddPlaceable(placeable, this.owner as PlayerEntity, false);
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion
}
