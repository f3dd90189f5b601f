/*
 * Placeable switch that chooses one of five delay durations. Each activation steps the selected
 * index, the index is saved to and restored from custom data, and placing it or the world becoming
 * ready loads the chosen duration into a paused timer.
 */
using UnityEngine;

[FactoryAttribute("Placeables", "DelayTimerSwitch")]
public class DelayTimerSwitch : PlaceableScript
{
    int ArrayPositionBuffer;
    int ArrayPosition;
    float[] TimeSignatures = { 0.12f, 0.25f, 0.5f, 1, 2 };
	bool On;
    Timer TimeForSwitch = new Timer(0);
	
    public override void OnPostLoad()
    {
        placeable.customData.get("ArrayPosition", out ArrayPosition);
    }

    public override void OnPreSave()
    {
        placeable.customData.set("ArrayPosition", ArrayPosition);
    }

    public override void OnPlaced(PlayerEntity placer)
    {
		TimeForSwitch.set(TimeSignatures[ArrayPosition]);
        TimeForSwitch.pause();
    }
	
	public override void OnWorldReady()
	{
		TimeForSwitch.set(TimeSignatures[ArrayPosition]);
        TimeForSwitch.pause();
	}

    public override void OnUpdate()
    {
    }

    public override void OnActivate(PlayerEntity activator)
    {
        // The buffer cycles 0 to 4 and then wraps, and ArrayPosition takes its value before the
        // increment: buffer 4 gives position 4, then the next press gives 0. The buffer isn't
        // saved, so the first press after loading selects 0.
        if (ArrayPositionBuffer > 4)
            ArrayPositionBuffer = 0;
        ArrayPosition = ArrayPositionBuffer;
        ArrayPositionBuffer++;
    }
}
