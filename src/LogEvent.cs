/*
 * Struct holding a log entry's condition, stack trace, Unity LogType and an int index.
 */
using UnityEngine;

public struct LogEvent
{
	public string condition;

	public string stackTrace;

	public LogType type;

	public int index;
}
