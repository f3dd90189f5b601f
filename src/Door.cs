/*
 * A placeable door whose open state is kept in the placeable's custom data under "isOpen", not in
 * a field. Every change goes through the IsOpen setter, which picks the opening or closing
 * animation and flips Solid and Blend. Player activation, power, predefined events and placement
 * all funnel into that setter. Player activation works only when the custom bool ActivatedByPlayer
 * is set.
 */
using UnityEngine;


[Factory("Placeables", "Door")]
public class Door : PlaceableScript
{

    private bool isPlayerActivated;

    // Use this for initialization
    public override void OnInit()
    {
        this.isPlayerActivated = this.placeable.data.GetCustomBool("ActivatedByPlayer");
        // Assigning the stored value back to itself reruns the setter, so the animation and
        // collision match the saved state.
        IsOpen = IsOpen;
    }

    public override void OnWorldReady()
    {
        IsOpen = IsOpen;
        placeable.Solid = !IsOpen;
        placeable.Blend = IsOpen;
    }

    public override void OnActivate(PlayerEntity activator)
    {
        if (!isPlayerActivated)
            return;

        // Toggling reads the stored value, so each activation flips whatever state power or events
        // last set.
        IsOpen = !IsOpen;
    }

    public override void onPowerState(bool powered)
    {
        // Power overrides player choice: powered means open, unpowered means closed.
        this.IsOpen = powered;
    }

    public override void OnPredefinedEventActivate(PredefinedEvent evt)
    {
        IsOpen = true;
    }


    public override void OnPredefinedEventDeactivate(PredefinedEvent evt)
    {
        IsOpen = false;
    }

    public override void OnPlaced(PlayerEntity placer)
    {
        // A newly placed door always starts closed, whatever was stored before.
        IsOpen = false;
    }

    public override bool CanActivate()
    {
        return isPlayerActivated;
    }

    private bool IsOpen
    {
        get
        {
            bool val = false;
            placeable.customData.get("isOpen", out val);
            return val;
        }
        set
        {
            placeable.customData.set("isOpen", value);

            if (value)
            {
                placeable.currentAnimation = placeable.animations["opening"];
                // The chosen animation restarts from the beginning on every write, even when the
                // door was already in that state.
                placeable.currentAnimation.rewind();
                placeable.Solid = false;
                placeable.Blend = true;
            }
            else
            {
                placeable.currentAnimation = placeable.animations["closing"];
                placeable.currentAnimation.rewind();
                placeable.Blend = false;
                placeable.Solid = true;
            }
        }
    }

    public override void OnPostLoad()
    {
        bool temp = false;
        this.placeable.customData.get("isOpen", out temp);
    }

    public override void OnPreSave()
    {
        // With EGame.i null nothing is written here, so the value already in custom data is what
        // gets saved.
        if (EGame.i == null)
        {
            return;
        }
        this.placeable.customData.set("isOpen", this.IsOpen);


    }
}
