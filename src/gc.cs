/// <summary>
/// A static holder for the shared system, game and network objects. Other code reaches them as
/// gc.system, gc.game and gc.net, for example gc.net.IsClient and gc.system.tick.
/// </summary>
public class gc
{
    public static uSystem system;
    public static Game game;
    public static Net net;

    public gc() { }
}
