//============================================
// subject events
//============================================
public enum SubjectEventType : byte
{
	/// <summary>
	/// Byte-backed with implicit values: State 0, Remove 1, Update 2.
	/// </summary>
	State,
	Remove,
	Update
}
