/*
 * Placeable behaviour for a podium that grants a player upgrade, with the tree and index read from
 * the placeable's customData keys upgradeType and upgradeIndex. It looks up the predefined event
 * at the placeable's first area tile; until that event is complete the podium is hidden, its tech
 * sprite is transparent, its animation is inactive and it cannot be activated. Setup creates the
 * point light and runs when the world is ready, on placement, and from OnVisibleUpdate while no
 * light exists. Activation grants the upgrade once per player index, applied only where the
 * process is not a client.
 */
using System;

[Factory("Placeables", "UpgradePodium")]
public class UpgradePodium : PlaceableScript
{

    /// <summary>
    /// Created once in InitializeTechSprite and marked done on activation.
    /// </summary>
    AnimationEffect techSprite = null;
    int upgradeType = 0, upgradeIndex;
    PlayerUpgrade upgrade;


    // Light attributes.
    DynamicPointLight dynamicLight;

    float speedLight = 1f;
    float minLight = 50f, maxLight = 100f;


    float timeOffset;
    PredefinedEvent parentPredefinedEvent;
    static System.Random rand = new System.Random();
    /// <summary>
    /// Makes the customData read and initial animation choice in OnVisibleUpdate run only once.
    /// </summary>
    bool firstUpdate = true;

	void Setup()
	{
        

        // No light is created when the world has no lighting; OnVisibleUpdate then calls Setup
        // again on every visible update.
        if (placeable.world.nLighting != null)
            dynamicLight = placeable.world.nLighting.CreatePointLight(placeable.Middle, placeable.data.radiusLight, placeable.data.emitLight);

        // The event is cached once found; a null result is looked up again on the next Setup or
        // InitializeTechSprite.
        if (parentPredefinedEvent == null)
        {
            parentPredefinedEvent = placeable.world.predefinedEventManager.GetPredefinedEvent(placeable.area[0].x, placeable.area[0].y);
        }

	}

    public override void OnWorldReady()
    {
        Setup();
    }

	public override void OnPlaced(PlayerEntity placer)
	{
        Setup();
	}

    public override void OnInit()
    {
        // Starts inactive when that animation exists; OnVisibleUpdate later switches it.
        if (placeable.animations.ContainsKey("inactive"))
        {
            placeable.currentAnimation = placeable.animations["inactive"];
        }

        timeOffset = rand.Range(0f, 1f);
    }

    public static int GetUpgradeID(Placeable upgradePodium)
    {
        int id = 0;
        // Returns the upgradeIndex value that customData.get writes out.
        upgradePodium.customData.get<int>("upgradeIndex", out id);
        return id;
    }

    public override string GetHoverText()
    {
        // upgrade keeps its default value until OnVisibleUpdate or OnActivate has read customData.
        return upgrade + " Upgrade";
    }

    public override void OnVisibleUpdate()
    {
        if (firstUpdate)
        {
            placeable.customData.get<int>("upgradeType", out upgradeType);
            placeable.customData.get<int>("upgradeIndex", out upgradeIndex);
            upgrade = (PlayerUpgrade)upgradeType;
            // Uses the local player's received flag: an index not yet taken starts active with its
            // sprite, otherwise inactive.
            if (!EGame.i.getLocalPlayer().Stats.upgradeSet.HasUpgrade(upgradeIndex))
            {
                InitializeTechSprite();
                placeable.currentAnimation = placeable.animations["active"];
            }
            else
            {
                placeable.currentAnimation = placeable.animations["inactive"];
            }

            this.placeable.NameTag = upgrade + " Upgrade";
            firstUpdate = false;
        }

        // From then on the animation follows only Powered, switching whenever the event's
        // completion changes.
        if (placeable.animations.ContainsKey("inactive"))
        {
            Animation nextAnimation;
            if (Powered())
            {
                nextAnimation = placeable.animations["active"];
            }
            else
            {
                nextAnimation = placeable.animations["inactive"];
            }
           
            if (nextAnimation != placeable.currentAnimation)
            {
                placeable.currentAnimation = nextAnimation;
            }
        }

        // Brightness is set to 1 on each visible update; without a light, Setup retries creating
        // it.
        if (dynamicLight != null)
        {
            dynamicLight.brightness = 1f;
        }
		else
		{
			Setup();
		}

        // Runs every visible update; the sprite is created only once, but the hidden flag and
        // sprite alpha are re-applied from the event's state each time.
        InitializeTechSprite();


    }

    void InitializeTechSprite()
    {
        if (techSprite == null)
        {
            // Placed at an offset from Middle, using the tech_ prefix plus the upgrade's enum
            // name.
            techSprite = new AnimationEffect(placeable.Middle.x + 0.5f, placeable.Middle.y - 0.45f, "tech_" + upgrade.ToString(), 32, 32, 0.5f, new int[1], true);
            placeable.world.spriteEffects.addEffect(EffectDepth.Background, techSprite);
        }

        if (parentPredefinedEvent == null)
        {
            parentPredefinedEvent = placeable.world.predefinedEventManager.GetPredefinedEvent(placeable.area[0].x, placeable.area[0].y);
        }
        if (parentPredefinedEvent != null)
        {
            // Incomplete hides the podium and makes the sprite fully transparent; complete shows
            // both.
            placeable.Hidden = !parentPredefinedEvent.IsComplete();

            if (techSprite != null)
            {
                techSprite.alpha = parentPredefinedEvent.IsComplete() ? 1 : 0;
            }
        }
    }

    bool Powered()
    {
        return parentPredefinedEvent != null && parentPredefinedEvent.IsComplete();
    }

    public override bool CanRemove(PlayerEntity remover)
    {
        // Podiums can never be removed by a player.
        return false;
    }

    public override bool CanActivate()
    {
        return parentPredefinedEvent != null && parentPredefinedEvent.IsComplete();
    }

    public override void OnActivate(PlayerEntity activator)
    {
        // Re-read here so the values are current even if OnVisibleUpdate has not run yet.
        placeable.customData.get<int>("upgradeType", out upgradeType);
        placeable.customData.get<int>("upgradeIndex", out upgradeIndex);
        upgrade = (PlayerUpgrade)upgradeType;
        // An index the activator already has ends activation without change, so each index is
        // granted once per player.
        if (activator.Stats.upgradeSet.HasUpgrade(upgradeIndex))
        {
            return;
        }


		// Only a non-client applies the upgrade; the sprite and animation change below still run
		// on a client.
		if (!gc.net.IsClient)
		{
		    activator.Stats.upgradeSet.ApplyUpgrade(upgradeIndex, upgrade);
		}

        if (techSprite != null)
        {
            // techSprite keeps its reference, so InitializeTechSprite will not create a new one.
            techSprite.done = true;
        }

        placeable.currentAnimation = placeable.animations["inactive"];
    }

}
