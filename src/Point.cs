//for now a point can only each 65000 but a hash can store that point using ints.
public struct Point
{
    public int x, y;
    public Point(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
    /// <summary>
    /// Packs x into the high 16 bits and y into the low 16: (3, 5) gives 196613.
    /// </summary>
    public int GetHash()
    {
        return x << 16 | (y & 0xffff);
    }
    public void SetHash(int hash)
    {
        // Both coordinates come back as 0..65535, so only values in that range round-trip.
        x = (ushort)(hash >> 16);
        y = (ushort)(hash & 0xffff);
    }
}
