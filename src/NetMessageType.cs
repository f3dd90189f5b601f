// what a subject message is for; Net.CreateMessage takes it as the message's starting size
public class NetMessageType
{
	public const int ReceiveData     = 0;
	public const int Unreliable      = 1;
	public const int QuestScriptBase = 2;
}
