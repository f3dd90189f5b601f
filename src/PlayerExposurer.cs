/*
 * Tracks depth-based toxic exposure for a player each frame. Depth as a fraction of world height
 * becomes an exposure rank. Comparing that rank with the stored one decides whether the exposure
 * timer fills or drains. The timer drives the HUD bar and, on the server, the exposed flag and
 * periodic toxic damage. Update must run every frame with a live world, since it integrates
 * Time.deltaTime, and Reset clears the flag and timer.
 */
using UnityEngine;

public class PlayerExposurer
{
    const float min_o2_full_pressure = 0.8f;
    const float min_o2_warn_pressure = 0.6f;

    //Percent of max depth per rank * rank.
    public const float ExposureTimeBase = 10;
    public float ExposureSafeRange = 0.05f;
    public float ExposurePercentPerRank = 0.01f;
    public float ExposureNaturalRankMulitplyer = 2;
    public float ExposureTime = ExposureTimeBase;
    public float ExposureGainModulator = 0.8f;
    public float ExposureLossModulator = 1.5f;

    public float currentExposureRank = 0;
    public float exposureTimer;
    public bool becomingExposed;
    public bool exposed;

    Timer exposureDamageTick = new Timer(0);

    PressureState currentPressureState;

    //This returns how deep the player will go before increasing exposure protection
    public float ExposureDepth(PlayerEntity playerEntity)
    {
        // Inverts the rank formula in Update: with rank 0 and world height 1000 this gives (0 +
        // 0.05) * 1000 = 50 units.
        return ((currentExposureRank / ExposureNaturalRankMulitplyer * ExposurePercentPerRank) + ExposureSafeRange) * playerEntity.EOSWorld.height;
    }

    public void Update(PlayerEntity playerEntity, Planetoid parentPlanetoid)
    {
        // Recalc stats
        PressureState newPressureState = PressureState.None;

        if (playerEntity.EOSWorld == null)
        {
            return;
        }

        // don't calc if overworld don't exist, could be loading
        if (playerEntity.EOSWorld is EdgeAlternateWorld)
        {
            // The alternate world reports an empty bar (0 of 1) and skips all exposure work,
            // leaving the timer untouched.
            StatsUIAPI.SendExposureChange(0, 1);
            return;
        }

        if (currentPressureState != newPressureState)
        {
            currentPressureState = newPressureState;
        }

        // Exposure timer    
        float depthPercent = playerEntity.pos.y / playerEntity.EOSWorld.height;

        // Are we at puppet error
        if (EGame.i.puppetError)
            depthPercent = 10;

        // Exposure rank 
        float tmpExpRank = ((depthPercent - ExposureSafeRange) / ExposurePercentPerRank) * ExposureNaturalRankMulitplyer;
        // Example: y 150 in a 1000-high world gives depth 0.15, so rank = (0.10 / 0.01) * 2 = 20;
        // depths under 0.05 give negative ranks, and a puppet error's depth of 10 gives 1990.
        float newExposureRank = tmpExpRank;

        // If we increased exposure do codex unlock
        if (newExposureRank > currentExposureRank - 1)
            playerEntity.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>(ExposureIds.LoreExposure), 0);

        // A rising rank fills the timer, and any other rank drains it.
        becomingExposed = newExposureRank > currentExposureRank;

        if (becomingExposed)
        {
            // At 0.8 per second, the default 10-second bar takes 12.5 s to fill.
            exposureTimer += Time.deltaTime * ExposureGainModulator;
        }
        else
        {
            // Draining at 1.5 per second empties a full bar in about 6.7 s.
            exposureTimer -= Time.deltaTime * ExposureLossModulator;
            exposureTimer = Mathf.Clamp(exposureTimer, 0, ExposureTimeBase);
        }

        // This final clamp keeps the timer within 0 to ExposureTime on both branches, which the
        // equality checks below rely on.
        exposureTimer = Mathf.Clamp(exposureTimer, 0, ExposureTime);

        // Update client hud if we are on a client
        if (EGame.i.getLocalPlayer() == playerEntity)
            StatsUIAPI.SendExposureChange(exposureTimer, ExposureTime);

        // Only the server applies exposure
        if (!gc.net.IsClient)
        {
            // Exposed is set only when a rising timer reaches the cap and cleared only when a
            // draining one hits 0, so it holds its value in between.
            if (becomingExposed && exposureTimer == ExposureTime)
                exposed = true;
            else if (!becomingExposed && exposureTimer == 0)
                exposed = false;
            // Any pressure state other than None cancels exposure.
            if (currentPressureState != PressureState.None)
                exposed = false;

            if (exposed && exposureDamageTick.expired())
            {
                // Example: depth 0.15 and rank 20 against a stored 0 give (int)(22.5 + 2) = 24.
                int damage = (int)((depthPercent * 100 * 1.5f) + ((newExposureRank - currentExposureRank) * 0.1f));
                // The achievement fires when this hit would take the player's health to zero or
                // below.
                if (damage >= playerEntity.health)
                    SteamAPI.CSteamAchievements_SetAchievement(ExposureIds.AchievementExposed);
                playerEntity.receiveDamage(DamageType.Toxic, damage, playerEntity);
                // Re-arms the tick at 1, spacing out further hits while exposed.
                exposureDamageTick.set(1);
            }
        }
    }

    public void Reset()
    {
        // Ranks, pressure state and the damage tick are left as they are.
        exposed = false;
        exposureTimer = 0;
    }
}
