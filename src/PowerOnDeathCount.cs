/*
 * Counts how many of a fixed set of tracked creatures are murdered, and keeps a power flag across
 * saves. Placement and world load read the creature count from custom data and size
 * storedCreatures to match. Once every slot holds an entity, the server-side update subscribes
 * placeable_onEntityEvent to each one. Each murdered event raises currCount, which
 * AllCreaturesDead compares against the count. OnReset clears the counters and slots so the array
 * can fill again.
 */
using UnityEngine;

[Factory("Placeables", "PowerOnDeathCount")]
public class PowerOnDeathCount : PlaceableScript {


    private Entity[] nearEntities = new Entity[32];
    private bool CanWork = false;
    private bool beenPlaced = false;
    /// <summary>
    /// Its length equals numberOfCreatures after OnPlaced or OnWorldReady, and any null slot keeps
    /// the subscription step waiting.
    /// </summary>
    public Entity[] storedCreatures;
    private string creatureGUID = string.Empty;
    private int numberOfCreatures = 4;
    private int currCount = 0;
    private bool MyPower = false;
    private bool Done = false;
    public float range = 60;
    private CreatureData _creatureData;
    /// <summary>
    /// Set after subscribing, so the handler is attached only once per fill; OnReset clears it.
    /// </summary>
    private bool Full = false;

    public override void OnPlaced(PlayerEntity placer) {
        TangableData();

        storedCreatures = new Entity[numberOfCreatures];

    }

    public override void OnWorldReady() {

        TangableData();
        storedCreatures = new Entity[numberOfCreatures];

    }


    public override void OnUpdate() {

        if (!Done && !gc.net.IsClient) {

        if (storedCreatures !=null && CreatureArrayIsFull(storedCreatures) && !Full) {
            for (int i = 0; i < storedCreatures.Length; i++) {

                storedCreatures[i].onEntityEvent += this.placeable_onEntityEvent;

            }
            Full = true;

        }

        }

        
        base.OnUpdate();
    }



    public void TangableData() {

        // When getInt reports failure the count becomes 0, which gives a zero-length array that
        // CreatureArrayIsFull treats as full at once.
        if(!placeable.data.customData.getInt("numberOfCreatures", out numberOfCreatures, numberOfCreatures)) {

            numberOfCreatures = 0;
        }

        if (!placeable.data.customData.getString("creatureGUID", out creatureGUID, creatureGUID)) {

            creatureGUID = string.Empty;

        }

    }


    private bool placeable_onEntityEvent(Entity entity, EntityEvent evt, object parameter) {
        if (evt == EntityEvent.murdered) {
            currCount++;
        }
        return true;
    }




    public bool CreatureArrayIsFull(Entity[] _creatureArray) {

        for (int i = 0; i < _creatureArray.Length; i++) {

            if (_creatureArray[i] == null) {
                return false;
            }


        }

        return true;

    }

    /// <summary>
    /// Example: with 4 creatures, the fourth murdered event brings currCount to 4 and this returns
    /// true; with a count of 0 it is true before any deaths.
    /// </summary>
    public bool AllCreaturesDead() {

        if (currCount >= numberOfCreatures) {
           
            return true;

        }

        return false;
    }

    public void CleanCreatureArray(Entity[] _creatureArray) {

        for (int i = 0; i < _creatureArray.Length; i++) {

            _creatureArray[i] = null;
        }

    }

    public override void OnPostLoad() {

        bool b = false;
        if (placeable.customData.get("MyPower", out b)) {
            MyPower = b;
        }

    }

    public override void OnPreSave() {
        placeable.customData.set("MyPower", MyPower);

    }


    public override void OnReset() {
        currCount = 0;
        MyPower = false;
        Done = false;
        Full = false;
        CleanCreatureArray(storedCreatures);
    }
}
