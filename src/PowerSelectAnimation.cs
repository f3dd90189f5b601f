/*
 * Picks the placeable's animation from six power inputs and, when the placeable emits light,
 * creates a tinted point light. Placement, loading and every input change run the same check, but
 * only off the client. With no power node the animation falls back to "0"; otherwise
 * GetSelectedFrame packs the powered inputs into a number and uses it as the animation key. The
 * light is created on the first visible update and removed with the placeable.
 */
using UnityEngine;

[Factory("Placeables", "PowerSelectAnimation")]
public class PowerSelectAnimation : PlaceableScript {

    private DynamicPointLight lightSource = null;

    public override void OnPostLoad() {
        if (gc.net.IsClient) {
            return;
        }

        if (placeable.getPIOSNode() == null) {


            placeable.currentAnimation = placeable.animations["0"];
            return;
        }

        // Greedy, collect all power states
        GetSelectedFrame(placeable.getPIOSNode());
    }

    public override void onPowerInputChange(string linkName, LinkStateChange change) {
        if (gc.net.IsClient) {
            return;
        }

        if (placeable.getPIOSNode() == null) {


            placeable.currentAnimation = placeable.animations["0"];
            return;
        }

        // Greedy, collect all power states
        GetSelectedFrame(placeable.getPIOSNode());
    }

    public override void OnPlaced(PlayerEntity placer) {
        if (gc.net.IsClient) {
            return;
        }

        if (placeable.getPIOSNode() == null) {


            placeable.currentAnimation = placeable.animations["0"];
            return;
        }


        // Greedy, collect all power states
        GetSelectedFrame(placeable.getPIOSNode());
    }

    /// <summary>
    /// Each input adds one bit (A=1, B=2, C=4, D=8, E=16, F=32), so keys range from 0 to 63.
    /// Example: A and C powered gives 5 and selects animation "5"; a combination with no matching
    /// animation falls back to "0".
    /// </summary>
    private void GetSelectedFrame(PIOSNode node) {
        int selectedFrame = 0;

        if (node.IsInputPowered("A")) {
            selectedFrame += 1;
        }

        if (node.IsInputPowered("B")) {
            selectedFrame += 2;
        }

        if (node.IsInputPowered("C")) {
            selectedFrame += 4;
        }

        if (node.IsInputPowered("D")) {
            selectedFrame += 8;
        }

        if (node.IsInputPowered("E")) {
            selectedFrame += 16;
        }

        if (node.IsInputPowered("F")) {
            selectedFrame += 32;
        }

        if (placeable.animations.ContainsKey("" + selectedFrame)) {
            placeable.currentAnimation = placeable.animations["" + selectedFrame];
        } else {
            placeable.currentAnimation = placeable.animations["0"];
        }
    }

    public override void OnVisibleUpdate() {
        if (lightSource == null && placeable.data.emitLight > 0f && lightSource == null) {
            lightSource = placeable.world.nLighting.CreatePointLight(placeable.Middle, placeable.data.radiusLight, placeable.data.emitLight);

            string lightColor = string.Empty;
            // The color is read as six hex digits, two each for red, green and blue; a shorter or
            // non-hex value makes Substring or byte.Parse throw.
            placeable.data.customData.getString("lightColor", out lightColor, string.Empty);

            if (lightColor != string.Empty) {

                byte R = byte.Parse(lightColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                byte G = byte.Parse(lightColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                byte B = byte.Parse(lightColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

                lightSource.color = new Color32(R, G, B, 255);
            }
        }
    }

    public override void OnRemoved() {
        if (lightSource != null) {
            lightSource.Remove();
        }

        base.OnRemoved();
    }


}
