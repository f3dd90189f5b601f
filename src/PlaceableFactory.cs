public class PlaceableFactory
{
    #region Fields

    private Factory<string, PlaceableScript> factory;


    #endregion

    #region Constructors

    public PlaceableFactory()
    {
        this.factory = new Factory<string, PlaceableScript>("Placeables");
    }
    #endregion

    #region Methods

    /// <summary>
    /// Create a placeable from data
    /// </summary>
    /// <param name="makeScript">If true, the logic (such as turrets logic etc) is added, if false, then it is a static designe, like PowerNodes</param>
    public Placeable Create(PlaceableData data, World world, Point[] area, Point[] fixture, FixtureType fixtureType, bool makeScript = true, CustomData customData = null)
    {
        PlaceableScript script = null;

        // With makeScript false, script stays null and the placeable has no logic attached.
        if (makeScript)
            this.factory.Create(data.placeableScript, out script, new object[0]);

        Placeable placeable = new Placeable((EdgeDynamicWorld)world, area, fixture, data, fixtureType);

        //Assign a custom data
        if (customData != null)
        {
            placeable.customData = customData;
        }

        //If it has a world already, simulate it being created
        if (world != null)
            placeable.OnCreate();

        placeable.script = script;

        // Without a world, the script is attached but never initialized, and its placeable field
        // is left unset.
        if (script != null && world != null)
        {
            script.placeable = placeable;

            script.init();
        }

        return placeable;
    }
    #endregion
}
