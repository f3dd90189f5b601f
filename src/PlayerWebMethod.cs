/*
 * Exposes player administration to the web layer as methods returning LitJson-serialized WebResult
 * strings. The session-based methods scan ENet observers, resolve each observer's host subject to
 * a PlayerLink, act on the first link whose client session matches, and return at once; leaving
 * the loop returns an error result. They change state only through the player entity, the settings
 * admin list or the client connection. List returns every resolved link, and Info builds a
 * detailed snapshot for one session.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

[SingletonSetAttribute("web", "players")]
public class PlayerWebMethod : WebController
{
    public string GiveItem(Dictionary<string, string> inputData, int playerSessionID)
    {
        
        var observers = ENet.i.getObservers();
        foreach (var observer in observers)
        {

            var playerLink = (PlayerLink)ENet.i.GetNetworkSubject(observer.hostSubjectID);

            // Observers whose host subject resolves to no link are skipped.
            if (playerLink == null)
            {
                continue;
            }


            if (playerLink.client.sessionID != playerSessionID)
            {    
                continue;
            }

            // A matching session with no avatar yet ends the search with an error instead of
            // trying further observers.
            if (playerLink.playerEntity == null)
            {
                return JsonMapper.ToJson(new WebResult()
                {
                    error = "Player's Avatar is not loaded yet."
                });

            }

            // A missing "items" key makes the indexer throw before any item is inserted.
            var joinedItemString = inputData["items"];
            joinedItemString = WWW.UnEscapeURL(joinedItemString);
            // Items may be separated by spaces, commas or plus signs, e.g. "A*3,B" yields "A*3"
            // and "B".
            var itemStrings = joinedItemString.Split(new char[] { ' ', ',', '+' });
            foreach (var itemGUID in itemStrings)
            {
                int charges = 1;
                var guid = itemGUID;
                // "A*3" inserts GUID A with 3 charges; a non-numeric count makes int.Parse throw,
                // after earlier entries are already inserted.
                if (itemGUID.Contains("*"))
                {
                    guid = itemGUID.Split(new char[] { '*' })[0];
                    charges = int.Parse(itemGUID.Split(new char[] { '*' })[1]);
                }
                playerLink.playerEntity.insertItem(new Item()
                {
                    TangibleGUID = guid,
                    Charges = charges,
                }, true);
            }
            // Set once after every insert.
            playerLink.playerEntity.CustomData.set("Inventory.Updated", true);
            // The result echoes the parsed strings as given, not the inserted items.
            return JsonMapper.ToJson(new WebResult()
            {
                successful = true,
                result = itemStrings
            });

        }

        return JsonMapper.ToJson(new WebResult()
        {
            error = "Player session cannot be found on this server: " + playerSessionID,
        });
    }


    public string ToggleAdmin(Dictionary<string, string> inputData, int playerSessionID)
    {

        var observers = ENet.i.getObservers();
        foreach (var observer in observers)
        {

            var playerLink = (PlayerLink)ENet.i.GetNetworkSubject(observer.hostSubjectID);

            if (playerLink == null)
            {
                continue;
            }


            if (playerLink.client.sessionID != playerSessionID)
            {
                continue;
            }

            //Am admin?
            var steamID = playerLink.steamID.ToString();
            // Toggles membership of the player's steam ID as a string.
            if (EGame.i.getSettings().adminList.Contains(steamID))
            {
                EGame.i.getSettings().adminList.Remove(steamID);
            }

            //Make that player a admin
            else
            {
                EGame.i.getSettings().adminList.Add(steamID);
            }
            // Saves the settings so the change is written out.
            EGame.i.saveSettings();
            if (playerLink.playerEntity != null)
            {
                // The flag is set only when an avatar is loaded.
                playerLink.playerEntity.CustomData.set("Inventory.Updated", true);
            }
            return JsonMapper.ToJson(new WebResult()
            {
                successful = true
            });
        }

        return JsonMapper.ToJson(new WebResult()
        {
            error = "Player session cannot be found on this server: " + playerSessionID,
        });
    }

    public string Kick(Dictionary<string, string> inputData, int playerSessionID)
    {

        var observers = ENet.i.getObservers();
        foreach (var observer in observers)
        {

            var playerLink = (PlayerLink)ENet.i.GetNetworkSubject(observer.hostSubjectID);

            if (playerLink == null)
            {
                continue;
            }

            if (playerLink.client.sessionID != playerSessionID)
            {
                continue;
            }
            // Disconnects with a fixed reason and reports success at once.
            playerLink.client.connection.Disconnect("Kicked By Admin.");
            return JsonMapper.ToJson(new WebResult()
            {
                successful = true
            });
        }

        return JsonMapper.ToJson(new WebResult()
        {
            error = "Player session cannot be found on this server: " + playerSessionID,
        });
    }

    public string List(Dictionary<string, string> inputData)
    {
        var result = new List<PlayerLinkInfo>();
        var observers = ENet.i.getObservers();
        foreach (var observer in observers)
        {

            var playerLink = (PlayerLink)ENet.i.GetNetworkSubject(observer.hostSubjectID);

            if (playerLink == null)
            {
                continue;
            }

            // Placeholders stay for players whose avatar is not loaded: worldID 2 and the name
            // "Loading...".
            int currentWorld = 2;
            string name = "Loading...";
            var entity = playerLink.playerEntity;
            if (entity != null)
            {
                currentWorld = entity.currentWorld.worldID;
                name = entity.name;
            }
            // Session ID comes from the observer's client, whereas the name and world come from
            // the entity.
            result.Add(new PlayerLinkInfo()
            {
                sessionID = observer.client.sessionID,
                steamID = playerLink.steamID.ToString(),
                worldID = currentWorld,
                avatarName = name
            });
        }

        return JsonMapper.ToJson(new WebResult()
        {
            result = result,
            successful = true
        });
    }
    public string Info(Dictionary<string, string> inputData, int playerSessionID)
    {
        var observers = ENet.i.getObservers();
        foreach (var observer in observers)
        {
            // Matches on the observer's client session before resolving the link, unlike the other
            // methods, which match on the link's client.
            if (observer.client.sessionID != playerSessionID)
            {
                continue;
            }
            var playerLink = (PlayerLink)ENet.i.GetNetworkSubject(observer.hostSubjectID);

            // A matching session without a link ends with an error rather than searching on.
            if (playerLink == null)
            {
                return JsonMapper.ToJson(new WebResult()
                {
                    error = "PlayerLink is null."
                });

            }
            var playerEntity = playerLink.playerEntity;
            string avatarName = "Loading...";
            WebItemInfo[] gear = null;
            WebItemInfo[] inv = null;
            // Always sized to PlayerUpgrade.Count, but the entries stay null while no avatar is
            // loaded.
            WebUpgradeInfo[] upgrades = new WebUpgradeInfo[(int)PlayerUpgrade.Count];
            int location = 2;
            if (playerEntity == null)
            {
                avatarName = "Loading...";
            }
            else
            {
                avatarName = playerEntity.name;
                var tGear = playerEntity.Container.gear;
                gear = new WebItemInfo[tGear.Count];
                // Gear and inventory are copied slot by slot in index order.
                for (int i = 0; i < gear.Length; i++)
                {
                    var Item = tGear[i];
                    gear[i] = new WebItemInfo()
                    {
                        name = Item.Name,
                        guid = Item.TangibleGUID,
                        charges = Item.Charges
                    };
                }
                var pInventory = playerEntity.Container.inventory;
                inv = new WebItemInfo[pInventory.Count];
                for (int i = 0; i < inv.Length; i++)
                {
                    var Item = pInventory[i];
                    inv[i] = new WebItemInfo()
                    {
                        name = Item.Name,
                        guid = Item.TangibleGUID,
                        charges = Item.Charges
                    };
                }

                var stats = playerEntity.Stats.upgradeSet;

                // Each entry pairs an upgrade's enum name with its current level.
                for (int i = 0; i < upgrades.Length; i++)
                {
                    int upgrade = stats.GetUpgrade((PlayerUpgrade)i);
                    upgrades[i] = new WebUpgradeInfo()
                    {
                        upgrade = ((PlayerUpgrade)i).ToString(),
                        index = upgrade
                    };
                }
                location = playerEntity.currentWorld.worldID;
            }

            var playerInfo = new PlayerEntityInfo()
            {

                avatarName = avatarName,
                gear = gear,
                inventory = inv,
                upgrades = upgrades,
                worldID = location,
                steamID = playerLink.steamID.ToString(),
                isAdmin = EGame.i.getSettings().adminList.Contains(playerLink.steamID.ToString())
            };

            return JsonMapper.ToJson(new WebResult()
            {
                successful = true,
                result = playerInfo
            });
        }

        return JsonMapper.ToJson(new WebResult()
        {
            error = "Player Session ID not found on this server."
        });
    }
}
