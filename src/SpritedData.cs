/*
 * Sprite settings read from JSON for a tangible: the pixel size per frame, the frame grid
 * (defaulting to 1×1), the sprite path, the background sprite, and a name-keyed dictionary built
 * from the animation list. Each dictionary entry shares the grid and the sprite path.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class SpritedData : TangibleData
{
    public Dictionary<string, AnimationData> animations;
    public AnimationInfo[] animInfo;
    public Vector2 animFrames;
    public Vector2 pixelPerFrame;
    public string sprite;
    public string backgroundSprite;

    public SpritedData(JsonData rootJson) : base(rootJson)
    {
        getVector2(rootJson, "pixel_per_frame", out pixelPerFrame);

        if (!getVector2(rootJson, "anim_frames", out animFrames))
        {
            animFrames = Vector2.one;
        }

        getString(rootJson, "sprite", out this.sprite);
        getAnimations(rootJson, "animations", out animInfo);

        // When the JSON has no animation info, animations stays null, so callers must check for
        // null.
        if (animInfo != null)
        {
            animations = new Dictionary<string, AnimationData>(animInfo.Length);

            for (int i = 0; i < animInfo.Length; i++)
            {
                // Dictionary.Add throws if two animations share a name.
                animations.Add(animInfo[i].name, new AnimationData { info = animInfo[i], animFrames = animFrames, path = this.sprite });
            }
        }

        getString(rootJson, "background_sprite", out this.backgroundSprite);
    }
}
