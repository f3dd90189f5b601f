/*
 * Server-side script for the Vinny NPC that drives one point light. A Growth special stores a
 * deadline one day ahead in the NPC's customData. The periodic update sets the light to full
 * brightness while that deadline is still in the future and to zero after it. The light is created
 * on the first timer expiry, and only its brightness changes after that.
 */
using UnityEngine;
using System;

[Factory("NPCs", "Vinny")]
public class Vinny : NPCScript
{
  DynamicPointLight growLight;
  NPC npc;
  Timer glowTimer = new Timer(5);

  public Vinny()
  { }

  private long LastGlowReset
  {
    get
    {
      long value = 0;
      npc.customData.get("LastGlowReset", out value);
      return value;
    }
    set
    {
      npc.customData.set("LastGlowReset", value);
    }
  }

  public override void init()
  {
    base.init();

    npc = (NPC)scriptedEntity;
    //Start anchored in ground
    npc.ignoreTerrain = false;
    npc.gravityFactor = 1.0f;
  }

  public override void OnAnchored(Placeable placeable)
  {
    npc.pos = npc.GetAnchor().Middle;
    //Start anchored in ground
    npc.ignoreTerrain = false;
    npc.gravityFactor = 1.0f;
  }

  public override void update()
  {
    if (gc.net.IsClient)
      return;

    if (glowTimer.expired())
    {
      // After the first expiry (5 on the initial timer), the check repeats every 300.
      glowTimer.set(300);

      float brightness = 0.0f;
      npc.SetFlag("Growing", false);

      // Ticks are DateTime ticks of 100 ns, so the deadline set in ActivateSpecial keeps the light
      // on for 24 hours of local clock time.
      if (LastGlowReset > DateTime.Now.Ticks)
      {
        brightness = 1.0f;
      } else
      {
        brightness = 0.0f;
      }

      if (growLight == null)
      {
        growLight = scriptedEntity.EOSWorld.nLighting.CreatePointLight(scriptedEntity.pos, 15, brightness);
      } else
      {
        growLight.brightness = brightness;
      }
    }

  }

  public override void ActivateSpecial(string option, PlayerEntity player)
  {
    if (option == "Growth")
    {
      LastGlowReset = DateTime.Now.Ticks + TimeSpan.TicksPerDay;
      // Forcing the timer done makes the next server update apply the new brightness at once
      // instead of waiting out the 300 interval.
      glowTimer.forceDone();
    }
  }
}
