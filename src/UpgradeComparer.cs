/*
 * Orders UpgradeData by the third underscore-separated part of the guid: numbered entries ascend
 * by integer value, e.g. 2 before 10, and "basic" entries sort after them. Each guid needs at
 * least three parts.
 */
using System.Collections.Generic;

public class UpgradeComparer : IComparer<UpgradeData>
{
    public int Compare(UpgradeData x, UpgradeData y)
    {
        string[] xGUID = x.guid.Split('_');
        string[] yGUID = y.guid.Split('_');

        if (xGUID[2] == "basic" && yGUID[2] == "basic")
        {
            return 0;
        }
        if (yGUID[2] == "basic")
        {
            return -1;
        }
        if (xGUID[2] == "basic")
        {
            return 1;
        }

        int xInt = int.Parse(xGUID[2]);
        int yInt = int.Parse(yGUID[2]);

        return xInt.CompareTo(yInt);
    }
}
