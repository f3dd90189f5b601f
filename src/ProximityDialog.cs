/*
 * Drives a placeable that shows a dialog hologram when a player comes within range, as long as a
 * dialog id is stored in its customData. OnVisibleUpdate scans for a player only while no target
 * is held and arms TheStartDelay on detection. When that delay expires it plays the hologram start
 * animation, and the removal of that animation reveals the idle loop made in OnInit.
 * OnDialogInvoke hides the loop, plays the reverse animation and clears the target. OnReset, also
 * reached through OnActivate, clears the activation state and MyPower.
 */
using UnityEngine;

[Factory("Placeables", "ProximityDialog")]
public class ProximityDialog : PlaceableScript
{

    public ProximityDialog()
	{
	}

    private Entity TargetForDialog;
    string ResetPlaceable = string.Empty;

    bool activated = false;
    bool dialogStarted = false;

    bool TempDone = false;
    bool MyPower = false;

    AnimationEffect holoIdle;

    /// <summary>
    /// The player search in OnVisibleUpdate uses this radius.
    /// </summary>
    float range = 3.5f;//default = 3.5(this is also the target searching for dialogue)

    private Entity[] nearEntities = new Entity[8];

    Timer TheStartDelay = new Timer(0);
    float activateDelay = 2.0f;
    

    public override void OnInit()
    {
        base.OnInit();

        //holodisplay idle
        Vector2 screenPos = placeable.Middle;
        // All three hologram effects sit 0.5 right of and 0.75 above the placeable's Middle, so
        // they line up.
        screenPos.x += 0.5f;  screenPos.y += 0.75f;
        holoIdle = new AnimationEffect(screenPos.x, screenPos.y, "HoloDissolveLoop", 96, 128, 0.11f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, true);
        placeable.world.spriteEffects.addEffect(EffectDepth.Background, holoIdle);
        // The idle loop stays hidden until the start animation's removal callback shows it.
        holoIdle.visible = false;

    }

    private AnimationEffect DoHoloStart()
    {
        Vector2 screenPos = placeable.Middle; screenPos.x += 0.5f; screenPos.y += 0.75f;
        AnimationEffect newEffect = new AnimationEffect(screenPos.x, screenPos.y, "HoloDissolve", 96, 128, 0.11f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, false);
        placeable.world.spriteEffects.addEffect(EffectDepth.Background, newEffect);
        
        return newEffect;
    }

    private AnimationEffect DoHoloEnd()
    {
        Vector2 screenPos = placeable.Middle;  screenPos.x += 0.5f; screenPos.y += 0.75f;
        AnimationEffect newEffect = new AnimationEffect(screenPos.x, screenPos.y, "HoloReverse", 96, 128, 0.11f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, false);
        placeable.world.spriteEffects.addEffect(EffectDepth.Background, newEffect);

        return newEffect;
    }

    private string DialogGUID
    {
        get
        {
            string val = string.Empty;
            // The id is kept in the placeable's customData under "DialogGUID" rather than in a
            // field.
            placeable.customData.get<string>("DialogGUID", out val);
            return val;
        }

        set
        {
            placeable.customData.set("DialogGUID", value);
        }
    }

    public override void OnPlaced(PlayerEntity placer)
    {
        string guid = string.Empty;
        // An empty id is written only when the key is missing, so a placeable that already has an
        // id keeps it.
        if (!placeable.customData.get<string>("DialogGUID", out guid))
        {
            DialogGUID = string.Empty;
        }
    }

    public override void OnWorldReady()
    {

    }

    public override void OnVisibleUpdate()
    {
        if (TargetForDialog == null)
        {
            placeable.world.getEntitiesInRange(placeable.Middle, range, null, ref nearEntities);

            // While activated is set, no new scan can start a dialog. An empty DialogGUID means
            // the hologram never activates.
            if (!activated && DialogGUID != string.Empty)
            {
            
                // The loop has no break. When several players are in range, the last one in the
                // buffer becomes the target, and the delay is re-armed for each player found.
                foreach (Entity entity in nearEntities)
                {
                    if (entity == null)
                    {
                        continue;
                    }

                    if (entity.entityTypeID == EntityType.Player)
                    {
                        activated = true;
                        TargetForDialog = entity;
                        TheStartDelay.set(activateDelay);
                    }

                }
            }
          
        }
        

        // dialogStarted limits this to one start per activation.
        if (activated && !dialogStarted && TheStartDelay.expired())
        {
            dialogStarted = true;
            Startdialog();
        }

    }

    public override void OnActivate(PlayerEntity activator)
    {
        OnReset();
        base.OnActivate(activator);
    }
    
    public override void OnDialogInvoke(PlayerEntity converser, string method)
    {
        if (method == "PositivePower")
        {
            PowerSwitch(1);
        }
        if (method == "NegativePower")
        {
            PowerSwitch(2);
        }
        
        holoIdle.visible = false;
        DoHoloEnd();//just reverse animation, to get rid of hologram
        // Clearing the target lets scanning resume. activated stays true, though, so nothing
        // starts again until OnReset.
        TargetForDialog = null;

        base.OnDialogInvoke(converser , method);
    }

    public void Startdialog()
    {
        // The lambda runs when the start effect is removed, and only then is the idle loop made
        // visible.
        DoHoloStart().onEffectRemoved +=new onCallback(()=> 
            {
                holoIdle.visible = true;
            }); 
    }

    public void PowerSwitch(int theSwitch)
    {
        switch (theSwitch)
        {
            case 1:
                MyPower = true;
                break;
            case 2:
                MyPower = true;
                break;
        }
    }

    public override void OnPostLoad()
    {
        bool val;
        // MyPower is overwritten only when the saved key exists.
        if (placeable.customData.get("MyPower", out val))
        {
            MyPower  = val;
        }
    }

    public override void OnPreSave()
    {
        placeable.customData.set("MyPower", MyPower);
    }

    public override void OnReset()
    {
        activated = false;
        dialogStarted = false;
        TargetForDialog = null;

        MyPower = false;
    }
}
