/*
 * Draws bitmap text as textured quads through immediate-mode GL. SpriteFont pairs a glyph sheet
 * with a cell size and a spacing factor. SpriteText lays one string out in a row, with left or
 * centred alignment, an optional marker background, a burst-style drift, and a fade driven by
 * lifeTime. SpriteTextManager owns five fonts and builds a static character-to-tile map once. Its
 * Draw draws, ages and drops expired texts in a single pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteFont
{
    public Image image;
    /// <summary>
    /// The fraction of a cell width that each character advances. With 0.55, a 16-pixel cell at
    /// scale 32 advances 0.275 world units.
    /// </summary>
    public float spacingAdjustment = 0.55f;
    public int characterWidth;
    public int characterHeight;

    public SpriteFont(Image image, int width, int height, float spacing)
    {
        this.image = image;
        characterWidth = width;
        characterHeight = height;

        spacingAdjustment = spacing;
    }
}

public class SpriteText
{
    public string text = string.Empty;
    public Color color = Color.white;
    public Vector2 position = Vector2.zero;
    public bool removed = false;
    public SpriteFont font;
    /// <summary>
    /// A value of -1 marks permanent text. Any other value counts down by the tick, and the text is
    /// removed at zero or below.
    /// </summary>
    public float lifeTime = -1;
    public SpriteTextAlignment alignment;
    public SpriteTextType spriteType;
    public Color backgroundColor = Color.clear;

    Image background = new Image("Images/text_marker", "Images/ImageMap");

    public void Draw()
    {
        if (font == null || font.image.material == null)
        {
            return;
        }

        if (this.spriteType == SpriteTextType.BurstText)
        {
            // Burst text moves 1.5 units in y per unit of tick on each Draw call, so its motion
            // depends on how often Draw is called.
            position.y -= gc.system.tick * 1.5f;
        }

        if (lifeTime != -1)
        {
            // Alpha equals the remaining lifetime clamped to 0–1, so text stays opaque until its
            // last unit of time and then fades. For example, lifeTime 0.4 gives alpha 0.4.
            color.a = Mathf.Clamp01(lifeTime);
        }

        // Cell size in world units is the pixel size divided by the system scale. For example, 16
        // / 32 gives 0.5.
        float sX = ((float)(font.characterWidth) / (float)gc.system.scale);
        float sY = ((float)(font.characterHeight) / (float)gc.system.scale);

        // Half the total advance of the string, which is subtracted to centre the text. For 10
        // characters with sX 0.5 and spacing 0.55, that is 10 × 0.5 × 0.55 / 2 = 1.375.
        float fForRemove = text.Length * sX * font.spacingAdjustment / 2;

        // The background is drawn only when its image is loaded and backgroundColor is not clear.
        // It is tinted white with the text's alpha, not with backgroundColor.
        if (background.material != null && backgroundColor != Color.clear)
        {
            GL.Begin(GL.QUADS);

            background.material.SetPass(0);

            GL.Color(new Color(1f, 1f, 1f, this.color.a));

            // One 32×32 marker tile is drawn per character, spaces included, nudged 0.05 left and
            // 0.1 in y from the glyph position.
            for (int i = 0; i < text.Length; i++)
            {
                float left = position.x + (i * sX * font.spacingAdjustment) - 0.05f;
                float top = position.y - 0.1f;

                if (alignment == SpriteTextAlignment.Middle)
                {
                    left -= fForRemove;
                }

                background.drawTile(left,
                                   top,
                                   0,
                                   32,
                                   32,
                                   false,
                                   false,
                                   0,
                                   0,
                                   0,
                                   0,
                                   0);
            }

            GL.End();
        }

        // Glyphs go in a separate GL batch after the background, so they are drawn on top of it.
        GL.Begin(GL.QUADS);
        GL.Color(this.color);

        font.image.material.SetPass(0);

        switch (alignment)
        {
            case SpriteTextAlignment.Left:
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];

                    // Spaces draw nothing but still take up a slot, because x is computed from the
                    // index i.
                    if (c != ' ')
                    {
                        float adjust = 0;

                        // The letters g, p and q are shifted by 20% of the cell height in y to fit
                        // their descenders.
                        if (c == 'g' || c == 'p' || c == 'q')
                        {
                            adjust = sY * 0.2f;
                        }

                        font.image.drawTile(position.x + (i * sX * font.spacingAdjustment),
                                            position.y + adjust,
                                            c < SpriteTextManager.charMap.Length ? SpriteTextManager.charMap[c] : 0,
                                            font.characterWidth,
                                            font.characterHeight,
                                            false,
                                            false,
                                            0,
                                            0,
                                            0,
                                            0,
                                            0);
                    }
                }
                break;
            case SpriteTextAlignment.Middle:
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];

                    if (c != ' ')
                    {
                        float adjust = 0;

                        if (c == 'g' || c == 'p' || c == 'q')
                        {
                            adjust = sY * 0.2f;
                        }

                        font.image.drawTile(position.x + (i * sX * font.spacingAdjustment) - fForRemove,
                                              position.y + adjust,
                                              c < SpriteTextManager.charMap.Length ? SpriteTextManager.charMap[c] : 0,
                                              font.characterWidth,
                                              font.characterHeight,
                                              false,
                                              false,
                                              0,
                                              0,
                                              0,
                                              0,
                                              0);
                    }
                }
                break;
        }

        GL.End();
    }

    public void Update()
    {
        // Permanent text never ages or expires.
        if (lifeTime == -1)
            return;

        lifeTime -= gc.system.tick;

        if (lifeTime <= 0)
        {
            removed = true;
        }
    }
}

public class SpriteTextManager
{
    /// <summary>
    /// Shared by every manager and every SpriteText. It is built once by the first manager, and
    /// later constructors skip the rebuild.
    /// </summary>
    public static int[] charMap = null;

    private SpriteFont smallFont;
    private SpriteFont bigFont;
    private SpriteFont bigFontBold;
    private SpriteFont bigFontItalic;
    private SpriteFont midFont;
    private LinkedList<SpriteText> spriteTexts = new LinkedList<SpriteText>();

    public SpriteTextManager()
    {
        this.smallFont = new SpriteFont(new Image("Images/text_font", "Images/ImageMap"), 16, 16, 0.55f);
        this.bigFont = new SpriteFont(new Image("Images/large_font", "Images/ImageMap"), 32, 32, 0.55f);
        this.bigFontBold = new SpriteFont(new Image("Images/large_font_bold", "Images/ImageMap"), 32, 32, 0.55f);
        this.bigFontItalic = new SpriteFont(new Image("Images/large_font_italic", "Images/ImageMap"), 32, 32, 0.55f);
        this.midFont = new SpriteFont(new Image("Images/mid_font", "Images/ImageMap"), 24, 24, 0.55f);

        GenerateCharacterMap();
    }

    private static void GenerateCharacterMap()
    {
        if (charMap != null)
        {
            return;
        }

        // 255 entries cover character codes 0–254.
        charMap = new int[255];
        charMap[(int)' '] = 0;

        charMap[(int)'!'] = 1;
        charMap[(int)'"'] = 2;
        charMap[(int)'#'] = 3;
        charMap[(int)'$'] = 4;
        charMap[(int)'%'] = 5;
        charMap[(int)'&'] = 6;
        charMap[(int)'\''] = 7;
        charMap[(int)'('] = 8;
        charMap[(int)')'] = 9;
        charMap[(int)'*'] = 10;
        charMap[(int)'+'] = 11;
        charMap[(int)','] = 12;
        charMap[(int)'-'] = 13;
        charMap[(int)'.'] = 14;
        charMap[(int)'/'] = 15;
        charMap[(int)'0'] = 16;
        charMap[(int)'1'] = 17;
        charMap[(int)'2'] = 18;
        charMap[(int)'3'] = 19;
        charMap[(int)'4'] = 20;
        charMap[(int)'5'] = 21;
        charMap[(int)'6'] = 22;
        charMap[(int)'7'] = 23;
        charMap[(int)'8'] = 24;
        charMap[(int)'9'] = 25;
        charMap[(int)':'] = 26;
        charMap[(int)';'] = 27;
        charMap[(int)'<'] = 28;
        charMap[(int)'='] = 29;
        charMap[(int)'>'] = 30;
        // The punctuation from '!' to '?' takes tiles 1–31 in code order, so each tile equals the
        // character code minus 32.
        charMap[(int)'?'] = 31;

        for (int i = 0; i < 26; i++)
        {
            // Capital letters map to tiles 33–58, so 'A' gives 33 and 'Z' gives 58.
            charMap[(int)('A' + i)] = 33 + i;
        }

        for (int i = 0; i < 26; i++)
        {
            // Lowercase letters map to tiles 65–90, so 'a' gives 65 and 'z' gives 90.
            charMap[(int)('a' + i)] = 65 + i;
        }
    }

    private SpriteFont GetFont(SpriteTextFont font)
    {
        switch (font)
        {
            case SpriteTextFont.Small:
                return smallFont;
            case SpriteTextFont.Big:
                return bigFont;
            case SpriteTextFont.BigItalic:
                return bigFontItalic;
            case SpriteTextFont.BigBold:
                return bigFontBold;
            case SpriteTextFont.Medium:
                return midFont;
        }

        // Any unlisted font value falls back to the small font.
        return smallFont;
    }

    /// <summary>
    /// The text is added to the managed list and also returned, so the caller can change its text,
    /// position or colour later. The default lifetime of -1 keeps it until it is marked removed.
    /// </summary>
    public SpriteText CreateText(string text, Vector2 position, Color color, float lifeTime = -1f, SpriteTextType type = SpriteTextType.Static, SpriteTextFont font = SpriteTextFont.Small, SpriteTextAlignment alignment = SpriteTextAlignment.Left)
    {
        SpriteText stext = new SpriteText
        {
            text = text,
            position = position,
            color = color,
            font = GetFont(font),
            alignment = alignment,
            spriteType = type,
            lifeTime = lifeTime
        };
        spriteTexts.AddLast(stext);
        return stext;
    }

    public void Draw(int xstart, int ystart, int xrange, int yrange)
    {
        Rect viewableArea = new Rect(xstart, ystart, xrange, yrange);

        LinkedListNode<SpriteText> node = this.spriteTexts.First;

        while (node != null)
        {
            // Each text is drawn before it is aged, so a text that expires in this pass is still
            // shown one last time.
            node.Value.Draw();
            node.Value.Update();

            if (node.Value.removed)
            {
                LinkedListNode<SpriteText> next = node.Next;
                this.spriteTexts.Remove(node);
                node = next;
            }
            else
            {
                node = node.Next;
            }
        }
    }
}
