/*
 * Plain data holder pairing an upgrade name with an integer index.
 */
using LitJson;

public class WebUpgradeInfo
{
    public string upgrade;
    public int index;
}
