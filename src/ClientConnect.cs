 /// <summary>
 /// Pairs a world ID with a connected client's info record.
 /// </summary>
 public class ClientConnect {
    public ushort worldID;
    public ClientInfo info;
}
