/*
 * Parses a chat definition from JSON: a check string, repeat time, priority and an ordered list of
 * speaker/line/delay entries. Values are copied as read, with no validation.
 */
using UnityEngine;
using Lidgren.Network;
using System;
using LitJson;

[Factory("Tangibles", "NPCChat")]
public class NPCChatData : TangibleData {
    public string check = string.Empty;
    public byte priority = 100;
    /// <summary>
    /// Starts at 0 and is not written by this constructor.
    /// </summary>
    public long lastSpokenTime = 0;
    public int repeatTime = 0;
    public ChatEntry[] entries;

    public NPCChatData(JsonData data) : base(data) {
        int dtime = 0;
        string dstring = string.Empty;
        TangibleData.getString(data, "check", out this.check);
        TangibleData.getInt(data, "repeat", out this.repeatTime);
        TangibleData.getByte(data, "priority", out this.priority);
        // Without an "entries" array, entries stays null.
        if (data.Contains("entries") && data["entries"].IsArray)
        {
            this.entries = new ChatEntry[data["entries"].Count];
            for(int i = 0; i < this.entries.Length;i++)
            {
                ChatEntry entry = new ChatEntry();
                JsonData datum = data["entries"][i];
                TangibleData.getString(datum, "speaker", out dstring);
                if(dstring != null)
                    entry.speakerGUID = dstring;
                TangibleData.getString(datum, "line", out dstring);
                if(dstring != null)
                    entry.speakerLine = dstring;
                // An entry without "delay" waits 4.
                if(!TangibleData.getInt(datum, "delay", out dtime))
                {
                    dtime = 4;
                }
                entry.delay = dtime;
                this.entries[i] = entry;
            }
        }
    }
}
