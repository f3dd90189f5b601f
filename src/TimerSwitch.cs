/// <summary>
/// Lets players pick a switching period: each activation steps to the next of five intervals and
/// restarts the timer with it, and the chosen index is kept in the placeable's custom data across
/// saves.
/// </summary>
[Factory("Placeables", "TimerSwitch")]
public class TimerSwitch : PlaceableScript {
    
    int ArrayPosition;
    int ArrayPositionBuffer;
    float[] TimeSignatures = {0.12f, 0.25f, 0.5f, 1.0f, 2.0f};

    Timer TimeForSwitch = new Timer(0);

    public TimerSwitch()
    {
    }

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

        return;
    }

    public override void OnWorldReady()
    {
        TimeForSwitch.set(TimeSignatures[ArrayPosition]);
    }

    public override void OnUpdate()
    {
    }


    public override void OnActivate(PlayerEntity activator)
    {
        // Cycles 0, 1, 2, 3, 4 and then back to 0, keeping ArrayPosition inside the five-entry
        // TimeSignatures array.
        if(ArrayPositionBuffer > 4)
            ArrayPositionBuffer = 0;

        ArrayPosition = ArrayPositionBuffer;
        TimeForSwitch.set(TimeSignatures[ArrayPosition]);
        ArrayPositionBuffer++;
    }
}
