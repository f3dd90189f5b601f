/*
 * Static helper that shows floating burst text by asking the current EdgeDynamicWorld's sprite
 * text manager to create it at a slightly jittered position. Nothing is shown without a UI
 * manager, or when the current world is not that type.
 */
using UnityEngine;
using System.Collections.Generic;

public class BurstTextUIAPI
{
    static int burstTextIndex = 0;
    static LinkedList<BurstTextInfo> burstTextEntries = new LinkedList<BurstTextInfo>();

    static System.Random random = new System.Random();

    public static void Bind()
    {
    }


    public static void AddBurstText(string content, bool bold, bool italic, Color32 color, Vector2 position)
    {
        if (UIManager.v == null) return;

        EdgeDynamicWorld world = (EGame.i.currentWorld as EdgeDynamicWorld);
        if (world != null)
        {
            SpriteTextFont style = SpriteTextFont.Big;
            if (italic) style = SpriteTextFont.BigItalic;
            // Bold is checked last, so bold and italic together give the bold style.
            if (bold) style = SpriteTextFont.BigBold;

            // Each text is offset by a random direction from the shared generator, so repeated
            // bursts at one point do not overlap exactly.
            world.spriteTextManager.CreateText(content, position + random.Direction(), color, 2f, SpriteTextType.BurstText, style, SpriteTextAlignment.Middle);

        }

    }

    public static void UpdateBurstText()
    {
    }


    public static void RemoveBurstText(int id)
    {
    }



}
