/*
 * Gives a placeable a one-time trigger: when a player comes within range, it marks itself powered
 * and, on the server, spawns creatures around its position. The creature count, creature database
 * GUID and an optional tracker tag come from the placeable's custom data, reloaded on placement
 * and when the world is ready. When a tracker tag is set, each spawned creature is also stored in
 * the PowerOnDeathCount script of the placeable with that tag. The powered flag is saved and
 * restored, so a triggered placeable does not spawn again after loading. OnReset clears the flag
 * so it can trigger again.
 */
using System;
using UnityEngine;

[Factory("Placeables", "ProxyPowerOnSpawn")]
public class ProxyPowerOnSpawn : PlaceableScript
{
	private Entity[] nearEntities = new Entity[8];

	bool CanWork;

	public float range = 5;

	int numberOfCreatures;
	string creatureGUID = string.Empty;

    //numberOfCreatures, creatureGUID, trackerTag
    public float HeightFromMiddle = -5f;
    public float SizeOfCircle = 6f;
    string trackerTag = string.Empty;

	bool MyPower;

    System.Random random = new System.Random();

    public override void OnPlaced(PlayerEntity placer)
    {
        TangableData();
    }

    public override void OnWorldReady()
    {
        TangableData();
    }

	public override void OnUpdate()
	{
		if ( !gc.net.IsClient )
		{
			// Only the server queries nearby entities, writing into the reused eight-slot buffer.
			placeable.world.getEntitiesInRange( placeable.Middle, range, null, ref nearEntities );
		}

		if ( !MyPower )
		{
			// Null slots are skipped, and the loop stops at the first player found.
			foreach(Entity e in nearEntities)
			{

				if (e == null)
				{
					continue;
				}
				if(e.entityTypeID == (byte)EntityType.Player)
				{
					// The flag is set on every peer, but only the server spawns, so creatures are
					// created once.
					MyPower = true;
					if ( !gc.net.IsClient )
					{
                        SpawnCreatures(numberOfCreatures, creatureGUID);
					}
					break;
				}

			}
		}

		base.OnUpdate();
	}

    public void SpawnCreatures(int NumberOfCreatures, string guid)
    {
        CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(guid);

        for (int i = 0; i < NumberOfCreatures; i++)
        {
            // With the defaults, a creature lands at SizeOfCircle (6) times a random direction
            // from the placeable, then 5 units lower because HeightFromMiddle is -5.
            Vector2 localPos = random.Direction() * SizeOfCircle;

            localPos += placeable.GetPosition();
            localPos.y += HeightFromMiddle;
            Creature c = EGame.i.getCreatureFactory().Create(data, placeable.world, localPos.x, localPos.y);

            if (trackerTag != string.Empty)
            {
                Placeable otherPlaceable = placeable.world.placeableLayer.getPlaceableByTag(trackerTag); 

                PowerOnDeathCount HandleCreatuers = (PowerOnDeathCount)otherPlaceable.script;

                // Slot i is filled only when the tracker's array has exactly numberOfCreatures
                // slots, so creature i maps one-to-one to slot i.
                if(HandleCreatuers.storedCreatures.Length == numberOfCreatures)
                {
                    HandleCreatuers.storedCreatures[i] = c;
                }
                else
                {
                    Debug.Log("Spontaneous combustion, your stuff is broken.");
                }
                
            }
        }
    }

    public void TangableData()
    {
        // If a key is missing, the field falls back to 0 or an empty string; an empty creatureGUID
        // or trackerTag is treated as unset.
        if(!placeable.data.customData.getInt("numberOfCreatures", out numberOfCreatures, numberOfCreatures))
        {
            numberOfCreatures = 0;
        }
        if(!placeable.data.customData.getString("creatureGUID", out creatureGUID, creatureGUID))
        {
            creatureGUID = string.Empty; 
        }
        if(!placeable.data.customData.getString("trackerTag", out trackerTag, trackerTag))
        {
            trackerTag = string.Empty;
        }
    }

    public override void OnPostLoad()
    {
        bool POweredOn = false;
        // The key must match the one written in OnPreSave.
        if (placeable.customData.get<bool>("POweredOn", out POweredOn))
        {
            MyPower = POweredOn;
        }
    }
    public override void OnPreSave()
    {
        placeable.customData.set("POweredOn", MyPower);
    }

    public override void OnReset()
    {
        CanWork = false;
        MyPower = false;
    }
}
