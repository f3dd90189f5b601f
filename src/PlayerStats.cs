/*
 * Holds a player's attribute table, the progression objects loaded from an avatar save, and the
 * equipped pack. Attribute writes reach OnAttributeChanged, which copies each value onto the
 * player entity (resistances, caps that pull current health, energy and shield down, movement,
 * ammo limits, inventory size), updates the local UI, and on a client sends the change to the
 * server. LoadAvatar must run with a save before Update or the science-XP methods, because those
 * use quests, research and upgradeSet, which only LoadAvatar assigns. Update checks status
 * effects, drives quests and the pack, and on each regeneration tick heals, charges energy and
 * resyncs ScienceXP from CustomData.
 */
using UnityEngine;
using Jurassic.Library;

public class PlayerStats
{
    PlayerEntity player;
    public PlayerAttributes attributes = new PlayerAttributes();
    public UpgradeSet upgradeSet;
    /// <summary>
    /// One-second tick gating regeneration and the ScienceXP resync in Update.
    /// </summary>
    private Timer regenerationTick = new Timer(1f);

    public Research research;
    public EnhanceUnlocks unlocks;
    public Quests quests;
    public Codex codex;
    public Pack activePack;
    /// <summary>
    /// Pack cannot fly.
    /// </summary>
    public bool disablePackFlying;
    public PlayerStats(PlayerEntity player)
    {
        // The pack is built through the pack factory, and init and OnEquip run only when Create
        // reports success.
        var packData = EGame.i.getDatabase().getTangible<PackData>("Pack.Jetpack.Prawn");

        if (EGame.i.getPackFactory().Create(packData.behaviour, out activePack, null))
        {
            activePack.init(player, packData);
            activePack.OnEquip();
        }

       

        this.player = player;
        // Subscribed last, so attribute writes made after construction, such as
        // SetDefaultAttributes, reach OnAttributeChanged.
        attributes.onChanged += OnAttributeChanged;
    }
    public void SetDefaultAttributes()
    {
        // Each write passes through the attribute table, so with onChanged raised these also set
        // the entity fields, e.g. MaxHealth 500 sets player.maxHealth to 500.
        attributes[PlayerAttribute.DigRateModifier] = 100.0f;
        attributes[PlayerAttribute.ReloadRateModifier] = 1.0f;
        attributes[PlayerAttribute.FireRateModifier] = 1.0f;
        attributes[PlayerAttribute.EnergyEfficiencyModifier] = 1.0f;
        attributes[PlayerAttribute.ShieldRecoveryModifier] = 1.0f;
        attributes[PlayerAttribute.FallDamageModifier] = 1.0f;
        attributes[PlayerAttribute.MaxHealth] = 500.0f;
        attributes[PlayerAttribute.MaxEnergy] = 1.0f;
        attributes[PlayerAttribute.Jump] = 16f;
        attributes[PlayerAttribute.Speed] = 10.0f;
        attributes[PlayerAttribute.GravityFactorModifier] = 1.0f;
        attributes[PlayerAttribute.GatherDistance] = 2.8f;
        attributes[PlayerAttribute.MaxAmmoPistol] = 1.0f;
        attributes[PlayerAttribute.MaxAmmoRifle] = 5.0f;
        attributes[PlayerAttribute.MaxAmmoShotgun] = 5.0f;
        attributes[PlayerAttribute.MaxAmmoRocket] = 8.0f;
        attributes[PlayerAttribute.MaxAmmoCanister] = 6.0f;
        attributes[PlayerAttribute.MaxAmmoECell] = 1.0f;
        attributes[PlayerAttribute.MaxShield] = 500;
        attributes[PlayerAttribute.ShieldRecovery] = 15;
        attributes[PlayerAttribute.InventorySize] = 30;
        attributes[PlayerAttribute.MaxScienceXP] = 5000;
        attributes[PlayerAttribute.PackEfficiencyModifier] = 0;
        attributes[PlayerAttribute.Kits] = 1;
        attributes[PlayerAttribute.StealthModifier] = 100;
        attributes[PlayerAttribute.Luminosity] = 60;

    }

    void OnAttributeChanged(PlayerAttribute attribute, float oldValue, float newValue)
    {
        switch (attribute)
        {
            default:
                break;
            case PlayerAttribute.KineticResistance:
            {
                // The byte cast drops the fraction, e.g. 37.9 becomes resistance 37.
                player.resistances[(int)DamageType.Kinetic] = (byte)newValue;
                break;
            }
            case PlayerAttribute.ExplosiveResistance:
                {
                    player.resistances[(int)DamageType.Explosive] = (byte)newValue;
                    break;
                }
            case PlayerAttribute.ToxicResistance:
                {
                    player.resistances[(int)DamageType.Toxic] = (byte)newValue;
                    break;
                }
            case PlayerAttribute.ThermalResistance:
                {
                    player.resistances[(int)DamageType.Thermal] = (byte)newValue;
                    break;
                }
            case PlayerAttribute.MaxHealth:
                // Negative maxima become 0, and current health is lowered to the new cap, e.g.
                // health 450 with a new max of 400 becomes 400.
                player.maxHealth = Mathf.Max(0, (int)newValue);
                if (player.health > player.maxHealth)
                {
                    player.health = player.maxHealth;
                }
                if (player == EGame.i.getLocalPlayer())
                {
                    StatsUIAPI.SendHealthChange(player.health, player.maxHealth);
                }
                break;
            case PlayerAttribute.MaxEnergy:
                player.maxEnergy = Mathf.Max(0, (int)newValue);
                if (player.energy > player.maxEnergy)
                {
                    player.energy = player.maxEnergy;
                }
                if (player == EGame.i.getLocalPlayer())
                {
                    StatsUIAPI.SendEnergyChange(player.energy, player.maxEnergy);
                }
                break;
            case PlayerAttribute.MaxShield:
                player.maxShield = Mathf.Max(0, (int)newValue);

                if (player.shield > player.maxShield)
                {
                    player.shield = player.maxShield;
                }

                if (player == EGame.i.getLocalPlayer())
                {
                    StatsUIAPI.SendShieldChange(player.shield, player.maxShield);
                }

                break;
            case PlayerAttribute.ShieldRecovery:
                // The cast truncates, e.g. 15.8 sets the timer with 15.
                player.shieldRecoveryTimer.set((int)newValue);
                break;
            case PlayerAttribute.Jump:
                break;
            case PlayerAttribute.GravityFactorModifier:
                player.gravityFactor = newValue;
                break;
            case PlayerAttribute.Speed:
                // Only horizontal top speed is set; vertical velocity is untouched.
                player.maxVel.x = newValue;
                break;
            case PlayerAttribute.GatherDistance:
                player.nearEntityRange = newValue;
                break;
            case PlayerAttribute.ExposureRank:
                player.Exposurer.currentExposureRank = newValue;
                break;
            case PlayerAttribute.ExposureChangeResistance:
                // Example: resistance 50 gives 10 + 10 × 0.5 = 15, and 100 gives 20.
                player.Exposurer.ExposureTime = 10 + 10 * (newValue / 100);
                break;
            case PlayerAttribute.MaxAmmoPistol:
            case PlayerAttribute.MaxAmmoRifle:
            case PlayerAttribute.MaxAmmoShotgun:
            case PlayerAttribute.MaxAmmoRocket:
            case PlayerAttribute.MaxAmmoCanister:
            case PlayerAttribute.MaxAmmoECell:
                {
                    // Depends on the six MaxAmmo attributes being consecutive and in AmmoType
                    // order, e.g. MaxAmmoRifle sits one after MaxAmmoPistol and maps to AmmoType
                    // value 1.
                    var ammoType = (AmmoType)(byte)((byte)attribute - (byte)PlayerAttribute.MaxAmmoPistol);
                    player.Container.ammoCache.SetAmmoMax(ammoType, (int)newValue);
                    break;
                }
            case PlayerAttribute.SensorRange:
                {
                    if (EGame.i.getLocalPlayer() != player && EGame.i.getLocalPlayer() == null)
                    {
                    }
                    break;
                }
            case PlayerAttribute.Dodge:
                player.dodge = (int)newValue;
                break;
            case PlayerAttribute.InventorySize:
                {
                    // Both counts are held to 0..127 so the slot loop below stays inside the
                    // inventory.
                    newValue = Mathf.Clamp(newValue, 0, 127);
                    int oldActiveCount = player.Container.inventory.activeCount;
                    player.Container.inventory.activeCount = (int)newValue;
                    oldActiveCount = Mathf.Clamp(oldActiveCount, 0, 127);
                    int newActiveCount = player.Container.inventory.activeCount;
                    newActiveCount = Mathf.Clamp(newActiveCount, 0, 127);
                    var localPlayer = player == EGame.i.getLocalPlayer();

                    //Drop stuff on the ground
                    if (localPlayer)
                    {
                        if(oldActiveCount > newActiveCount)
                        {
                            // Shrinking from 30 to 25 handles slots 25 to 29; each non-empty slot
                            // is copied into AddReward before it is emptied, so the item survives
                            // the emptying.
                            for (int i = newActiveCount; i <= oldActiveCount - 1; i++)
                            {
                                var rewardCopy = player.Container.inventory[i].Copy();
                                if (rewardCopy.isEmpty())
                                {
                                    continue;
                                }

                                player.Container.AddReward(rewardCopy);
                                player.Container.inventory[i].Empty(localPlayer);
                            }
                        }
                        // Sent for every size change of the local player, growth included.
                        UIManager.SendCurrentInventory((int)newValue);
                    }
                    
                    break;
                }
            case PlayerAttribute.ScienceXP:
                {
                    // Mirrors ScienceXP into CustomData under "StatsScienceXP", adding the key
                    // first when missing; Update reads it back from there.
                    if (!player.CustomData._data.ContainsKey("Stats" + attribute.ToString()))
                    {
                        player.CustomData.add("Stats" + attribute.ToString(), (int)newValue);
                    }
                    player.CustomData.set("Stats" + attribute.ToString(), (int)newValue);
                    break;
                }
            case PlayerAttribute.Kits:
                {
                    if (EGame.i.getLocalPlayer() == player)
                        StatsUIAPI.SendKitCount((int)newValue);
                    break;
                }
        }
        //if we are the client, tell the server we've changed stats
        if(gc.net.IsClient && EGame.i.getLocalPlayer() == player)
        {
            // Runs after the switch for every attribute, including ones the switch ignores; for
            // InventorySize it sends the clamped newValue.
            player.Network.SendAttribute(attribute, newValue);
        }

    }

    public void LoadAvatar(AvatarSave save)
    {
        // A null save changes nothing.
        if (save == null)
            return;
        // Each subsystem is taken from the save only while unset, so later calls keep the existing
        // objects and do not add their handlers twice.
        if(upgradeSet == null)
        {
            upgradeSet = save.upgradeSet;
            upgradeSet.Setup(player);
            upgradeSet.onUpgrade += OnUpgrade;
        }

        if(research == null)
        {
            research = save.research;
            research.Setup(player);
            research.onChange += OnResearchChange;
           
        }
        if(unlocks == null)
        {
            unlocks = save.unlocks;
            unlocks.Setup(player);
        }
        if(quests == null)
        {
            quests = save.quests;
            quests.onQuestEvent += onQuestEvent;
        }
        if(codex == null)
        {
            codex = save.codex;
            codex.Setup(player);
            codex.onChange += OnCodexChange;
        }

        //Apply these players upgrades.
        for (int index = 0; index < (byte)PlayerUpgrade.Count; index++)
        {
            var upgrade = (PlayerUpgrade)index;

            int length = upgradeSet.GetUpgrade(upgrade);
            for (int i = 0; i < length; i++)
            {
                upgradeSet.ApplyUpgradeAttribute(upgrade, attributes, i + 1);
            }
        }
    }

    public void AddScienceXP(int amount)
    {

        // Quests see the raw amount even when the cap absorbs part of it.
        quests.SendGameEvent(QuestGameEvent.ScienceXP, amount);

        // The banner shows only on the call that crosses the cap from below, e.g. 4900 + 200 with
        // a 5000 cap; later calls made at the cap skip it.
        if ((int)attributes[PlayerAttribute.ScienceXP] < (int)attributes[PlayerAttribute.MaxScienceXP] &&
            (int)attributes[PlayerAttribute.ScienceXP] + amount >= (int)attributes[PlayerAttribute.MaxScienceXP])
        {
            BannerTextUIAPI.AddCenterBannerText("Science XP Limit",
                "You cannot gather more added Science XP until you consume it.");
        }
        // The stored value is capped, so the example above stores 5000.
        int newAmount = (int)attributes[PlayerAttribute.ScienceXP] + amount;
        if(newAmount > attributes[PlayerAttribute.MaxScienceXP])
        {
            newAmount = (int)attributes[PlayerAttribute.MaxScienceXP];
        }
        attributes[PlayerAttribute.ScienceXP] = newAmount;
        // Sent only with an existing player link and a live connection.
        if(player.playerLink != null && gc.net.IsConnected)
        player.playerLink.UpdateScienceXP((int)attributes[PlayerAttribute.ScienceXP], amount);

        // Burst text is skipped on the server and once the cap is reached.
        if (!gc.net.IsServer && newAmount < attributes[PlayerAttribute.MaxScienceXP])
        {
            BurstTextUIAPI.AddBurstText(amount + " science XP", false, false, XKCDColors.Grey, player.pos);
        }

        int researchCategory = 0;
        if (player.customData.get<int>(PlayerEntity.LAST_CONSUMED_RESEARCH_CATEGORY, out researchCategory))
        {
            // Research gets half the amount with integer division, so 7 gives 3 and 1 gives
            // nothing.
            uint researchXp = (uint)amount / 2;

            if (researchXp > 0)
            {
                research.AddXP((KnowledgeCategory)(byte)researchCategory, researchXp, true);
            }

        }
    }

    public bool ConsumeScienceXP(int amount)
    {
        // Leaves the value unchanged and returns false when there is not enough.
        if (attributes[PlayerAttribute.ScienceXP] < amount)
            return false;
        attributes[PlayerAttribute.ScienceXP] -= amount;
        if (gc.net.IsConnected)
            player.playerLink.UpdateScienceXP((int)attributes[PlayerAttribute.ScienceXP], amount);

        // Zero spends succeed without progressing the SPEND_SCIENCE_XP stat.
        if (amount > 0)
        {
            SteamAPI.CSteamAchievements_ProgressStatAmount("SPEND_SCIENCE_XP", amount);
        }
        return true;
    }

    public void SetScienceXP(int newValue)
    {
        // Writing newValue − 1 first means the final write always moves the table from a different
        // value to newValue.
        attributes[PlayerAttribute.ScienceXP] = newValue - 1;
        attributes[PlayerAttribute.ScienceXP] = newValue;
    }

    void OnCodexChange(LoreData data, int page)
    {
        // Only the server forwards lore unlocks through the player link.
        if (gc.net.IsServer)
        {
            player.playerLink.SendLoreUnlock(data.uniqueID, (byte)page);
        }
    }
    void onQuestEvent(QuestEventType type, Quest quest)
    {

    }

    void OnResearchChange(KnowledgeCategory category, uint newXPAmount, bool rankChange)
    {
        // Only the server forwards research XP through the player link.
        if (gc.net.IsServer)
        {
            player.playerLink.SendResearchXP(category, (int)newXPAmount);           
        }    
        
    }
    void OnUpgrade(UpgradeSet upgrades, PlayerUpgrade changed)
    {
        // Applies only the newly reached level, matching the per-level replay in LoadAvatar.
        upgradeSet.ApplyUpgradeAttribute(changed, attributes, upgradeSet.GetUpgrade(changed));
        if (gc.net.IsServer)
        {
            player.playerLink.upgradeNet.SendUpgrade(upgrades, changed);
        }

        //If we are the local player.
        else
        {
            // The else branch runs on every non-server instance: plays the upgrade sound, shows
            // the banner and unlocks two lore pages.
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData> ("Sound.Exclusive.UpgradeCharge"), player.pos);
            //Display stuff.
            BannerTextUIAPI.AddCenterBannerText("New Upgrade! " + changed.ToString() + " Level: " + upgradeSet.GetUpgrade(changed),
            "This will increase your overall effectiveness adventuring and unlock increased rewards from other NPCs.");

           
            
            codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("LORE.PLAYER_UPGRADE"), 0);
            codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("LORE.PLAYER_UPGRADE"), 1);

        }
    }

    void checkStatusEffects()
    {
        // Recomputed from scratch each Update, so the flag clears once no negative effect disables
        // flying.
        disablePackFlying = false;

        // Checks negative effect slots 0 to 3; any one with disableFlying sets the flag.
        for(int i = 0; i < 4; i++)
        {
            var negativeItem = player.statusEffects.GetNegitiveEffect(i);

            if (negativeItem == null)
                continue;

            if (negativeItem.data.disableFlying)
                disablePackFlying = true;
        }
    }
    public void Update()
    {
        checkStatusEffects();
        quests.Update();
        if (activePack != null)
            activePack.OnUpdate();
        //Regenerate energy and health every second
        if (regenerationTick.expired() && !player.Death.Downed)
        {

            //Also update Science XP To Ensure Client and Server Match.
            var test = 0;
            // The CustomData value wins over the table whenever they differ.
            player.CustomData.get<int>("Stats" + PlayerAttribute.ScienceXP, out test);
            if (test != player.Stats.attributes[PlayerAttribute.ScienceXP])
            {
                player.Stats.attributes[PlayerAttribute.ScienceXP] = test;
            }

            int healthRegeneration = (int)attributes[PlayerAttribute.HealthRegeneration];
            // Zero regeneration skips the heal call; the player is passed as its own source.
            if (healthRegeneration != 0)
            {
                player.receiveHeal(healthRegeneration, player);
            }
            
            int energyRegeneration = (int)attributes[PlayerAttribute.EnergyRegeneration];
            if (energyRegeneration != 0)
            {
                player.chargeEnergy(energyRegeneration, player);
            }
            regenerationTick.reset();
        }
  


    }

    public void ActivatePack()
    {
        // The pack forwarders do nothing when no pack is equipped.
        if (activePack != null)
            activePack.OnActivate();
    }
    public void DeactivatePack()
    {
        if (activePack != null)
            activePack.OnDeactivate();
    }
    public void DrawPack()
    {
        if (activePack != null)
            activePack.OnDraw();
    }
}
