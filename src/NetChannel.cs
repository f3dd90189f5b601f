// observer channels: a client is given State when it connects (EGameNet.onClientConnect)
// and Entities once its world is ready (GameStateNet.SetupClient); world data travels with the entities
public class NetChannel
{
	public const int State    = 0;
	public const int Entities = 1;
	public const int World    = Entities;
}
