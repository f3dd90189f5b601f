/*
 * Owns at most one weather particle emitter for one world and keeps it around the local player.
 * SetWeather replaces any previous emitter and creates a new one only for snow. Update then
 * follows the player while the player is in this world and hides the emitter otherwise.
 */
using UnityEngine;

public class PrecipitationManager {

    private EParticleEmitter precipitation;
    private EdgeDynamicWorld world;

    public PrecipitationManager(EdgeDynamicWorld world) {
        this.world = world;
    }

    public void SetWeather(WeatherType weather, float power) {

        // The old emitter is disabled before its reference is dropped, so switching to weather
        // without an emitter leaves none showing.
        if (precipitation != null) {
            precipitation.Enabled = false;
            precipitation = null;
        }

        switch (weather) {

            case WeatherType.Snow:

                precipitation = world.underParticleManager.CreateGlobalEmitter(Vector2.zero, EGame.instance.getDatabase().getTangible<ParticleEmitterData>("snowStormSpritesOnlyEmitter"));
                precipitation.Enabled = true;

                break;

        }
        
    }
	
	public void Update () {

        if (EGame.instance.getLocalPlayer() == null || precipitation == null) {
            return;
        }


        if (EGame.instance.getLocalPlayer() != null && EGame.instance.getLocalPlayer().currentWorld == world) {
            this.precipitation.Enabled = true;
            this.precipitation.position = EGame.instance.getLocalPlayer().GetPosition();
        }
        else {
            this.precipitation.Enabled = false;
        }

	}


}
