/*
 * A network debug overlay. It shows a window at the top right with latency and loss sliders while
 * disconnected, pings while connected, and toggles for a subject list and a byte graph. Net.update
 * calls update each frame, which samples Lidgren peer statistics every 0.2 seconds and plots the
 * bytes moved since the last sample. Net.draw and Net.onGUI call onDraw and OnGUI only when
 * gc.system.networkDebug is set. The sliders store their values in the four Simulated properties.
 */
using UnityEngine;
using Lidgren.Network;
using System;
using System.Collections.Generic;
using System.Threading;

public class NetDebug
{
    public float SimulatedMinimumLatency{
        get;
        set;
    }
    public float SimulatedRandomLatency{
        get;
        set;
    }
    public float SimulatedDuplicatesChance{
        get;
        set;
    }
    public float SimulatedLoss{
        get;
        set;
    }

    /// <summary>
    /// Two series: index 0 for received bytes and index 1 for sent bytes, matching update.
    /// </summary>
    private LineGraph byteGraph;
    private Timer updateGraphTimer=new Timer(0.2);
    /// <summary>
    /// The cumulative totals from the previous sample, so each plotted value is a difference.
    /// </summary>
    private int lastBytesReceived;
    private int lastBytesSent;

    
    private bool toggleByteGraph=false;
    private bool listSubjects=false;
    public NetDebug()
    {
        byteGraph = new LineGraph(180,5,400,150,new string[]{"BytesReceived","BytesSent"},new Color32[]{XKCDColors.Blue,XKCDColors.Green},30);
    }

    public void OnGUI ()
    {
        if(!gc.net.IsConnected)
        {
            // GUILayout.Window sizes the window to its content. The fixed id keeps it the same
            // window from one frame to the next.
            GUILayout.Window(99932,new Rect(Screen.width-200,0,200,100),window,"Network Debug");
        }
        else
        {
            GUILayout.Window(99932,new Rect(Screen.width-200,0,200,100),window,"Network Debug");
        }
        if(toggleByteGraph)
        {
            byteGraph.onGUI();
        }
        if(listSubjects)
        {
            // The server lists subjects per observer (client session). A client lists every
            // subject it knows about.
            if(gc.net.IsServer)
            {
                foreach(NetworkObserver observer in gc.net.getObservers())
                {
                    GUILayout.Label("Observer ("+observer.client.sessionID);
                    foreach(INetworkSubject subject in observer.Subjects)
                    {
                        GUILayout.Label("   "+subject.info.networkScope+" - "+subject.info.uniqueID+" | "+subject.GetType()+" - ");
                    }
                }
            }
            else if(gc.net.IsClient)
            {
                List<INetworkSubject> subjects=gc.net.GetAllSubjects();
                foreach(INetworkSubject subject in subjects)
                {
                    GUILayout.Label("   "+subject.info.networkScope+" - "+subject.info.uniqueID+" | "+subject.GetType()+" - ");
                }
            }
        }
    }
    private void window(int id){
        // The sliders are shown only before a connection exists. Chances run from 0 to 1 and are
        // shown as percentages (0.256 shows as 26%). Latencies run from 0 to 3 seconds.
        if(!gc.net.IsConnected)
        {
            GUILayout.Label("Simulated Duplicates Chance");
            GUILayout.BeginHorizontal();
            SimulatedDuplicatesChance=GUILayout.HorizontalSlider(SimulatedDuplicatesChance,0,1);
            GUILayout.Label(Mathf.RoundToInt(SimulatedDuplicatesChance*100)+"%",GUILayout.Width(50));
            GUILayout.EndHorizontal();
            GUILayout.Label("Simulated Loss");
            GUILayout.BeginHorizontal();
            SimulatedLoss=GUILayout.HorizontalSlider(SimulatedLoss,0,1);
            GUILayout.Label(Mathf.RoundToInt(SimulatedLoss*100)+"%",GUILayout.Width(50));
            GUILayout.EndHorizontal();
            GUILayout.Label("Simulated Minimum Latency");
            GUILayout.BeginHorizontal();
            SimulatedMinimumLatency=GUILayout.HorizontalSlider(SimulatedMinimumLatency,0,3);
            GUILayout.Label(Math.Round(SimulatedMinimumLatency,2)+"s",GUILayout.Width(50));
            GUILayout.EndHorizontal();
            GUILayout.Label("Simulated Random Latency");
            GUILayout.BeginHorizontal();
            SimulatedRandomLatency=GUILayout.HorizontalSlider(SimulatedRandomLatency,0,3);
            GUILayout.Label(Math.Round(SimulatedRandomLatency,2)+"s",GUILayout.Width(50));
            GUILayout.EndHorizontal();
        }
        if(gc.net.IsClient)
        {
            // The latency is converted from seconds to milliseconds: 0.0456 shows as 46ms.
            GUILayout.Label("Ping: " + Mathf.RoundToInt(gc.net.Ping() * 1000) + "ms");
        }
        else if(gc.net.connectedClients!=null){
            foreach(ClientInfo clientInfo in gc.net.connectedClients)
            {
                // Empty client slots are skipped.
                if(clientInfo==null)
                    continue;
                GUILayout.Label("Client ("+clientInfo.sessionID+") :Ping: " + Mathf.RoundToInt(clientInfo.latancy * 1000) + "ms");
            }
        }
        listSubjects=GUILayout.Toggle(listSubjects,"Network Subjects");
        toggleByteGraph=GUILayout.Toggle(toggleByteGraph,"Byte Graph");
    }
    public void update()
    {
        NetPeerStatistics netPeerStats=gc.net.GetStatistics();
        if(netPeerStats!=null)
        {
            if(updateGraphTimer.expired())
            {
                // A received total of 5000 after 4200 plots 800. The first sample after connecting
                // plots the whole total, because the stored values start at 0.
                byteGraph.AddValue(0,netPeerStats.ReceivedBytes-lastBytesReceived);
                byteGraph.AddValue(1,netPeerStats.SentBytes-lastBytesSent);
                lastBytesReceived=netPeerStats.ReceivedBytes;
                lastBytesSent=netPeerStats.SentBytes;
                updateGraphTimer.reset();
            }
        }
    }
    public void onDraw()
    {
        if(toggleByteGraph)
        {
            byteGraph.onDraw();
        }
    }
}
