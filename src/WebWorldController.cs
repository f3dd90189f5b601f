/*
 * Web API controller for world listings, server status, overworld name, shutdown and password
 * change. Every action takes the request's string dictionary and returns a WebResult serialized to
 * JSON with LitJson.
 */
using System;
using System.Collections.Generic;
using LitJson;

[SingletonSet("web", "world")]
public class WebWorldController : WebController
{
    static OnEngineMessage userDisconnectedHandler;

    /// <summary>
    /// Builds one WebWorldInfo per world. Alternate worlds also report their system name and type.
    /// Each world lists the player entities that have a player link, giving avatar name, session
    /// ID, steamID as text and world ID.
    /// </summary>
    public string List(Dictionary<string, string> inputData)
    {
        List<WebWorldInfo> result = new List<WebWorldInfo>();
        List<World> worlds = EGame.i.GetWorlds();

        foreach (World world in worlds)
        {
            WebWorldInfo info = new WebWorldInfo() { worldName = world.name, worldID = world.worldID };

            if (world is EdgeAlternateWorld)
            {
                info.worldSystemName = (world as EdgeAlternateWorld).systemName;
                info.worldType = (world as EdgeAlternateWorld).alternateWorldType;
            }

            List<Entity> entities = world.GetAllEntityByID(2);
            info.players = new List<PlayerLinkInfo>(entities.Count);

            for (int entityIndex = 0; entityIndex < entities.Count; entityIndex++)
            {
                PlayerEntity pe = entities[entityIndex] as PlayerEntity;

                if (entities == null || pe.playerLink == null) continue;

                info.players.Add(new PlayerLinkInfo() 
                {
                    avatarName = pe.name,
                    sessionID = pe.playerLink.client.sessionID,
                    steamID = pe.playerLink.steamID.ToString(),
                    worldID = world.worldID
                });
            }

            result.Add(info);                
        }

        return JsonMapper.ToJson(new WebResult() { successful = true, result = result });
    }

    public string getStatus(Dictionary<string, string> inputData)
    {
        return JsonMapper.ToJson(new WebResult() { successful = true, result = ENet.i.gameStateNet.gameState.ToString() });
    }

    public string getOverworldName(Dictionary<string, string> inputData)
    {
        return JsonMapper.ToJson(new WebResult() { successful = true, result = ENet.i.serverWorldName });
    }

    public string ShutdownServer(Dictionary<string, string> inputData)
    {
        // Quitting is queued as a message for the main thread and not called on the request
        // thread. The success reply is returned without waiting for the quit to run.
        ThreadEvents.AddThreadMessage(Threads.Main, delegate(ThreadMessage msg)
        {
            UnityEngine.Application.Quit();
        });

        return JsonMapper.ToJson(new WebResult() { successful = true });
    }

    public string setPassword(Dictionary<string, string> inputData)
    {
        // Requires a "new" key; the Dictionary indexer throws KeyNotFoundException when it is
        // absent. The password is saved to settings at once, so WebPanel.IsAuthorized checks the
        // new value from the next request on.
        string password = inputData["new"];

        EGame.i.getSettings().password = password;
        EGame.i.saveSettings();

        return JsonMapper.ToJson(new WebResult() { result = password, successful = true });
    }

    public string Info(Dictionary<string, string> inputData, int worldID)
    {
        return JsonMapper.ToJson(new WebResult() { successful = true });
    }
}

/// <summary>
/// Per-world entry of the List response; worldSystemName and worldType are filled only for
/// EdgeAlternateWorld instances.
/// </summary>
public class WebWorldInfo
{
    public string worldName;
    public string worldSystemName;
    public AlternateWorldType worldType;
    public int worldID;
    public List<PlayerLinkInfo> players;
}
