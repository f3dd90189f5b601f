using System;
using System.IO;
using UnityEngine;

// the game's log: every message Unity logs is handed on to whoever listens (console window, web panel)
public static class Logmister {
	public static event Action<string, string, LogType> logCallback;

	static Logmister() {
		Application.logMessageReceived += OnLog;
	}

	private static void OnLog(string condition, string stackTrace, LogType type) {
		Action<string, string, LogType> callback = logCallback;
		if (callback != null) callback(condition, stackTrace, type);
	}

	// The support ticket service is a remote endpoint that can't be reached from here:
	// the ticket is kept on this machine instead, as a text file under appDataPath/tickets/.
	public static void SendTicket(SupportTicket ticket, OnTicketSend onTicketSend) {
		string folder = gc.system.appDataPath + "tickets";
		Directory.CreateDirectory(folder);
		string file = folder + SystemConfiguration.dataSlash + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt";
		File.WriteAllText(file, "email: " + ticket.email + "\ntitle: " + ticket.title + "\n\n" + ticket.body + "\n");
		if (onTicketSend != null) onTicketSend("Ticket kept on this machine: " + file);
	}
}
