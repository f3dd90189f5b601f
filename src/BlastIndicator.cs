/*
 * Static helpers for explosion feedback: camera shake scaled by the local player's distance from a
 * point, and, in SetIndicator, optional tile damage in a circle plus sprite effects chosen by
 * blast range. SetIndicator acts only when the given world is the current one, and then shakes,
 * damages tiles and adds effects in that order. Each shake helper returns early when there is no
 * local player.
 */
using System;
using Random = System.Random;

public class BlastIndicator
{
    public BlastIndicator()
    {
    }

    /// <summary>
    /// Shared random source for the per-tile flag in SetIndicator's damage pass.
    /// </summary>
    static Random random = new Random();

    public static void ScreenShakeAtPoint(World CurrentWorld, float PosX, float PosY, int _range, float time, float power)
    {
        Entity l = EGame.i.getLocalPlayer();
        if (l == null)
            return;

        UnityEngine.Vector2 pos = UnityEngine.Vector2.zero;
        pos.x = PosX;
        pos.y = PosY;
        float Dis = UnityEngine.Vector2.Distance(l.pos, pos);

        // Linear falloff: tpercent is 1 at the centre and 0 at the edge of the range, so with
        // range 10 and distance 4, time and power are scaled by 0.6.
        float tdis = Dis / _range;
        float tpercent = 1 - tdis;

        // Between one and two ranges away a small fixed shake of 0.15 and 0.25 is used instead;
        // beyond that there is no shake.
        if (Dis <= _range)
            gc.system.ShakeCamera(time * tpercent, power * tpercent);
        else if (Dis <= _range * 2)
            gc.system.ShakeCamera(0.15f, 0.25f);
    }

    public static void ScreenShakeAtPoint(World CurrentWorld, float PosX, float PosY, int _range)
    {
        Entity l = EGame.i.getLocalPlayer();
        if (l == null)
            return;

        UnityEngine.Vector2 pos = UnityEngine.Vector2.zero;
        pos.x = PosX;
        pos.y = PosY;
        float Dis = UnityEngine.Vector2.Distance(l.pos, pos);

        float tdis = Dis / _range;
        float tpercent = 1 - tdis;

        // Same falloff with fixed base values of 0.5 and 6; at distance 5 within range 10 this
        // shakes for 0.25 with power 3.
        if (Dis <= _range)
            gc.system.ShakeCamera(0.5f * tpercent, 6 * tpercent);
        else if (Dis <= _range * 2)
            gc.system.ShakeCamera(0.15f, 0.25f);

    }

    public static void ForcedScreenShakeAtPoint(World CurrentWorld, float PosX, float PosY, float _range, float _time, float _power)
    {
        Entity l = EGame.i.getLocalPlayer();
        if (l == null)
            return;

        UnityEngine.Vector2 pos = UnityEngine.Vector2.zero;
        pos.x = PosX;
        pos.y = PosY;
        float Dis = UnityEngine.Vector2.Distance(l.pos, pos);

        // There is no falloff here: a player anywhere within _range gets the full time and power.
        if (Dis <= _range)
            gc.system.ShakeCamera(_time, _power);

    }

    public static void SetIndicator(int _range, float PosX, float PosY, EdgeDynamicWorld CurrentWorld, int tileDamage = 0, int shakeRange = -1)
    {
        // The references are compared as objects, so only the exact world instance that is
        // currently active triggers shake, damage and effects.
        if ((object)EGame.i.currentWorld != (object)CurrentWorld)
            return;

        // -1 reuses the blast range for the shake, and 0 turns the shake off.
        if (shakeRange == -1) shakeRange = _range;
        if (shakeRange != 0)
            BlastIndicator.ScreenShakeAtPoint((World)CurrentWorld, PosX, PosY, shakeRange);

        if (tileDamage != 0)
        {
            // Each tile in a circle of radius _range minus 1 around the rounded centre takes blast
            // damage; the random flag passed is true when NextDouble is above 0.8, about one tile
            // in five.
            CurrentWorld.foreachTileCircle(UnityEngine.Mathf.RoundToInt(PosX), UnityEngine.Mathf.RoundToInt(PosY), _range - 1, delegate(int tileX, int tileY)
            {
                CurrentWorld.DoDamageTile(true, TileDamageType.Blast, random.NextDouble() > 0.8f, tileDamage, tileX, tileY, true, true);
            });
        }

        #region Effects

        // set the sprites around the explosion
        switch (_range)
        {
            // Ranges 1 and 2 share the smallest pair of sprites; each case adds two four-frame
            // animations at 0.05 per frame.
            case 1:
            case 2:
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515452), 64, 16, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515356), 96, 96, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                break;
            case 3:
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515386), 128, 128, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515271), 128, 32, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                break;
            case 4:
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515322), 160, 160, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515207), 196, 64, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                break;
            case 5:
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515258), 192, 192, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515207), 196, 64, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                break;
            case 6:
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515143), 224, 224, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515176), 224, 64, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                break;
            case 7:
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639516103), 256, 256, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639516136), 256, 96, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                break;
            case 8:
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639516039), 288, 288, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639516136), 256, 96, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                break;
            case 9:
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639516072), 320, 320, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515973), 384, 128, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                break;
            // Ranges 10 to 12 share the largest pair; any range outside 1 to 12 adds no sprites.
            case 10:
            case 11:
            case 12:
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639516007), 352, 352, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                CurrentWorld.spriteEffects.addEffect(EffectDepth.Last, new AnimationEffect(PosX, PosY, f.S.A.jn(-1639515912), 512, 160, 0.05f, new int[4] { 0, 1, 2, 3 }, false));
                break;
        }

        #endregion Effects
    }
}
