/// <summary>
/// Pair of strings, a nickname and an address, with no behaviour of its own.
/// </summary>
public class ServerSave
{

    public string nickname;
    public string address;

}
