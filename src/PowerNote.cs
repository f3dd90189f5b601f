/*
 * Placeable script that steps through a list of sound names each time it is activated, storing the
 * chosen index in the placeable's custom data. When powered it switches to animation "2" and plays
 * the sound stored under the placeable's characterPath string followed by the chosen name, at the
 * placeable's middle; unpowered it shows animation "1".
 */
using UnityEngine;
using System.IO;

[Factory("Placeables", "PowerNote")]
public class PowerNote : PlaceableScript {
  // save a state that the user selected, set the animation to that

  private string[]  allNotes = {
    "eloop08b", "eloop08bb", "eloop08a", "eloop08A", 
    "eloop08s", "eloop08S", "eloop08d", "eloop08e", "eloop08E", "eloop08f", "eloop08F", 

    "eloop10b", "eloop10bb", "eloop10a", "eloop10A", 
    "eloop10s", "eloop10S", "eloop10d", "eloop10e", "eloop10E", "eloop10f", "eloop10F", 
    
    "eloop12b", "eloop12bb", "eloop12a", "eloop12A", 
    "eloop12s", "eloop12S", "eloop12d", "eloop12e", "eloop12E", "eloop12f", "eloop12F", 
    
    "eloop13b", "eloop13bb", "eloop13a", "eloop13A", 
    "eloop13s", "eloop13S", "eloop13d", "eloop13e", "eloop13E", "eloop13f", "eloop13F", 
    
    "eloop15b", "eloop15bb", "eloop15a", "eloop15A", 
    "eloop15s", "eloop15S", "eloop15d", "eloop15e", "eloop15E", "eloop15f", "eloop15F", 
    
    "aloop16b", "aloop16bb", "aloop16a", "aloop16A", "aloop16s", 
    "aloop16S", "aloop16d", "aloop16e", "aloop16E", "aloop16f", "aloop16F", 
    
    "aloop18b", "aloop18bb", "aloop18a", "aloop18A", "aloop18s", 
    "aloop18S", "aloop18d", "aloop18e", "aloop18E", "aloop18f", "aloop18F", 
    
    "aloop24b", "aloop24bb", "aloop24a", "aloop24A", "aloop24s", 
    "aloop24S", "aloop24d", "aloop24f", "aloop24F",

    "event_ancient_isgenerator_alarm", "event_ancient_isgenerator_disarm"
  };

  private int CurrentNote {
    get {
      int val = 0;
      // The index lives in customData under "currentNote", so it goes wherever that data is kept.
      placeable.customData.get<int>("currentNote", out val);
      return val;
    }
    set {
      placeable.customData.set("currentNote", value);
    }
  }

  public override void onPowerState(bool powered) {
    if (powered) {
      placeable.currentAnimation = placeable.animations["2"];

      string characterPath = placeable.data.GetCustomString("characterPath");
      // With no characterPath the powered animation still shows but no sound plays.
      if (characterPath == "") return;

      string audioPath = characterPath + allNotes[CurrentNote];
      
      Debug.Log("Path: " + audioPath);
      
      SoundData data = EGame.i.getDatabase().getTangible<SoundData>(audioPath);
      // A path with no sound entry in the database plays nothing.
      if (data == null) return;

      gc.system.sound.Play(data, placeable.Middle);
      
      return;
    } else {
      placeable.currentAnimation = placeable.animations["1"];
    }
  }
  
  public override void OnActivate(PlayerEntity activator) {  
    // Wraps from the last index back to 0, so CurrentNote stays within allNotes.
    if (CurrentNote >= allNotes.Length-1) {
      CurrentNote = 0;
    } else {
      CurrentNote ++;
    }

    // Only the activating local player sees the banner naming the new note.
    if (EGame.i.getLocalPlayer() == activator) {
      // client local
      BannerTextUIAPI.AddCenterBannerText("Selected Note: " + allNotes[CurrentNote], "#eee");
    }
  }
  
  public override void OnPlaced(PlayerEntity placer) {
   // A freshly placed note shows the unpowered animation.
   placeable.currentAnimation = placeable.animations["1"];
  }

  public override void OnPostLoad() {
    placeable.currentAnimation = placeable.animations["1"];
  }
}
