/*
 * Pairs a player entity with an integer score.
 */
using System;
using UnityEngine;
using Jurassic.Library;
public class PlayerSelector
{
    public Entity selectedEntity;
    public Placeable selectedPlaceable;

    PlayerEntity player;
    /// <summary>
    /// World the hover sprite was made for; null while no sprite is shown. Compared against
    /// player.EOSWorld to detect a world change.
    /// </summary>
    EdgeDynamicWorld spriteWorld;
    SpriteText hoverTextSprite;

    /// <summary>
    /// One-slot buffer passed by ref to getEntitiesAtPoint; only entities[0] is read.
    /// </summary>
    Entity[] entities = new Entity[1];
    Timer updateSelection = new Timer(0.1f);

    public PlayerSelector(PlayerEntity player)
    {
        this.player = player;
    }

    /// <summary>
    /// Marks the sprite removed and drops every reference, so the next SetHoverText call creates a
    /// new sprite rather than moving the old one.
    /// </summary>
    void ClearSelection()
    {
        spriteWorld = null;
        selectedEntity = null;
        selectedPlaceable = null;
        if (hoverTextSprite != null)
        {
            hoverTextSprite.removed = true;
            hoverTextSprite = null;
        }
    }

    /// <summary>
    /// Only EoSEntity targets get text. Example: pos (10,20), offset (0.5,0), size.y 2 gives x 9.5
    /// and y 20 − (1 + 0) − 1 = 18.
    /// </summary>
    void SetHoverText(Entity entity)
    {
        if (entity is EoSEntity)
        {
            var eos = (EoSEntity)entity;
            var text = eos.GetHoverText();
            if (text != null)
            {
                var pos = eos.pos;
                pos.x -= eos.offset.x;
                pos.y -= eos.size.y * 0.5f + eos.offset.y;
                pos.y--;
                SetHoverText(text, pos, UnityEngine.Color.white);
            }
        }
    }

    /// <summary>
    /// Anchors at the placeable's middle and moves down half its required height, e.g. Middle.y 5
    /// and requiredArea.y 4 give y 3.
    /// </summary>
    void SetHoverText(Placeable placeable)
    {
        var text = placeable.GetHoverText();

        if (text != null)
        {
            var pos = placeable.Middle;
            pos.y -= placeable.data.requiredArea.y / 2f;

            SetHoverText(text, pos, UnityEngine.Color.white);
        }
    }

    /// <summary>
    /// Creates the sprite only when none exists; an existing sprite is only moved, so its text and
    /// colour change only through the other overloads.
    /// </summary>
    void SetHoverText(string text, Vector2 position, UnityEngine.Color color)
    {
        spriteWorld = player.EOSWorld;

        if (hoverTextSprite == null)
        {
            hoverTextSprite = EGame.i.getLocalPlayer().EOSWorld.spriteTextManager.CreateText(text, position,
                color, -1f, SpriteTextType.Static, SpriteTextFont.Medium, SpriteTextAlignment.Middle);
        }
        else
        {
            hoverTextSprite.position = position;
        }
    }

    /// <summary>
    /// Does nothing when no sprite exists.
    /// </summary>
    void SetHoverText(string text)
    {
        if (hoverTextSprite != null)
        {
            hoverTextSprite.text = text;
        }
    }

    void SetHoverTextColor(UnityEngine.Color color)
    {
        if (hoverTextSprite != null)
        {
            hoverTextSprite.color = color;
        }
    }
    public void Update()
    {
        // Without a world the previous selection and sprite are left as they are.
        if (player.EOSWorld == null)
        {
            return;
        }

        if (spriteWorld != null && player.EOSWorld != spriteWorld)
        {
            ClearSelection();
            
            selectedEntity = null;
            selectedPlaceable = null;
        }

        // Casting truncates toward zero, so a target x of 3.7 selects tile column 3.
        int x = (int)player.GetTargetPosition().x;
        int y = (int)player.GetTargetPosition().y;
        {
            bool hasEntity = player.EOSWorld.getEntitiesAtPoint(player.GetTargetPosition(),
                player, ref entities, false) != 0;

            // Hidden placeables are treated as if the tile were empty.
            bool hasPlaceable = player.EOSWorld.GetPlaceable(x, y) != null && !player.EOSWorld.GetPlaceable(x,y).Hidden;
            bool formation = player.EOSWorld.GetForeground(x, y) == TerrainType.Formation;
            // A formation foreground counts as a placeable target even when the tile itself holds
            // none; it is resolved through formationManager below.
            if (formation && !hasPlaceable)
            {
                hasPlaceable = true;
            }
            if (hasEntity)
            {
                // The text is rebuilt only when switching away from a placeable, to a different
                // entity, or into another world; otherwise Draw keeps it in place.
                if (selectedPlaceable != null || selectedEntity != entities[0] || player.EOSWorld != spriteWorld)
                {
                    ClearSelection();
                    SetHoverText(entities[0]);


                }

                selectedEntity = entities[0];
            }
            else if (hasPlaceable)
            {
                Placeable placeable = null;
                if (formation)
                {
                    // A formation tile points at its placeable's anchor point; with no tile,
                    // placeable stays null and no text is shown.
                    var tile = player.EOSWorld.formationManager.GetFormationTile(x, y);
                    if(tile !=null)
                    {
                        placeable = player.EOSWorld.GetPlaceable(tile.placeablePoint.x, tile.placeablePoint.y);
                    }
                }
                else
                {
                    placeable = player.EOSWorld.GetPlaceable(x, y);

                }
                if (placeable != null)
                {
                    if (selectedPlaceable != placeable || player.EOSWorld != spriteWorld)
                    {
                        ClearSelection();

                        SetHoverText(placeable);
                    }

                    var canInteractWith = true;
                    if (placeable.CanActivate())
                    {
                        // Squared distance below 25 means closer than 5 units; an offset of (3,4)
                        // gives exactly 25 and counts as out of range.
                        canInteractWith = ((player.pos - player.GetTargetPosition()).sqrMagnitude < 25);

                        var hoverText = placeable.GetHoverText();

                        if (hoverText != null)
                        {
                            if (canInteractWith)
                            {
                                // Rewrites the sprite's text on every update, so a change in the
                                // placeable's hover text appears without rebuilding the sprite.
                                SetHoverText(hoverText);
                            }
                            else
                            {
                                SetHoverText("Out of Range: ");
                            }
                        }

                        SetHoverTextColor(canInteractWith ? 
                            UnityEngine.Color.white :
                            XKCDColors.Grey);
                    }
                    
                }

                // Stored even when null, e.g. a formation foreground with no formation tile.
                selectedPlaceable = placeable;
            }
            else
            {
                // Nothing under the target removes the sprite and both selections.
                ClearSelection();
            }
        }
    }

    public void Draw()
    {
        // Repositions only; the entity's current hover text is not written back into an existing
        // sprite.
        if (selectedEntity != null && hoverTextSprite != null)
        {
            SetHoverText(selectedEntity);
        }
    }
}
