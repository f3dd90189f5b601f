/*
 * Plain record of one room template: type, doors, world file, placement rules and background.
 */
using UnityEngine;


public class RoomInfo
{
    public RoomType roomType;
    public int doorCount;
    public string worldFileName;
    public bool unique;
    public bool required;
    public int minDepth;
    public int roomIndex;
    public string background;
}
