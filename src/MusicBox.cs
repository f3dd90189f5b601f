/*
 * Holds a placeable with thirteen looping note sound slots and thirteen note names read from the
 * placeable's custom data. OnPlaced pulls the names and tooltips. StartSound plays a named sound
 * in a loop at the placeable's middle and stores the instance in the slot passed by ref.
 * SoundClean stops and nulls Note fields before a save and whenever removal is checked. The same
 * file also holds MySolver, an A* grid solver that scores both the heuristic and the step cost
 * with Manhattan distance.
 */
using System;
using UnityEngine;

[Factory("Placeables", "MusicBox")]
public class MusicBox : PlaceableScript
{
    SoundInstance Note1;
    SoundInstance Note2;
    SoundInstance Note3;
    SoundInstance Note4;
    SoundInstance Note5;
    SoundInstance Note6;
    SoundInstance Note7;
    SoundInstance Note8;
    SoundInstance Note9;
    SoundInstance Note10;
    SoundInstance Note11;
    SoundInstance Note12;
    SoundInstance Note13;

    string _Note1;
    string _Note2;
    string _Note3;
    string _Note4;
    string _Note5;
    string _Note6;
    string _Note7;
    string _Note8;
    string _Note9;
    string _Note10;
    string _Note11;
    string _Note12;
    string _Note13;

    public override void OnInit()
    {

    }

    public override void OnPlaced(PlayerEntity placer)
    {
        // Note names are read only when the box is placed, while tooltips are also refreshed when
        // the world becomes ready.
        TangablePull();
    }

    public override void OnWorldReady()
    {
        SetToolTips();
    }

    public void TangablePull()
    {
        // Each MusicboxNote key is read into its own _Note field, with that field's current value
        // also passed as the last argument.
        placeable.data.customData.getString("MusicboxNote1",out _Note1, _Note1);
        placeable.data.customData.getString("MusicboxNote2", out _Note2,  _Note2);
        placeable.data.customData.getString("MusicboxNote3", out _Note3, _Note3);
        placeable.data.customData.getString("MusicboxNote4", out _Note4, _Note4);
        placeable.data.customData.getString("MusicboxNote5", out _Note5, _Note5);
        placeable.data.customData.getString("MusicboxNote6", out _Note6, _Note6);
        placeable.data.customData.getString("MusicboxNote7", out _Note7, _Note7);
        placeable.data.customData.getString("MusicboxNote8", out _Note8, _Note8);
        placeable.data.customData.getString("MusicboxNote9", out _Note9, _Note9);
        placeable.data.customData.getString("MusicboxNote10", out _Note10, _Note10);
        placeable.data.customData.getString("MusicboxNote11", out _Note11, _Note11);
        placeable.data.customData.getString("MusicboxNote12", out _Note12, _Note12);
        placeable.data.customData.getString("MusicboxNote13", out _Note13, _Note13);
        SetToolTips();
    }

    public void SetToolTips()
    {
        String tooltip = null;
        // All thirteen keys are read into the one local tooltip, each call also passing its
        // current value. The local is not used after the last read.
        placeable.data.customData.getString("MusicboxXNote1", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote2", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote3", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote4", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote5", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote6", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote7", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote8", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote9", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote10", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote11", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote12", out tooltip, tooltip);
        placeable.data.customData.getString("MusicboxXNote13", out tooltip, tooltip);
    }


    public void StartSound(string theSound, ref SoundInstance MyNote)
    {
        // The sound is looked up by name in the game database.
        SoundData FX = EGame.i.getDatabase().getTangible<SoundData>(theSound);
        // The new instance is written back through the ref, so the caller's Note field holds it
        // for SoundClean to stop later.
        MyNote = gc.system.sound.Play(FX, placeable.Middle);
        MyNote.Position =placeable.Middle;
        // Looping keeps the note playing until SoundClean calls Stop on it.
        MyNote.loop = true;
    }

    public override void OnUpdate()
    {
        
    }

    public override void OnPreSave()
    {
        // Playing notes are stopped and their fields nulled before the base save runs.
        SoundClean();
        base.OnPreSave();
    }

    public override bool CanRemove(PlayerEntity remover)
    {
        // Sounds are stopped before the base class decides, so they stop even when removal is
        // refused.
        SoundClean();
        return base.CanRemove(remover);
    }

    public void SoundClean()
    {
        if (Note1 != null) { Note1.Stop(); Note1 = null; }
        if (Note2 != null) { Note2.Stop(); Note2 = null; }
        if (Note3 != null) { Note3.Stop(); Note3 = null; }
        if (Note4 != null) { Note4.Stop(); Note4 = null; }
        if (Note5 != null) { Note5.Stop(); Note5 = null; }
        if (Note6 != null) { Note6.Stop(); Note6 = null; }
        if (Note7 != null) { Note7.Stop(); Note7 = null; }
        if (Note8 != null) { Note8.Stop(); Note8 = null; }
        if (Note9 != null) { Note9.Stop(); Note9 = null; }
        if (Note10 != null) { Note10.Stop(); Note10 = null; }
        if (Note11 != null) { Note11.Stop(); Note11 = null; }
        if (Note12 != null) { Note12.Stop(); Note12 = null; }
    }
}

/// <summary>
/// Use the A* pathfinding algorithm to find a path between two points. This is a Spatial version, that
/// uses a 2D grid to determine a path.
/// </summary>
public class MySolver<TPathNode, TUserContext> : SettlersEngine.SpatialAStar<TPathNode, TUserContext>
    where TPathNode : SettlersEngine.IPathNode<TUserContext>
{
    public MySolver(TPathNode[,] inGrid)
        : base(inGrid)
    { }

    /// <summary>
    /// Manhattan Distance
    /// </summary>
    protected override double Heuristic(PathNode inStart, PathNode inEnd)
    {
        // From (3,4) to (6,0) this gives 3 + 4 = 7.
        return Math.Abs(inStart.X - inEnd.X) + Math.Abs(inStart.Y - inEnd.Y);
    }

    protected override double NeighborDistance(PathNode inStart, PathNode inEnd)
    {
        // Step cost reuses the heuristic, so an orthogonal neighbour costs 1 and a diagonal one
        // costs 2.
        return Heuristic(inStart, inEnd);
    }
}
