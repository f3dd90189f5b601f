/*
 * Unity test behaviour that generates a 2000 by 8000 overworld with a random seed once the
 * tangible database has loaded. It then draws the world's foreground and background tiles into a
 * preview texture that can be panned and zoomed. Start begins loading and generation, the
 * completion callback sets done, and the first Update after that fills the texture once; OnGUI
 * only draws after that point.
 */
using UnityEngine;
using X = f.S.A;

public class worldGenTest : MonoBehaviour
{
    Texture2D preview;
    bool done = false;
    bool needGenerate = true;
    Vector2 offset;
    float zoom = 2;
    /// <summary>
    /// Indexed [y, x], so 8000 rows of 2000 columns, matching the width and height passed to
    /// Generate and the 2000 by 8000 texture.
    /// </summary>
    Tile[,] terrain = new Tile[8000,2000];
    BiomeMapping biomemapping = new BiomeMapping();
    Magnetosphere magnetosphere;

    void Start()
    {
        preview = new Texture2D(2000, 8000, TextureFormat.RGB24, false);
        BuildSettings.Load();
        TangibleDatabase database = new TangibleDatabase();
        database.loadTangibles(BuildSettings.Tangibles, () =>
        {
            var overworld = new OverworldGenerator(database);
            // -1 asks for an unseeded run, so each play produces a different world.
            overworld.Generate(database, -1, X.jn(-1639504293), X.jn(-1639520526), terrain, 2000, 8000, (settings) =>
            {
                // Assumes the overworld generator hands back EdgeOverworldSettings; the cast
                // throws otherwise.
                EdgeOverworldSettings overworldSettings = (EdgeOverworldSettings)settings;
                magnetosphere = overworldSettings.magnetosphere;
                done = true;
            }, null);
        });
    }

    void OnGUI()
    {
        if (!needGenerate)
        {
            // The drawn size scales with zoom, so zoom 2 shows the world at 4000 by 16000 pixels.
            GUI.DrawTexture(new Rect(offset.x, offset.y, 2000f * zoom, 8000f * zoom), preview);
        }
    }

    Color32 GetTerrainColor(int x, int y)
    {
        // Foreground takes priority; an empty foreground shows the background in a darker shade,
        // and unlisted types fall back to black.
        TerrainType foreground = terrain[y, x].foreground;
        TerrainType background = terrain[y, x].background;
        switch (foreground)
        {
            case TerrainType.Empty:
                switch (background)
                {
                    case TerrainType.Empty:
                        return Color.black;
                    case TerrainType.Dirt:
                        return XKCDColors.VeryDarkBrown;
                    case TerrainType.Mud:
                        return XKCDColors.DarkAquamarine;
                    case TerrainType.Clay:
                        return XKCDColors.DarkishRed;
                    case TerrainType.Rock:
                        return XKCDColors.DarkGrey;
                    case TerrainType.Aluminum:
                        return XKCDColors.DarkBlue;
                    case TerrainType.Titanium:
                        return XKCDColors.DarkYellow;
                    case TerrainType.Uranium:
                        return XKCDColors.DarkGreenBlue;
                    case TerrainType.Biomass:
                        return XKCDColors.DarkIndigo;
                    case TerrainType.Radium:
                        return XKCDColors.DarkPurple;
                }
                break;
            case TerrainType.Dirt:
                return XKCDColors.ChocolateBrown;
            case TerrainType.Clay:
                return XKCDColors.BurntRed;
            case TerrainType.Mud:
                return XKCDColors.DarkAqua;
            case TerrainType.Rock:
                return XKCDColors.Grey;
            case TerrainType.Aluminum:
                return XKCDColors.Blue;
            case TerrainType.Titanium:
                return XKCDColors.BrightYellow;
            case TerrainType.Uranium:
                return XKCDColors.BrightGreen;
            case TerrainType.Biomass:
                return XKCDColors.ForestGreen;
            case TerrainType.Radium:
                return XKCDColors.Purple;
            case TerrainType.Ice:
                return XKCDColors.IceBlue;
        }
        return Color.black;
    }

    Color32 GetBiomeColor(int x, int y)
    {
        // Queries its own BiomeMapping, so the predefined event overrides from
        // WorldGenerator.GetBiome do not apply here.
        var index = biomemapping.GetBiome(x, y);
        switch (index)
        {
            case Biome.ProtoLife:
                return XKCDColors.ForrestGreen;
            case Biome.Comet:
                return XKCDColors.IceBlue;
            case Biome.Dirtball:
                return XKCDColors.DirtBrown;
            case Biome.Infested:
                return XKCDColors.Red;
            case Biome.Irradated:
                return XKCDColors.RadioactiveGreen;
        }
        return Color.black;
    }

    void Update()
    {
        // Panning moves faster at higher zoom, and the zoom axis adds directly to the factor.
        this.offset.x -= Input.GetAxis(X.jn(-1639504306)) * this.zoom;
        this.offset.y += Input.GetAxis(X.jn(-1639504193)) * this.zoom;
        this.zoom += Input.GetAxis(X.jn(-1639575942));
        // Runs once, after generation finishes; clearing needGenerate stops the rebuild and lets
        // OnGUI draw.
        if (done && needGenerate)
        {
            Color32[] pixels = preview.GetPixels32();
            int pixel = 0;
            for (int y = 0; y < 8000; y++)
            {
                for (int x = 0; x < 2000; x++)
                {
                    Vector2 position = new Vector2(x, 8000 - y);
                    // Unity counts texture rows from the bottom, so pixel row y takes terrain row
                    // 7999 - y, and terrain row 0 ends up at the top of the image.
                    pixels[pixel] = GetTerrainColor(x, 8000 - y - 1);
                    pixel++;
                }
            }
            preview.SetPixels32(pixels);
            preview.Apply();
            needGenerate = false;
        }
    }
}
