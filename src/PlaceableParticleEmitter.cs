/*
 * Emits particles at a placeable while a predefined event has it switched on; the settings come
 * from the placeable's custom data.
 */
using System;
using UnityEngine;

[Factory("Placeables", "PlaceableParticleEmitter")]
public class PlaceableParticleEmitter : PlaceableScript {
    public String emitterDataGUID = String.Empty;
    /// <summary>
    /// Fetched once from the game database by GUID and kept if OnInit runs again.
    /// </summary>
    private ParticleEmitterData emitterData;
    private int amountOfParticles = 1;
    private String particleTexture = String.Empty;
    private Vector2 positionOffset = Vector2.zero;
    private Vector2 animationFrames = Vector2.zero;
    private float rangeMod = 0.0f;
    bool turnedOn = false;

    public override void OnInit() {
        emitterDataGUID = placeable.data.GetCustomString("emitterDataGUID");
        rangeMod = placeable.data.GetCustomFloat("rangeMod");
        particleTexture = placeable.data.GetCustomString("particleTexture");
        positionOffset = placeable.data.GetCustomVector2("positionOffset");
        animationFrames = placeable.data.GetCustomVector2("animationFrames");
        amountOfParticles = placeable.data.GetCustomInt("amountOfParticles");
        if (emitterData == null && EGame.i != null)
            emitterData = EGame.i.getDatabase().getTangible<ParticleEmitterData>(emitterDataGUID);
    }
    
    /// <summary>
    /// While the emitter is turned on, spawns a batch on each visible update at the placeable's
    /// position plus the offset.
    /// </summary>
    public override void OnVisibleUpdate()
    {
        if(turnedOn)
            placeable.world.overParticleManager.SpawnParticals(amountOfParticles, rangeMod, particleTexture, placeable.GetPosition() + positionOffset, animationFrames, emitterData);
    }

    public override void OnPredefinedEventActivate(PredefinedEvent evt) {
        turnedOn = true;
    }

    public override void OnPredefinedEventDeactivate(PredefinedEvent evt) {
        turnedOn = false;
    }
}
