/*
 * A placeable script that owns one dynamic point light and keeps it in step with the placeable's
 * power state. Setup creates the light at the placeable's middle, using the definition's radius
 * and emit values, then applies an optional hex color from customData. Setup runs when the world
 * is ready or the item is placed. OnVisibleUpdate recreates the light whenever power returns. The
 * light is removed and the field nulled when power is lost or the placeable is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jurassic;
using Jurassic.Library;

[Factory("Placeables","LightSource")]
public class LightSource : PlaceableScript {
    private static System.Random rand = new System.Random();
    DynamicPointLight lightSource = null;
    public override void OnInit() {
        if(placeable.animations.ContainsKey("on") == true) {
            placeable.currentAnimation = placeable.animations["on"];
        }
    }
    public override void OnWorldReady() {
        Setup();
    }
    public override void OnPlaced(PlayerEntity placer) {
        // The warning goes only to the local player who placed the item, and only when the
        // definition names a power node.
        if (placeable.data.powerNodeGUID != string.Empty && placer == EGame.i.getLocalPlayer()) {
            BannerTextUIAPI.AddWarningBannerText(placeable.data.name + " requires power.");
        }
        Setup();
    }
    private void Setup() {
        // Assigns a new light to lightSource; OnVisibleUpdate checks this field for null to decide
        // whether another light must be created.
        lightSource = placeable.world.nLighting.CreatePointLight(placeable.Middle, placeable.data.radiusLight, placeable.data.emitLight);

        // Parse from customData.
        string sColor = string.Empty;
        placeable.data.customData.getString("color", out sColor, string.Empty);
        // Expects at least six hex digits as RRGGBB, e.g. "FF8000" gives r=255, g=128, b=0, and
        // alpha is always opaque; a shorter or non-hex string throws from Substring or byte.Parse.
        if (sColor != string.Empty) {
            // Convert hex string to system color.
            byte r = byte.Parse(sColor.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(sColor.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(sColor.Substring(4,2), System.Globalization.NumberStyles.HexNumber);

            lightSource.color = new Color32(r,g,b,255);
        }
    }

    public override void OnVisibleUpdate() {
        // Both branches assign currentAnimation only when it differs, and create or remove the
        // light only on a state change, so per-frame calls do little work.
        if (placeable.IsPowered()) {
            if (placeable.animations.ContainsKey("off")) {
                Animation off = placeable.animations["off"];
                if (off != placeable.currentAnimation) {
                    placeable.currentAnimation = off;
                }
            }
            if (lightSource == null) {
                Setup();
            }
        }
        else {
            if (placeable.animations.ContainsKey("on")) {
                Animation on = placeable.animations["on"];
                if (on != placeable.currentAnimation) {
                    placeable.currentAnimation = on;
                }
            }
            if (lightSource != null) {
                lightSource.Remove();
                lightSource = null;
            }
        }
        base.OnVisibleUpdate();
    }

    public override void OnRemoved() {
        // With no game instance, nothing is removed and no sound plays.
        if(EGame.i == null) {
            return;
        }
        if (lightSource != null) {
            lightSource.Remove();
            lightSource = null;
        }
        // Only one specific placeable definition, matched by its GUID, plays a fixed sound at its
        // position when removed.
        if (placeable.data.guid == "d9f7265a-ba88-47aa-8382-82f7a91ad6b1") {
			gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("13fcc55b-3dfb-4305-9499-4d2c7e9c036b"), placeable.GetPosition());
        }
    }
}
