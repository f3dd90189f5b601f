using System.Security.Cryptography;

/// <summary>
/// Plain strings; nothing here checks the email, title or body.
/// </summary>
public struct SupportTicket
{
	// user
	public string email;

	// ticket info
	public string title;
	public string body;
}
