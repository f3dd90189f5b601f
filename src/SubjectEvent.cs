//============================================
// subject event
//============================================
public enum SubjectEvent : byte
{
	/// <summary>
	/// Byte-backed: Add 0, Remove 1, Update 2, Message 3.
	/// </summary>
	Add,
	Remove,
	Update,
	Message
}
