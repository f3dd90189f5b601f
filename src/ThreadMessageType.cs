/// <summary>
/// Holds two short string constants used as message type tags.
/// </summary>
public class ThreadMessageType {

    public const string loadImage = "loadImg";
    public const string loadWorld = "loadWrd";

    public ThreadMessageType() {
    }
}
