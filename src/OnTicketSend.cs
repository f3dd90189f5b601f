/// <summary>
/// Callback receiving a ticket send response string.
/// </summary>
public delegate void OnTicketSend(string response);
