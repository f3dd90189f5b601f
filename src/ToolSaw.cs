/*
 * A cutting tool that, while the left trigger is held, aims a beam from the muzzle toward the
 * target point, capped at the data's length, and wears down formation terrain under the beam's
 * end. OnEquip loads the sprite, beam, laser and sound from ToolSawData. OnDraw places the laser
 * for every owner, while OnUpdate runs the looping sound for every owner but draws the beam and
 * deals damage only for the local player. Both skip all work when the world is missing or forbids
 * plant removal, and OnUnequip and OnExit take down the laser and sound.
 */
using System.Collections.Generic;
using UnityEngine;

[Factory("Tools", "ToolSaw")]
public class ToolSaw : Tool
{
    BeamRenderer beam;
    SoundInstance cuttingSound = null;
    SoundData cuttingSoundData;

    ToolSawData sawData;

    Laser laser;

    /// <summary>
    /// Gates damage: at most one DamageFormation call happens per expiry, after which the timer is
    /// reset.
    /// </summary>
    Timer cutTimer = new Timer(0.2f);

    public override void OnEquip()
    {
        sawData = (ToolSawData)data;

        toolRenderer.offset = new Vector2(-0.3f, -0.3f);
        toolRenderer.pivot = new Vector2(-0.15f, -0.3f);
        toolRenderer.muzzle = new Vector2(2.5f, 0.2f);
        toolRenderer.setToolPart(ToolPart.Frame, "Textures/SurvivorGUI/Tools/" + data.sprite);
        beam = new BeamRenderer("Textures/SurvivorGUI/Tools/" + sawData.beamFX, 0.05f, 4, 64, 32);

        string laserFX = "Textures/SurvivorGUI/Tools/Dortario_SawLaser";
        // Falls back to the fixed laser sheet when the data gives an empty name.
        if(sawData.laserFX != string.Empty)
            laserFX = sawData.laserFX;

        laser = owner.EOSWorld.laserManager.AddLaser( EGame.i.getDatabase().getTangible<LaserData>( laserFX ) );
        cuttingSoundData = EGame.i.getDatabase().getTangible<SoundData>(sawData.cuttingSound);

        if (sawData.overlayFx != string.Empty)
        {
            AnimationSheet overlayFX = new AnimationSheet(sawData.overlayFx, 92, 32, "SurvivorGUI");
            toolRenderer.setOverlayFX(overlayFX, 0.05f, new int[] { 0, 1, 2, 3, 4 }, false);
        }
    }

	public override void OnDraw ()
	{
        if (owner.EOSWorld == null)
            return;

        if (!owner.EOSWorld.allowPlantRemove)
            return;

        Vector2 muzzlePos = owner.GetMuzzlePosition();
        Vector2 targetPos = owner.GetTargetPosition();
        Vector2 diff = (targetPos - muzzlePos);

        // Example: muzzle (0,0), target (30,40) and length 10 give a diff of (30,40) with length
        // 50, clamped to (6,8), so the end point becomes (6,8).
        diff = Vector2.ClampMagnitude( diff, sawData.length );
        targetPos = diff + muzzlePos;


        laser.SetVisible(false);

        if (owner.LeftTriggerDown)
        {
            laser.SetVisible(true);
            // The float end point is cast to int, truncating toward zero, to pick the terrain
            // cell. End-hit is set only over formation.
            if (owner.EOSWorld.GetForeground( (int) targetPos.x, (int) targetPos.y) == TerrainType.Formation)
            {
                laser.SetPosition(muzzlePos.x, muzzlePos.y, targetPos.x, targetPos.y);
                laser.SetEndHit(true);
            }
            else
            {
                laser.SetPosition(muzzlePos.x, muzzlePos.y, targetPos.x, targetPos.y);
                laser.SetEndHit(false);
            }
        }
	}
	
	public override void OnUpdate ()
	{
        if (owner.EOSWorld == null)
            return;

        if (!owner.EOSWorld.allowPlantRemove)
            return;

        // The sound starts when the trigger goes down, follows the owner while it is held, and is
        // stopped and dropped on release, so this saw holds at most one instance.
        if (cuttingSound == null && owner.LeftTriggerDown)
        {
            cuttingSound = gc.system.sound.Play(cuttingSoundData, true);
            cuttingSound.loop = true;
            cuttingSound.Volume = 0.33f;
        }

        if (cuttingSound != null && owner.LeftTriggerDown)
        {
            cuttingSound.Position = owner.pos;
        }

        if (cuttingSound != null && !owner.LeftTriggerDown)
        {
            cuttingSound.Stop();
            cuttingSound = null;
        }

        // Everything below, including the damage, runs only when the owner is the local player.
        if (EGame.i.getLocalPlayer() != owner)
            return;

        Vector2 muzzlePos = owner.GetMuzzlePosition();
        Vector2 targetPos = owner.GetTargetPosition();
        Vector2 diff = (targetPos - muzzlePos);

        diff = Vector2.ClampMagnitude( diff, sawData.length );
        targetPos = diff + muzzlePos;

        if (owner.LeftTriggerDown)
        {
            if (owner.EOSWorld.GetForeground((int)targetPos.x, (int)targetPos.y) == TerrainType.Formation)
            {
                // Cutting formation uses full volume and beam alpha. When the beam hits nothing
                // cuttable, the volume drops to 0.33 and the alpha to 0.75.
                if (cuttingSound != null)
                    cuttingSound.Volume = 1.0f;
                
                beam.color.a = 1.0f;
                beam.draw(muzzlePos.x, muzzlePos.y, targetPos.x, targetPos.y, true);
                if (cutTimer.expired())
                {
                    owner.EOSWorld.formationManager.DamageFormation( (int) targetPos.x, (int) targetPos.y, owner.EOSWorld, sawData.damageApplied, sawData.dropMod, owner );
                    cutTimer.reset();
                }
            }
            else
            {
                if (cuttingSound != null)
                    cuttingSound.Volume = 0.33f;

                beam.color.a = 0.75f;
                beam.draw(muzzlePos.x, muzzlePos.y, targetPos.x, targetPos.y, false);
            }
        }
	}
	
	public override void OnUnequip ()
	{
        if (laser != null)
        {
            Laser.Remove(laser);
        }
        if (cuttingSound != null)
        {
            cuttingSound.Stop();
            cuttingSound = null;
        }
        // Unlike OnExit, unequipping also clears the renderer's parts and effects.
        toolRenderer.clear();
	}

    public override void OnExit()
    {
        if (laser != null)
        {
            Laser.Remove(laser);
        }
        if (cuttingSound != null)
        {
            cuttingSound.Stop();
            cuttingSound = null;
        }
    }
}
