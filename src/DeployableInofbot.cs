/*
 * A deployable that talks to its deployer on a fixed script. A one-unit chat timer advances a
 * counter in update(), and chosen counts trigger lines about the position, nearby ores, primal
 * terrain, biome, weather and other chatter. The ore scan also creates point lights, which are
 * kept in a list and removed later in the script. When the lifetime runs out or health hits zero,
 * the "deploy_post" animation plays. After its last frame the host kills the entity; clients leave
 * removal to the host.
 */
using UnityEngine;

[FactoryAttribute("Deployables", "DeployableInfobot")]
public class DeployableInofbot : ScriptedEntityBehaviour
{
    private DeployableData data;
    private Deployable myDeployable;
    private bool unDeploy = false;
    /// <summary>
    /// Counts how many times the chat timer has expired; DoChat compares it against fixed counts
    /// rather than elapsed time.
    /// </summary>
    private int currentChat = 0;
    public Timer myLifeTime = new Timer(0);
    private float lifeTime = 60.0f;
    private string upgradeType = string.Empty;
    private Timer chatTimer = new Timer(1);
    /// <summary>
    /// Lights added by HighlightOres, held here so the final chat step can remove each one from the
    /// world's lighting.
    /// </summary>
    private System.Collections.Generic.List<DynamicPointLight> createdLights = new System.Collections.Generic.List<DynamicPointLight>();
    /// <summary>
    /// Cached ore list. Empty means either not scanned yet or nothing found, so an empty scan is
    /// repeated if step 10 is reached again.
    /// </summary>
    private string foundOres = string.Empty;
    #region Base

    public override void init()
    {
        this.myDeployable = (Deployable)scriptedEntity;
        this.data = (DeployableData)myDeployable.data;
        myDeployable.health = data.health;
        this.myLifeTime.set(data.lifeTime);

        myDeployable.nearEntityRange = 0.0f;
        scriptedEntity.factionID = 1;
        scriptedEntity.mask = CollisionType.None;
        scriptedEntity.collides = Collides.Never;
        scriptedEntity.checkAgaints = CollisionType.None;

        base.init();
    }

    public override void update()
    {
        // Once undeploying starts, chat stops for good; the counter freezes at whatever step it
        // reached.
        if (!unDeploy) {

            if (myLifeTime.expired() || myDeployable.health == 0) {

                myDeployable.SetAnimation("deploy_post");

                if (myDeployable.currentAnim != null) {
                    myDeployable.currentAnim.rewind();
                }

                unDeploy = true;
            }

            DoChat();
        }

        // Removal waits for the "deploy_post" animation to show its last frame, so the exit
        // animation is never cut short.
        if (myDeployable.currentAnim == myDeployable.anims["deploy_post"]) {
            if (myDeployable.currentAnim.frame == myDeployable.currentAnim.sequence.Length - 1) {
                RemoveDeployable();
            }
        }

        base.update();
    }
    #endregion

    public void RemoveDeployable()
    {
        if (gc.net.IsClient) return;
        Deployable deployable = (Deployable)scriptedEntity;
        deployable.kill();
    }

    /// <summary>
    /// Runs once per update but only acts when the timer has expired. Each expiry advances
    /// currentChat by one, so step 12 speaks two expiries after step 10 has scanned the ores.
    /// Counts with no case only move the script forward, and after step 55 nothing more is said.
    /// </summary>
    private void DoChat() {
        if (chatTimer.expired() == false) {
            return;
        }
        chatTimer.reset();
        currentChat++;
        switch (currentChat) {
            case 4:
                scriptedEntity.Chat.Speak("You are at (" + (int)scriptedEntity.pos.x + "," + (int)scriptedEntity.pos.y);
                break;
            case 8:
                scriptedEntity.Chat.Speak("Let me see what is around here...");
                break;
            case 10:
                if (foundOres == string.Empty) {
                    foundOres = HighlightOres();
                }
                break;
            case 12:
                if (foundOres == string.Empty) {
                    scriptedEntity.Chat.Speak("This area seems very devoid of useful minerals.");
                }
                else {
                    scriptedEntity.Chat.Speak("I detect " + foundOres);
                }
                break;
            case 18:
                scriptedEntity.Chat.Speak(GetNearPrimal());
                break;
            case 24:
                scriptedEntity.Chat.Speak("This planetoid seems to be orbiting in the " + GetBiomeInfo());
                break;
            case 30:
                scriptedEntity.Chat.Speak("The current weather is quite " + GetRandomWeather());
                break;
            case 35:
                scriptedEntity.Chat.Speak("Incredible... all my equipment is still functional.");
                break;
            case 40:
                // C# remainder keeps the sign of the hash, so the spoken number ranges from -99 to
                // 99.
                scriptedEntity.Chat.Speak("I will remember this planetoid as number " + scriptedEntity.pos.GetHashCode() % 100);
                break;
            case 45:
                scriptedEntity.Chat.Speak("Releasing pheromone attractors on beacon frequency...");
                break;
            case 55:
                scriptedEntity.Chat.Speak("I feel better now, let's move on.");
                // This is the only place the ore lights are removed, so if the entity goes away
                // before step 55 they stay in the world.
                for (int i = 0; i < createdLights.Count; i++) {
                    scriptedEntity.EOSWorld.nLighting.RemoveLightSource(createdLights[i]);
                }
                break;
        }
    }

    /// <summary>
    /// Scans a 70 by 70 tile square centred on the entity for a fixed set of natural ore terrain
    /// types. Matches are grouped into 4 by 4 tile cells, with one light per cell. The return value
    /// is the distinct ore types, joined with ", ", or an empty string when none are found.
    /// </summary>
    private string HighlightOres() {
        Point origin = new Point((int)scriptedEntity.pos.x - 35, (int)scriptedEntity.pos.y - 35);
        TerrainType fore;
        TerrainType back;
        System.Collections.Generic.List<Vector2> foundThis = new System.Collections.Generic.List<Vector2>();
        System.Collections.Generic.List<TerrainType> foundTypes = new System.Collections.Generic.List<TerrainType>();
        Vector2 checkOre = Vector2.zero;
        for (int i = origin.x; i < origin.x + 70; i++) {
            for (int j = origin.y; j < origin.y + 70; j++) {
                // Integer division maps each tile to its 4 by 4 cell; tiles (12..15, 4..7) all
                // become cell (3,1). A cell that already matched is skipped.
                checkOre.x = (float)(i / 4);
                checkOre.y = (float)(j / 4);
                if (foundThis.Contains(checkOre)) {
                    continue;
                }
                fore = scriptedEntity.EOSWorld.GetForeground(i, j);
                back = scriptedEntity.EOSWorld.GetBackground(i, j);
                if (TileRules.IsNatural(fore)) {
                    if (fore == TerrainType.Ice || fore == TerrainType.Biomass || fore == TerrainType.DarkMatter ||
                        fore == TerrainType.Aluminum || fore == TerrainType.Titanium || fore == TerrainType.Uranium ||
                        fore == TerrainType.Radium || fore == TerrainType.Promethium || fore == TerrainType.Chromium ||
                        fore == TerrainType.Cardice) {
                        if (!foundTypes.Contains(fore)) {
                            foundTypes.Add(fore);
                        }
                        foundThis.Add(checkOre);
                        // A foreground match skips the background check for that tile, so each
                        // tile adds its cell at most once.
                        continue;
                    }
                }
                if (TileRules.IsNatural(back)) {
                    if (back == TerrainType.Ice || back == TerrainType.Biomass || back == TerrainType.DarkMatter ||
                        back == TerrainType.Aluminum || back == TerrainType.Titanium || back == TerrainType.Uranium ||
                        back == TerrainType.Radium || back == TerrainType.Promethium || back == TerrainType.Chromium ||
                        back == TerrainType.Cardice) {
                        if (!foundTypes.Contains(back)) {
                            foundTypes.Add(back);
                        }
                        foundThis.Add(checkOre);
                    }
                }
            }
        }
        for (int k = 0; k < foundThis.Count; k++) {
            // Puts the light at the cell's centre: cell (3,1) gives (14,6).
            Vector2 lightPos = new Vector2((foundThis[k].x * 4) + 2, (foundThis[k].y * 4) + 2);
            DynamicPointLight newLight = scriptedEntity.EOSWorld.nLighting.CreatePointLight(lightPos, 4,0.75f);
            createdLights.Add(newLight);
        }
        string returnInfo = string.Empty;
        for (int o = 0; o < foundTypes.Count; o++) {
            returnInfo += foundTypes[o] + ", ";
        }
        // With no ores the string is empty and is returned as is. Otherwise the trailing ", " is
        // cut, so "Ice, Uranium, " becomes "Ice, Uranium".
        if (returnInfo.Length < 2) {
            return returnInfo;
        }
        return returnInfo.Substring(0, returnInfo.Length - 2);
    }

    private string GetBiomeInfo() {
        // Looks up the biome at the entity's tile position; any biome not listed here reports as
        // "Deep Space".
        Biome my = scriptedEntity.EOSWorld.biomeMapping.GetBiome((int)scriptedEntity.pos.x, (int)scriptedEntity.pos.y);
        switch (my) {
            case Biome.ProtoLife:
                return "the Proto-life";
            case Biome.Comet:
                return "Comet";
            case Biome.Dirtball:
                return "Dirtball";
            case Biome.Primal:
                return "Primal";
            default:
                return "Deep Space";
        }
    }

    private string GetRandomWeather() {
        // Depends only on the entity id, so a given infobot always reports the same weather. Id
        // 250 gives 250 % 103 = 44, which is "Mostly Sunny". Ids 0 to 89 map to ten-wide bands,
        // and 90 to 102 each get their own line.
        int weatherType = scriptedEntity.id % 103;
        if (weatherType < 10) {
            return "Sunny";
        } else if (weatherType < 20) {
            return "Overcast";
        } else if (weatherType < 30) {
            return "Rainy";
        } else if (weatherType < 40) {
            return "Mostly Cloudy";
        } else if (weatherType < 50) {
            return "Mostly Sunny";
        } else if (weatherType < 60) {
            return "Partly Cloudy";
        } else if (weatherType < 70) {
            return "Partly Sunny";
        } else if (weatherType < 80) {
            return "Light Snow";
        } else if (weatherType < 90) {
            return "Mostly Clear";
        } else if (weatherType == 90) {
            return "Overcast and Gloomy";
        } else if (weatherType == 91) {
            return "Party-cloudy with a chance of hamsters";
        } else if (weatherType == 92) {
            return "Abnormal";
        } else if (weatherType == 93) {
            return "Quite Bright";
        } else if (weatherType == 94) {
            return "Trippy";
        } else if (weatherType == 95) {
            return "Foggy and dimmer than normal with a chance of static";
        } else if (weatherType == 96) {
            return "Mostly artificial with a chance of nostalgia";
        } else if (weatherType == 97) {
            return "Partly whimsical with a chance of infiltrating your hypothalamus";
        } else if (weatherType == 98) {
            return "Slightly distending with continuous mild gaseous bursts";
        } else if (weatherType == 99) {
            return "Vegas - enjoy the weather here at Massacre City";
        } else if (weatherType == 100) {
            return "Perpetual sneezing";
        } else if (weatherType == 101) {
            return "I don't wanna end up the same as that dog! UFMG!";
        } else if (weatherType == 102) {
            return "0001110010101101000000110100110110011010001";
        } else {
            return "Unknown";
        }
    }

    /// <summary>
    /// Scans a 200 by 200 tile square around the entity for a "MachineUpgrade" placeable that has
    /// an "upgradeType" value. It caches a description built from the upgrade enum name and its
    /// "amount".
    /// </summary>
    private string GetNearUpgrades() {
        if (upgradeType == string.Empty) {
            Placeable foundUpgrade;
            Point origin = new Point((int)scriptedEntity.pos.x - 100, (int)scriptedEntity.pos.y - 100);
            for (int i = origin.x; i < origin.x + 200; i++) {
                for (int j = origin.y; j < origin.y + 200; j++) {
                    if (scriptedEntity.EOSWorld.GetTileInfo(i, j) == TileInfo.Placeable) {
                        foundUpgrade = scriptedEntity.EOSWorld.GetPlaceable(i, j);
                        if (foundUpgrade != null && foundUpgrade.data.guid == "MachineUpgrade") {
                            int upType = 0;
                            if (foundUpgrade.customData.get<int>("upgradeType", out upType)) {
                                int upAmount = 0;
                                foundUpgrade.customData.get<int>("amount", out upAmount);
                                upgradeType = ((PlayerUpgrade)upType) + " " + upAmount;
                                // The break leaves only the inner loop over j, so scanning goes on
                                // with the next column, and a later match there replaces the
                                // cached text.
                                break;
                            }
                        }
                    }
                }
            }
        }
        // The cache is only filled by a successful scan, so a scan that finds nothing runs again
        // on the next call.
        if (upgradeType != string.Empty) {
            return "Be careful, I have to station near it.  There is a " + upgradeType;
        }
        return "I detect no diodes, capacitors, or circuits nearby. Strange, you'd think there would be loads of those laying about";
    }

    private string GetNearPrimal() {
        string returnInfo = "Primal Structures are unlikely to be found within this ancient Planetoid";

        // The search runs only when the deployable is in world 3 and an overworld planetoid lies
        // under it; in every other case the default sentence is returned.
        if (myDeployable.currentWorld.worldID != 3) return returnInfo;
        EdgeOverworld overWorld = ((EGame)EGame.i).getOverworld();

        if (overWorld == null) return returnInfo;
        
        Planetoid p = overWorld.magnetosphere.getPlanetoid((int)myDeployable.pos.x, (int)myDeployable.pos.y);

        if (p == null) return returnInfo;

        Rect pRect = p.getBounds();

        // Samples every tenth tile in both directions within the planetoid bounds, so primal tiles
        // that fall between the samples are missed. The first hit ends the search.
        for (int i = (int)pRect.left; i < pRect.right; i += 10) {

            for (int j = (int)pRect.top; j < pRect.bottom; j += 10) {

                TerrainType fore = myDeployable.EOSWorld.GetForeground(i, j);

                if (fore == TerrainType.PrimalCrimvine || fore == TerrainType.PrimalPod || fore == TerrainType.PrimalVine) {

                    returnInfo = "This Planetoid seems have something primal ";

                     // Larger y counts as south and larger x as east, and the two words are joined
                     // with no space. A hit at (120,40) seen from (100,50) gives
                     // "NorthWardEastWard".
                     if (j > myDeployable.pos.y) {
                        returnInfo += "SouthWard";
                     }
                     else {
                        returnInfo += "NorthWard";
                     }

                     if (i > myDeployable.pos.x) {
                        returnInfo += "EastWard";
                     }
                     else {
                        returnInfo += "WestWard";
                     }

                     return returnInfo;
                }
            }
        } 
        
        return returnInfo;
    }
}
