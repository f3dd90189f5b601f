/*
 * Draws a layered sky of full-screen, tiled, fixed and parallax images, and fades those layers for
 * biome, day and night. SkyRenderer holds the layers and draws them in the order they were added;
 * DrawScreenSpaceImage maps a unit quad onto a screen rectangle with GL. SkyManager builds every
 * layer once in its constructor and groups them by biome. After that it only changes their alpha,
 * their blue channel and their screen offsets, and Update cross-fades two biome groups on a shared
 * timer when the biome under the screen centre changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jurassic;
using Jurassic.Library;
using System.Linq;

/// <summary>
/// One image with a placement mode; Draw reads the public fields each frame, so callers animate a
/// layer just by changing its color or offsets.
/// </summary>
public class SkyLayer
{
    public Image image;
    public SkyLayerMode mode;
    bool firstDraw = true;
    public Color color = new Color(1f, 1f, 1f, 1f);
    public Vector2 screenSpaceOffset = Vector2.zero;
    public float parallaxingSpeed = 1;
    public Vector2 viewPortOffset = Vector2.zero;
    public Vector2 movementSpeed = Vector2.zero;
    /// <summary>
    /// Set on the first draw: materials whose name lacks "Alpha" also get the tint written to
    /// material.color, in addition to the GL colour.
    /// </summary>
    bool isHueShader = false;

    /// <summary>
    /// Accumulated scroll for Repeating mode; it grows by movementSpeed times the frame tick and is
    /// never reset.
    /// </summary>
    private Vector2 moveOffset = Vector2.zero;

    public void Draw()
    {
        if (image == null || image.material == null)
            return;

        if (firstDraw)
        {
            // The material name is tested once and the result cached, so a material swapped in
            // later keeps the first choice.
            isHueShader = !image.material.name.Contains("Alpha");
            firstDraw = false;
        }

        GL.Color(color);
        if (image.material != null && isHueShader)
            image.material.color = color;

        switch (mode)
        {
            case SkyLayerMode.FullScreen:
                SkyRenderer.DrawScreenSpaceImage(image, new Rect(0, 0, Screen.width, Screen.height), color);
                break;

            case SkyLayerMode.Repeating:
                if (image.texture == null || image.material == null)
                    return;
                // The scale tiles the texture at its own pixel size to cover the screen; for
                // example, a 512-wide image on a 1920-wide screen repeats 3.75 times across.
                image.material.mainTextureScale = new Vector2((float)Screen.width / image.texture.width, (float)Screen.height / image.texture.height);

                moveOffset += movementSpeed * gc.system.tick;
                image.material.mainTextureOffset = moveOffset;

                SkyRenderer.DrawScreenSpaceImage(image, new Rect(0, 0, Screen.width, Screen.height), color);
                break;

            case SkyLayerMode.Static:
                if (image.texture == null || image.material == null)
                    return;
                image.material.mainTextureScale = Vector2.one;
                // Centres the texture at a point set by screenSpaceOffset in half-screen units. On
                // 1920x1080 with offset (0.5, 0.5) and a 256x256 texture, the rect starts at x =
                // 960*1.5-128 = 1312 and y = 540*1.5-128 = 682; Screen.width / 2 is integer
                // division.
                SkyRenderer.DrawScreenSpaceImage(image, new Rect((Screen.width / 2) * (1 + screenSpaceOffset.x) - image.texture.width / 2f,
                                                                 (Screen.height / 2) * (1 + screenSpaceOffset.y) - image.texture.height / 2f,
                                                                 image.texture.width,
                                                                 image.texture.height), color);
                break;

            case SkyLayerMode.VerticalParallaxing:
                if (image.texture == null || image.material == null)
                    return;
                image.material.mainTextureScale = new Vector2((float)Screen.width / image.texture.width, (float)Screen.height / image.texture.height);
                // Scrolls vertically against the camera height: camera y 540 on a 1080-high screen
                // with speed 4 gives an offset of -2, which is a whole number of repeats.
                image.material.mainTextureOffset = screenSpaceOffset + new Vector2(0, -(gc.system.transform.position.y / Screen.height) * parallaxingSpeed);
                SkyRenderer.DrawScreenSpaceImage(image, new Rect(0, 0, Screen.width, Screen.height), color);
                break;


            case SkyLayerMode.HorizontalParallaxing:
                if (image.texture == null || image.material == null)
                    return;
                // Only the x axis tiles; the strip keeps the texture's own height, is placed at
                // viewPortOffset, and scrolls with camera x.
                image.material.mainTextureScale = new Vector2((float)Screen.width / image.texture.width, 1);
                image.material.mainTextureOffset = screenSpaceOffset + new Vector2((gc.system.transform.position.x / Screen.width) * parallaxingSpeed, 0);
                SkyRenderer.DrawScreenSpaceImage(image, new Rect(viewPortOffset.x, viewPortOffset.y, Screen.width, image.texture.height), color);
                break;
        }
    }
}

public class SkyManager
{
    SkyRenderer sky;

    SkyLayer moon, sun;
    
    List<SkyLayer> protolife = new List<SkyLayer>();
    List<SkyLayer> comet = new List<SkyLayer>();
    List<SkyLayer> dirtBall = new List<SkyLayer>();
    List<SkyLayer> primal = new List<SkyLayer>();
    /// <summary>
    /// Indexed by (int)Biome; the constructor fills only the four biomes it has layers for, and
    /// SetBiomeAlpha skips null entries.
    /// </summary>
    List<SkyLayer>[] biomeLayers = new List<SkyLayer>[7];
    List<SkyLayer> night = new List<SkyLayer>();

    /// <summary>
    /// Overlay masks indexed by (int)Biome; only indices 0, 1, 2 and 6 are loaded, so any other
    /// biome sets the screen overlay texture to null.
    /// </summary>
    Texture2D[] biomeOverlay = new Texture2D[7];
    Biome fromBiome, transitionBiome;
    /// <summary>
    /// Shared cross-fade clock for Update; fromBiome is the latest biome seen, and transitionBiome
    /// is the one fading out.
    /// </summary>
    Timer biomeTransition = new Timer(4);

    GameObject protoSpecksPrefab;
    GameObject protoSpecks;

    public SkyManager(SkyRenderer sky)
    {
        this.sky = sky;

        // The texture and prefab loads are passed to ThreadEvents.Main rather than run inline
        // here.
        ThreadEvents.Main(() =>
        {
            biomeOverlay[0] = Resources.Load<Texture2D>("Textures/UI/Mask/ProtoOverlayMask");
            biomeOverlay[1] = Resources.Load<Texture2D>("Textures/UI/Mask/CometOverlayMask");
            biomeOverlay[2] = Resources.Load<Texture2D>("Textures/UI/Mask/EarthOverlayMask");
            biomeOverlay[6] = Resources.Load<Texture2D>("Textures/UI/Mask/MechOverlayMask");

            protoSpecksPrefab = Resources.Load<GameObject>("Sky/Protolife/Particles/OverlayParticles");
        }, null);

        // Protolife
        SkyLayer skyLayer;
        // Layers draw in the order they are registered here: biome gradients and far clouds, then
        // the sun, the stars and moon, and finally the biome backgrounds and near clouds.
        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Protolife/gradient");
        sky.AddSkyLayer(skyLayer);
        protolife.Add(skyLayer);

        // Clouds
        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Protolife/Clouds2");
        skyLayer.mode = SkyLayerMode.HorizontalParallaxing;
        skyLayer.parallaxingSpeed = 4;
        sky.AddSkyLayer(skyLayer);
        protolife.Add(skyLayer);

        // Comet

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Comet/gradient");
        sky.AddSkyLayer(skyLayer);
        comet.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Comet/CometClouds");
        skyLayer.mode = SkyLayerMode.HorizontalParallaxing;
        skyLayer.parallaxingSpeed = 4;
        sky.AddSkyLayer(skyLayer);
        comet.Add(skyLayer);

        // Earth

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Earth/EarthGradient");
        sky.AddSkyLayer(skyLayer);
        dirtBall.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Earth/EarthClouds");
        skyLayer.mode = SkyLayerMode.HorizontalParallaxing;
        skyLayer.parallaxingSpeed = 4;
        sky.AddSkyLayer(skyLayer);
        dirtBall.Add(skyLayer);

        // Primal solaris

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Mech/gradient");
        sky.AddSkyLayer(skyLayer);
        primal.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Mech/cloudss");
        skyLayer.mode = SkyLayerMode.HorizontalParallaxing;
        skyLayer.parallaxingSpeed = 4;
        sky.AddSkyLayer(skyLayer);
        primal.Add(skyLayer);

        // Sun

        sun = new SkyLayer();
        sun.image = new Image("Sun");
        sun.mode = SkyLayerMode.Static;
        sun.screenSpaceOffset = new Vector2(0.5f, 0.5f);
        sky.AddSkyLayer(sun);

        // Moon

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Protolife/Stars");
        skyLayer.mode = SkyLayerMode.Repeating;
        // Stars start fully transparent and appear only through UpdateNight.
        skyLayer.color = new Color(1, 1, 1, 0f);
        sky.AddSkyLayer(skyLayer);
        night.Add(skyLayer);

        moon = new SkyLayer();
        moon.image = new Image("Protolife/nightSky");
        moon.mode = SkyLayerMode.Static;
        moon.screenSpaceOffset = new Vector2(0.5f, 0.5f);
        sky.AddSkyLayer(moon);
        night.Add(moon);

        // Background

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Protolife/background");
        skyLayer.mode = SkyLayerMode.VerticalParallaxing;
        skyLayer.parallaxingSpeed = 4;
        sky.AddSkyLayer(skyLayer);
        protolife.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Protolife/Clouds1");
        skyLayer.mode = SkyLayerMode.HorizontalParallaxing;
        skyLayer.parallaxingSpeed = 6;
        sky.AddSkyLayer(skyLayer);
        protolife.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Comet/background");
        skyLayer.mode = SkyLayerMode.VerticalParallaxing;
        skyLayer.parallaxingSpeed = 4;
        sky.AddSkyLayer(skyLayer);
        comet.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Comet/StillCloud");
        skyLayer.mode = SkyLayerMode.HorizontalParallaxing;
        skyLayer.parallaxingSpeed = 6;
        sky.AddSkyLayer(skyLayer);
        comet.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Earth/EarthBackground");
        skyLayer.mode = SkyLayerMode.VerticalParallaxing;
        skyLayer.parallaxingSpeed = 4;
        sky.AddSkyLayer(skyLayer);
        dirtBall.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Earth/EarthPotater");
        skyLayer.mode = SkyLayerMode.HorizontalParallaxing;
        skyLayer.parallaxingSpeed = 6;
        sky.AddSkyLayer(skyLayer);
        dirtBall.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Mech/back");
        skyLayer.mode = SkyLayerMode.VerticalParallaxing;
        skyLayer.parallaxingSpeed = 4;
        sky.AddSkyLayer(skyLayer);
        primal.Add(skyLayer);

        skyLayer = new SkyLayer();
        skyLayer.image = new Image("Mech/clouds2");
        skyLayer.mode = SkyLayerMode.HorizontalParallaxing;
        skyLayer.parallaxingSpeed = 6;
        sky.AddSkyLayer(skyLayer);
        primal.Add(skyLayer);

        biomeLayers[(int)Biome.ProtoLife] = protolife;
        biomeLayers[(int)Biome.Comet] = comet;
        biomeLayers[(int)Biome.Dirtball] = dirtBall;
        biomeLayers[(int)Biome.Primal] = primal;

        // Only ProtoLife starts visible; the other biome groups stay hidden until Update
        // transitions to them.
        SetBiomeAlpha(Biome.Comet, 0f);
        SetBiomeAlpha(Biome.Dirtball, 0f);
        SetBiomeAlpha(Biome.Primal, 0f);
    }

    /// <summary>
    /// Lowers the blue channel of three biome groups and fades in the night layers: nightRatio 0
    /// gives blue 1.15, and nightRatio 1 gives blue 0.15 with stars and moon fully opaque.
    /// </summary>
    public void UpdateNight(float nightRatio)
    {
        foreach (SkyLayer layer in protolife)
            layer.color.b = 1f - nightRatio + .15f;

        foreach (SkyLayer layer in comet)
            layer.color.b = 1f - nightRatio + .15f;

        foreach (SkyLayer layer in dirtBall)
            layer.color.b = 1f - nightRatio + .15f;
            
        foreach (SkyLayer layer in night)
            layer.color.a = nightRatio;
    }

    public void UpdateDayNight(bool isDay, float timeRatio)
    {
        // alt rises and falls once over the period: timeRatio 1 gives 0, 0.75 gives 0.5, 0.5 gives
        // 1, 0.25 gives 0.5, and 0 gives 0 again.
        float alt = Mathf.PingPong((1f - timeRatio) * 2, 1);

        if (isDay == false)
        {
            sun.color.a = 0f;
            // Whichever body is out is placed at x 0.6 and height 0.2 * alt and faded by alt,
            // while the other is hidden.
            moon.screenSpaceOffset = new Vector2(0.6f, 0.2f * alt);
            moon.color.a = alt;
        }
        else
        {
            moon.color.a = 0f;
            sun.screenSpaceOffset = new Vector2(0.6f, 0.2f * alt);
            sun.color.a = alt;
        }
    }

    /// <summary>
    /// Sets the alpha of every layer in one biome group; a biome with no group is ignored.
    /// </summary>
    private void SetBiomeAlpha(Biome biome, float alpha)
    {
        List<SkyLayer> layerList = biomeLayers[(int)biome];
        if (layerList == null || layerList.Count == 0)
            return;
        for (int i = 0; i < layerList.Count; i++)
            layerList[i].color.a = alpha;
    }

    public void Update()
    {
        // Outside the overworld the speck particles are removed and no biome fading happens.
        if (EGame.i.currentWorld != EGame.i.getOverworld())
        {
            if (protoSpecks != null)
            {
                UnityEngine.Object.Destroy(protoSpecks);
                protoSpecks = null;
            }
            return;
        }

        // The biome is sampled at the world position of the screen centre, truncated to ints.
        Biome currentBiome = EGame.i.getOverworld().GetBiome((int)gc.system.WorldScreenCenter.x, (int)gc.system.WorldScreenCenter.y);
        EGame.i.screenOverlay.texture = biomeOverlay[(int)currentBiome];

        // While the timer runs, the current biome fades in with the timer's ratio and the previous
        // one fades out by the complement.
        if (transitionBiome != currentBiome && biomeTransition.expired() == false)
        {
            SetBiomeAlpha(currentBiome, biomeTransition.ratio());
            SetBiomeAlpha(transitionBiome, 1f - biomeTransition.ratio());
        }

        // On a change the old biome becomes the one fading out; an expired timer restarts, while
        // one still running is reversed instead.
        if (fromBiome != currentBiome)
        {
            transitionBiome = fromBiome;
            fromBiome = currentBiome;

            if (biomeTransition.expired())
            {
                biomeTransition.reset();
            }
            else
            {
                biomeTransition.reverse();
            }
        }

        // Specks are spawned as a child of gc.system at local depth 10 while in ProtoLife and
        // destroyed on leaving it, so at most one instance exists.
        if (currentBiome == Biome.ProtoLife && protoSpecks == null)
        {
            protoSpecks = UnityEngine.Object.Instantiate<GameObject>(protoSpecksPrefab);
            protoSpecks.transform.parent = gc.system.transform;
            protoSpecks.transform.localPosition = new Vector3(0, 0, 10f);
        }

        if (currentBiome != Biome.ProtoLife && protoSpecks != null)
        {
            UnityEngine.Object.Destroy(protoSpecks);
            protoSpecks = null;
        }
    }
}

public class SkyRenderer
{
    /// <summary>
    /// Last layer made by SetCustomSky; SetSkyMove scrolls only this one.
    /// </summary>
    SkyLayer customLayer;
    public List<SkyLayer> skyLayers = new List<SkyLayer>();

    public SkyRenderer()
    {
    }

    public SkyLayer AddSkyLayer(SkyLayer skyLayer)
    {
        skyLayers.Add(skyLayer);
        return skyLayer;
    }

    /// <summary>
    /// Each call appends a new Repeating layer and points customLayer at it; earlier custom layers
    /// stay in the list and keep drawing.
    /// </summary>
    public void SetCustomSky(string name)
    {
        customLayer = AddSkyLayer(new SkyLayer{ image = new Image(name), mode = SkyLayerMode.Repeating });
    }

    public void SetSkyMove(float x, float y)
    {
        if (customLayer == null)
            return;
        customLayer.movementSpeed = new Vector2(x, y);
    }

    public void draw()
    {
        for (int i = 0; i < skyLayers.Count; i++)
            skyLayers[i].Draw();
    }

    /// <summary>
    /// LoadOrtho makes the quad's 0..1 coordinates fill the viewport, and Viewport limits that to
    /// rect, so the image is stretched over rect once per material pass. PushMatrix and PopMatrix
    /// keep the ortho matrix from affecting later drawing.
    /// </summary>
    public static void DrawScreenSpaceImage(Image image, Rect rect, Color color)
    {
        if (image == null || image.material == null)
            return;

        GL.PushMatrix();
        for (int i = 0; i < image.material.passCount; i++)
        {
            image.material.SetPass(i);
            GL.LoadOrtho();
            GL.Viewport(rect);
            GL.Begin(GL.QUADS);
            GL.Color(color);
            GL.TexCoord2(0.0f, 0.0f);
            GL.Vertex3(0.0f, 0.0f, 0.0f);
            GL.TexCoord2(0.0f, 1.0f);
            GL.Vertex3(0.0f, 1.0f, 0.0f);
            GL.TexCoord2(1.0f, 1.0f);
            GL.Vertex3(1.0f, 1.0f, 0.0f);
            GL.TexCoord2(1.0f, 0.0f);
            GL.Vertex3(1.0f, 0.0f, 0.0f);
            GL.End();
        }
        GL.PopMatrix();
    }
}
