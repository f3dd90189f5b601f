using UnityEngine;
using System.Collections.Generic;
#if CLIENT
using Coherent.UI.Binding;
#endif

[Factory("Placeables", "PoweredSelect")]
public class PoweredSelect : PlaceableScript {
  // save a state that the user selected, set the animation to that

  private DynamicPointLight lightSource;

  public int SlotSave {
    get {
      int val = 0;
      placeable.customData.get<int>("saveState", out val);
      return val;
    }
    set {
      placeable.customData.set("saveState", value);
      SetAnimation();
    }
  }

  public override void OnActivate(PlayerEntity activator) {  
    if (SlotSave > 54) {
      SlotSave = 0;
    } else {
      SlotSave ++;
    }
    SetAnimation();
  }
  
  public override void OnPlaced(PlayerEntity placer) {
   SetAnimation();
  }

  public override void OnPostLoad() {
    SetAnimation();
  }

  public override void onPowerState(bool powered) {
    SetAnimation();
  }

  private void SetAnimation() {
    if (placeable.animations.ContainsKey("" + SlotSave) && placeable.IsPowered()) {
      placeable.currentAnimation = placeable.animations["" + SlotSave];
    } else {
      placeable.currentAnimation = placeable.animations["off"];
    }
  }

  public override void OnVisibleUpdate() {
    if (lightSource == null && placeable.data.emitLight > 0 && lightSource == null) {
      lightSource = (DynamicPointLight)placeable.world.nLighting.CreatePointLight(placeable.Middle, 
        placeable.data.radiusLight, 
        placeable.data.emitLight);
      
      string colorState = string.Empty;
      placeable.data.customData.getString("color", out colorState, string.Empty);
      if (colorState != string.Empty) {
        byte R = System.Byte.Parse(colorState.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte G = System.Byte.Parse(colorState.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte B = System.Byte.Parse(colorState.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

        lightSource.color = new Color32(R, G, B, 255);
      }
    }
  }

  public override void OnRemoved() {
    if (lightSource != null) lightSource.Remove();
    base.OnRemoved();
  }
}
