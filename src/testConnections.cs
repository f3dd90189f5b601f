/*
 * Manual network test. Start adds a uSystem naming the Net and Game classes. The GUI offers a
 * server or a client on port 1337, the client connecting to localhost, plus a Disconnect button
 * and a label showing the latest network event type. The connection is stopped on disconnect and
 * on quit.
 */
using UnityEngine;

public class testConnections : MonoBehaviour {

    Peer connection;
    string state = string.Empty;

    void Start()
    {
        uSystem system = gameObject.AddComponent<uSystem>();
        system.netClass = "Net";
        system.gameClass = "Game";
    }

    void OnGUI()
    {
        GUILayout.Label(state);
        // Only one connection is held at a time, so the buttons swap once one exists.
        if(connection == null)
        {
            if(GUILayout.Button("Server"))
            {
                connection = new Server(1337, onNetEvent) { readyForClients = true };
            }
            if(GUILayout.Button("Client"))
            {
                connection = new Client("localhost", 1337, onNetEvent);
            }
        }else{
            if(GUILayout.Button("Disconnect"))
            {
                connection.stop();
                connection = null;
            }
        }
    }

    void onNetEvent(NetworkEvent evt)
    {
        state = evt.type.ToString();
    }
	
	// Update is called once per frame
	void Update () 
    {

    }

    void OnApplicationQuit()
    {
        if(connection != null)
            connection.stop();
    }

}
