/// <summary>
/// Generic contract exposing a read-only FSM typed on the same agent type.
/// </summary>
public interface IAgent<agent_type>
{
	FSM<agent_type> FSM { get; }
}
