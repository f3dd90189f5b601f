using UnityEngine;

public class AnimationSheet
{
    public string path;

    public int width;

    public int height;

    public Image image;

    // the sheet shader deployables and NPCs draw with: the default one
    public const string FILE_ONS = "Custom/HueShader", WHOLE_ANIMATION = "Custom/HueShader";

    /// <summary>
    /// Width and height are the tile size. They may be 0 when a load callback fills them in later.
    /// </summary>
    public AnimationSheet(string path, int width, int height, string shader = "Custom/HueShader")
    {
        this.path = path;
        this.width = width;
        this.height = height;
        this.image = new Image(path, shader);
    }
}
