/// <summary>
/// Base class for dungeon behaviour with virtual hooks for generating, entering rooms, dungeon and
/// room messages, per-tick updates and leaving; all are empty here and ReceiveRoomMessage returns
/// false.
/// </summary>
public class DungeonScript
{
    public virtual void Generate(Dungeon dungeon, DungeonRoom rootRoom, OnDungeonReady dungeonReady)
    {
    }

    public virtual void EnterRoom(Dungeon dungeon, PlayerEntity player, DungeonRoom room, byte targetDoorID)
    {
    }

    public virtual void ReceiveDungeonMessage(Dungeon dungeon, string message)
    {
    }

    public virtual bool ReceiveRoomMessage(Dungeon dungeon, byte room, string message)
    {
        return false;
    }

    public virtual void Update(Dungeon dungeon)
    {
    }

    public virtual void LeaveDungeon(Dungeon dungeon, PlayerEntity player)
    {
    }
}
