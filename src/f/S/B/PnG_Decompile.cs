/*
 * Reverses a keyed byte transform in place. Decode walks the buffer once and XORs each byte with
 * three values: the salt from seed[1], the previous input byte plus 3, and a key byte from a
 * linear congruential generator seeded from seed[0], seed[2] and the buffer length. Each step uses
 * the byte that was in the buffer before it was overwritten. So each output depends on the input
 * just before it, and bytes must be processed in order from the start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace f.S.B
{
    internal static class StringDecoder
    {
        /// <summary>
        /// Overwrites buffer and returns the same array rather than a copy. seed needs at least
        /// three bytes, since indexes 0 to 2 are read. An empty buffer skips the loop and comes
        /// back unchanged.
        /// </summary>
        public static byte[] Decode(byte[] seed, byte[] buffer)
        {
            byte salt = seed[1];
            int length = buffer.Length;
            // Addition binds tighter than ^, so this is (length + 11) ^ (salt + 7), truncated to a
            // byte. For length 5 and salt 2 it gives 16 ^ 9 = 25. It is the chaining byte for
            // index 0 and also feeds the generator state below.
            byte previous = (byte)(length + 11 ^ salt + 7);
            // seed[0] and seed[2] supply the low 16 bits, and the chaining byte shifted left by 3
            // is added. With seed[0] = 1, seed[2] = 2 and previous = 25, the state is 513 + 200 =
            // 713.
            uint state = (seed[0] | (uint)seed[2] << 8) + ((uint)previous << 3);
            ushort bits = 0;

            for (int index = 0; index < length; index++)
            {
                // The generator advances once per pair of bytes. Even indexes refresh 16 bits, and
                // the odd index after each uses the remaining high byte.
                if ((index & 1) == 0)
                {
                    // Linear congruential step. uint arithmetic wraps modulo 2^32 in the default
                    // unchecked context, and only the upper 16 bits are kept as key material.
                    state = state * 214013u + 2531011u;
                    bits = (ushort)(state >> 16);
                }

                // Takes the low byte, and the shift leaves the high byte for the next index. For
                // bits = 0xABCD, index 0 gets 0xCD and index 1 gets 0xAB.
                byte keyByte = (byte)bits;
                bits >>= 8;

                byte original = buffer[index];
                // The operands promote to int, so this is original ^ salt ^ (previous + 3) ^
                // keyByte, and the cast keeps the low 8 bits. previous + 3 can reach 258 before
                // the cast, but the extra bit is dropped.
                buffer[index] = (byte)(original ^ salt ^ previous + 3 ^ keyByte);
                // The chaining byte is the stored value at this index, not the result just
                // written.
                previous = original;
            }

            return buffer;
        }
    }
}

// Tool
// AcceleratedClipFeed.cs
[SingletonSet("ToolComponents", "AcceleratedClipFeed")]
public class AcceleratedClipFeed : ToolComponent
{
    /// <summary>
    /// Returns a fresh empty array on each read, so the list is always empty.
    /// </summary>
    public override string[] BlackList
    {
        get
        {
            return new string[]
            {
            };
        }
    }

    public override string GetName(int rank) { return f.S.A.jn(-1639521742); }

    public override string GetDescription(int rank) { return f.S.A.jn(-1639521770) + rank + f.S.A.jn(-1639521784); }

    public override void OnUnequipped(ToolComponentData data)
    {
        float rank;

        // Ranks below 30 are raised to 30, so the fire-rate change is at least 30 in size: rank 12
        // gives -30 and rank 45 gives -45.
        if (data.rank < 30f)
        {
            rank = 30f;
        }
        else
        {
            rank = data.rank;
        }

        PlayerEntity owner = (PlayerEntity)data.owner;
        PlayerAttributes playerAttributes = new PlayerAttributes();

        // The modifier is stored negated. OnEquipped builds the identical value and adds it, so
        // the two hooks cancel only while data.rank is unchanged between equip and unequip.
        playerAttributes[PlayerAttribute.FireRateModifier] = -rank;
        owner.Stats.attributes.Subtract(playerAttributes);

        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        float rank;

        if (data.rank < 30f)
        {
            rank = 30f;
        }
        else
        {
            rank = data.rank;
        }

        PlayerEntity owner = (PlayerEntity)data.owner;
        PlayerAttributes playerAttributes = new PlayerAttributes();

        // Uses the same clamp and sign as OnUnequipped, added instead of subtracted.
        playerAttributes[PlayerAttribute.FireRateModifier] = -rank;
        owner.Stats.attributes.Add(playerAttributes);

        base.OnEquipped(data);
    }
}

// Tangibles
// ActionData.cs
[Factory("Tangibles", "action")]
public class ActionData : TangibleData
{
    public ActionType actionType;
    public float cooldown;
    public int energyCost;
    public string activateSound;

    /// <summary>
    /// Fields are read through the base class helpers. cooldown falls back to -1 and energyCost to
    /// 0 when their getters return false. actionType and activateSound keep whatever those helpers
    /// produce for a missing key.
    /// </summary>
    public ActionData(LitJson.JsonData data) : base(data)
    {
        getEnum(data, f.S.A.jn(-1639521680), out this.actionType);

        if (!getFloat(data, f.S.A.jn(-1639521695), out this.cooldown))
        {
            this.cooldown = -1f;
        }

        if (!getInt(data, f.S.A.jn(-1639521712), out this.energyCost))
        {
            this.energyCost = 0;
        }

        getString(data, f.S.A.jn(-1639521727), out this.activateSound);
    }
}

// Tool
// ActionSet.cs
public class ActionSet
{
    /// <summary>
    /// One slot per action index. SetAction, GetAction, Trigger, Update and OwnerDamaged index it
    /// directly, so an index outside the array throws.
    /// </summary>
    private Action[] actions;

    public int Length
    {
        get { return 4; }
    }

    // Constructor
    public ActionSet()
    {
        // Length is 4, so the array has 5 slots and valid indexes are 0 to 4.
        this.actions = new Action[Length + 1];
    }

    /// <summary>
    /// Raised for slot changes and for every event an equipped action reports through OnActionCall.
    /// </summary>
    public event OnActionEvent onActionEvent;

    /// <summary>
    /// Replacing a slot unequips the old action first, then wires and equips the new one. Passing
    /// null clears the slot and still raises ActionChange, with a null action.
    /// </summary>
    public void SetAction(int index, Action action)
    {
        // Remove old action
        if (this.actions[index] != null)
        {
            this.actions[index].Unequip();
        }

        this.actions[index] = action;

        // Add new action
        if (this.actions[index] != null)
        {
            // Assigned rather than added, so an action reports only to the set it was last placed
            // in.
            this.actions[index].onActionEvent = new OnActionEvent(this.OnActionCall);
            this.actions[index].Equip();
        }

        if (this.onActionEvent != null)
        {
            this.onActionEvent(index, action, ActionEvent.ActionChange);
        }
    }

    /// <summary>
    /// Forwards an action's own events unchanged to this set's listeners.
    /// </summary>
    private void OnActionCall(int index, Action action, ActionEvent evt)
    {
        if (this.onActionEvent != null)
        {
            this.onActionEvent(index, action, evt);
        }
    }

    public Action GetAction(int index)
    {
        return this.actions[index];
    }

    /// <summary>
    /// Sends a kit notification before triggering: on the server through the owner's playerLink,
    /// otherwise through KitUIAPI. An empty slot does nothing.
    /// </summary>
    public void Trigger(int index)
    {
        if (this.actions[index] != null)
        {
            // The readiness check gates only the notification. The Trigger call at the end runs
            // for every non-empty slot.
            if (actions[index].getActionData().actionType == ActionType.Activate && this.actions[index].IsReady())
            {
                if (gc.net.IsServer)
                {
                    if (this.actions[index].GetOwner() != null)
                    {
                        this.actions[index].GetOwner().playerLink.UpdateKit(ActionEvent.ActionActivated, index, 0f, null);
                    }
                }
                else
                {
                    KitUIAPI.onKitUpdated(ActionEvent.ActionActivated, index, 0f, Item.ItemEmpty);
                }
            }

            if (this.actions[index].getActionData().actionType == ActionType.Toggle)
            {
                // Activated is read before Trigger runs, so the notification describes the change
                // about to happen: an inactive action reports ToggleOn and an active one
                // ToggleOff.
                if (!this.actions[index].Activated)
                {
                    if (gc.net.IsServer)
                    {
                        if (this.actions[index].GetOwner() != null)
                        {
                            this.actions[index].GetOwner().playerLink.UpdateKit(ActionEvent.ActionToggleOn, index, 0f, null);
                        }
                    }
                    else
                    {
                        KitUIAPI.onKitUpdated(ActionEvent.ActionToggleOn, index, 0f, Item.ItemEmpty);
                    }
                }
                else if (gc.net.IsServer)
                {
                    if (this.actions[index].GetOwner() != null)
                    {
                        this.actions[index].GetOwner().playerLink.UpdateKit(ActionEvent.ActionToggleOff, index, 0f, null);
                    }
                }
                else
                {
                    KitUIAPI.onKitUpdated(ActionEvent.ActionToggleOff, index, 0f, Item.ItemEmpty);
                }
            }

            this.actions[index].Trigger();
        }
    }

    /// <summary>
    /// Only actions whose Activated flag is set receive Update calls.
    /// </summary>
    public void Update(int index)
    {
        if (this.actions[index] != null && this.actions[index].Activated)
        {
            this.actions[index].Update();
        }
    }

    /// <summary>
    /// Lets the action in the slot change the incoming damage. An empty slot passes amount through
    /// unchanged.
    /// </summary>
    public int OwnerDamaged(int index, int amount)
    {
        if (this.actions[index] != null)
        {
            return this.actions[index].OnOwnerDamaged(amount);
        }

        return amount;
    }
}

// Rifts
// AddQuestRift.cs
[Factory("Rifts", "AddQuest")]
public class AddQuestRift : RiftBehaviour
{
    /// <summary>
    /// The rift point, copied once in OnCreate and used as the center of the range search.
    /// </summary>
    private Vector2 centerV2;

    /// <summary>
    /// The player search runs only on an update tick where this timer has also expired, so searches
    /// are spaced by at least its interval.
    /// </summary>
    private Timer playerSearchTimer = new Timer(5.0);
    private Timer updateTimer = new Timer(1.0);

    /// <summary>
    /// Default countdown, which OnCreate may overwrite from custom data.
    /// </summary>
    private float timeLeft = 120f;
    private string questGUID = string.Empty;
    /// <summary>
    /// Players this rift has already given the quest to. Later searches skip them.
    /// </summary>
    private List<PlayerEntity> activePlayers = new List<PlayerEntity>();

    /// <summary>
    /// Clients stop after the display and position setup. The server picks a quest from the
    /// configured loot table and removes the rift if the table name is empty, the table is missing,
    /// or it yields no GUID.
    /// </summary>
    public override void OnCreate()
    {
        Debug.Log(f.S.A.jn(-1639521603) + rift.riftData.guid);

        rift.lockTiles = false;
        rift.ShowCircle = false;

        centerV2.x = rift.Point.x;
        centerV2.y = rift.Point.y;

        // Client file
        if (gc.net.IsClient)
        {
            return;
        }

        string questLootTable = string.Empty;
        rift.riftData.customData.getString(f.S.A.jn(-1639521636), out questLootTable, string.Empty);

        if (questLootTable == string.Empty)
        {
            rift.Remove(false);
            return;
        }

        LootTableData questLootTableData = EGame.i.getDatabase().getTangible<LootTableData>(questLootTable);

        if (questLootTableData == null)
        {
            Debug.Log(f.S.A.jn(-1639521651) + questLootTable);
            rift.Remove(false);
            return;
        }

        questGUID = questLootTableData.GetRandomGUID();

        if (questGUID == null || questGUID == string.Empty)
        {
            Debug.Log(f.S.A.jn(-1639521574));
            rift.Remove(false);
            return;
        }

        // The third argument, 30 * 4 = 120, matches the field's initial value.
        rift.riftData.customData.getFloat(f.S.A.jn(-1639521519), out timeLeft, 30 * 4);

        rift.SetTimeLeft(timeLeft);

        rift.winOnTimeOut = false;
    }

    public override void OnRemove()
    {
        base.OnRemove();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Client file
        if (gc.net.IsClient)
        {
            return;
        }

        // Server-side work is throttled. Calls return here until updateTimer expires, and it is
        // reset before the search check.
        if (!updateTimer.expired())
        {
            return;
        }

        updateTimer.reset();

        if (playerSearchTimer.expired())
        {
            playerSearchTimer.reset();

            // Fixed buffer of 16 entries. The loop reads only the count that getEntitiesInRange
            // returns.
            Entity[] entityArray = new Entity[16];

            int num = rift.world.getEntitiesInRange(centerV2, rift.Range, null, ref entityArray);

            for (int i = 0; i < num; i++)
            {
                // Entity type ID 2 is treated as a player before the cast, the same check AirBurst
                // makes.
                if (entityArray[i].entityTypeID == 2)
                {
                    PlayerEntity player = (PlayerEntity)entityArray[i];

                    if (activePlayers.Contains(player))
                    {
                        continue;
                    }

                    Quest quest = player.Stats.quests.GetActiveQuest(questGUID);

                    // The quest is added only when it is not already active. A player who already
                    // had it is not recorded in activePlayers, so that player is checked again on
                    // later searches.
                    if (quest == null)
                    {
                        player.Stats.quests.AddQuest(questGUID, 0);
                        activePlayers.Add(player);
                    }
                }
            }
        }
    }
}

// Tool
// AdminTool.cs
[Factory("Tools", "AdminTool")]
public class AdminTool : Tool
{
    /// <summary>
    /// (0, 0) marks that no box is being dragged. Any other value is the tile where the drag
    /// started.
    /// </summary>
    private Point squareStart = new Point(0, 0);

    /// <summary>
    /// Right trigger state from the previous OnUpdate, so the trigger acts only on the press edge.
    /// </summary>
    private bool wasRightTrigger;
    private AnimationEffect targetFX;
    private Image placeableAreaOverlay;

    // Constructor
    public AdminTool()
    {
    }

    /// <summary>
    /// ignoreTerrain is set for any owner. The visuals, target marker and overlay image are created
    /// only for the local player.
    /// </summary>
    public override void OnEquip()
    {
        this.owner.ignoreTerrain = true;

        if (this.owner == EGame.i.getLocalPlayer())
        {
            EGame.i.showPlaceableArea = true;
            ((PlayerEntity)this.owner).SFX.ToggleEffect(PlayerEffect.Admin, true);

            this.toolRenderer.clear();

            this.targetFX = new AnimationEffect(0f, 0f, f.S.A.jn(-1639521536), 64, 64, 0.1f, new int[1], false);
            this.targetFX.transformFlip = false;
            this.targetFX.transformSpace = false;

            this.placeableAreaOverlay = new Image(f.S.A.jn(-1639521428));
            this.placeableAreaOverlay.color = new Color(0.7f, 1f, 1f, 1f);

            this.owner.effects.addEffect(EffectDepth.Last, this.targetFX);
        }
    }

    public override void OnUnequip()
    {
        this.owner.ignoreTerrain = false;

        // Mirrors OnEquip. The target effect is flagged done and dropped, so a later equip creates
        // a new one.
        if (this.owner == EGame.i.getLocalPlayer())
        {
            EGame.i.showPlaceableArea = false;
            ((PlayerEntity)this.owner).SFX.ToggleEffect(PlayerEffect.Admin, false);

            this.toolRenderer.clear();

            if (targetFX != null)
            {
                this.targetFX.done = true;
                this.targetFX = null;
            }
        }
    }

    public override void OnDraw()
    {
        base.OnDraw();

        // Box preview
        if (this.squareStart.x != 0 || this.squareStart.y != 0)
        {
            // Draw box
            Point currentPoint;
            currentPoint = new Point((int)this.owner.GetTargetPosition().x, (int)this.owner.GetTargetPosition().y);

            int x = this.squareStart.x;
            int y = this.squareStart.y;
            int x2 = currentPoint.x;
            int y2 = currentPoint.y;

            // Corners are sorted and the upper bounds made exclusive, so both end tiles are
            // covered. Start (5, 3) with the cursor at (2, 4) gives x 2 to 6 and y 3 to 5, drawing
            // 4 by 2 = 8 tiles.
            if (x2 < x)
            {
                int temp = x;
                x = x2;
                x2 = temp;
            }

            x2++;

            if (y2 < y)
            {
                int temp = y;
                y = y2;
                y2 = temp;
            }

            y2++;

            // Full opacity while Shift is held, half otherwise.
            this.placeableAreaOverlay.color.a = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 1f : 0.5f;
            // Every tile of the box is drawn as a quad between a single GL.Begin and GL.End pair.
            GL.Begin(GL.QUADS);

            for (int drawX = x; drawX < x2; drawX++)
            {
                for (int drawY = y; drawY < y2; drawY++)
                {
                    this.placeableAreaOverlay.draw(drawX, drawY, 0, 0, 1f);
                }
            }

            GL.End();
        }
    }

    /// <summary>
    /// Input is handled only for the local player, with a world present and the mouse outside the
    /// UI. On these early returns the right trigger state is not recorded either.
    /// </summary>
    public override void OnUpdate()
    {
        // Only local player updates
        if (this.owner != EGame.i.getLocalPlayer())
        {
            return;
        }

        if (this.owner.EOSWorld == null)
        {
            return;
        }

        if (UIManager.IsMouseInUI())
        {
            return;
        }

        if (Input.GetMouseButton(0))
        {
            // Init
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                Point mouse = new Point((int)this.owner.GetTargetPosition().x, (int)this.owner.GetTargetPosition().y);

                // The start corner is captured once and kept while the button is held, until
                // release.
                if (this.squareStart.x == 0 && this.squareStart.y == 0)
                {
                    this.squareStart = mouse;
                }
            }
        }

        // Releasing the left button ends the box whether or not Shift is still held.
        if (Input.GetMouseButtonUp(0))
        {
            // On release, clear the box
            if (this.squareStart.x != 0 || this.squareStart.y != 0)
            {
                this.squareStart = new Point(0, 0);
            }
        }

        // F5 to F8 use GetKey, so every OnUpdate while a key is held applies another 10 points at
        // the cursor tile. The four keys give tile damage, tile repair, placeable damage or
        // placeable repair.
        if (Input.GetKey(KeyCode.F5))
        {
            Point mouse = new Point((int)this.owner.GetTargetPosition().x, (int)this.owner.GetTargetPosition().y);

            this.owner.EOSWorld.DoDamageTile(true, TileDamageType.Blast, false, 10, mouse.x, mouse.y, true, true);
        }

        if (Input.GetKey(KeyCode.F6))
        {
            Point mouse = new Point((int)this.owner.GetTargetPosition().x, (int)this.owner.GetTargetPosition().y);

            this.owner.EOSWorld.DoRepairTile(10, mouse.x, mouse.y, true);
        }

        if (Input.GetKey(KeyCode.F7))
        {
            Point mouse = new Point((int)this.owner.GetTargetPosition().x, (int)this.owner.GetTargetPosition().y);
            Placeable p = this.owner.EOSWorld.placeableLayer.GetPlaceable(mouse);

            if (p != null)
            {
                p.receiveDamage(DamageType.True, 10, this.owner, true);
            }
        }

        if (Input.GetKey(KeyCode.F8))
        {
            Point mouse = new Point((int)this.owner.GetTargetPosition().x, (int)this.owner.GetTargetPosition().y);
            Placeable p = this.owner.EOSWorld.placeableLayer.GetPlaceable(mouse);

            if (p != null)
            {
                p.receiveRepair(10, this.owner, true);
            }
        }

        // Acts only on the update where the trigger goes from up to down, moving the target marker
        // to the middle of the placeable under the cursor.
        if (this.owner.RightTriggerDown && !this.wasRightTrigger)
        {
            // Find placeable under the mouse
            Point mouse = new Point((int)this.owner.GetTargetPosition().x, (int)this.owner.GetTargetPosition().y);
            Placeable p = this.owner.EOSWorld.placeableLayer.GetPlaceable(mouse);

            if (p != null)
            {
                if (this.targetFX != null)
                {
                    this.targetFX.pos = p.Middle;
                }
            }
        }

        this.wasRightTrigger = this.owner.RightTriggerDown;
    }
}

// Tool
// AdrenalModulater.cs
[SingletonSet("ToolComponents", "AdrenalModulater")]
public class AdrenalModulater : ToolComponent
{
    public override string[] BlackList
    {
        get
        {
            return new string[]
            {
            };
        }
    }

    public override string GetName(int rank) { return f.S.A.jn(-1639521470); }

    /// <summary>
    /// Shows the same truncated value the equip hooks apply.
    /// </summary>
    public override string GetDescription(int rank) { return f.S.A.jn(-1639521350) + (int)(rank * 1.35f); }

    public override void OnUnequipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;
        PlayerAttributes playerAttributes = new PlayerAttributes();

        // Rank 10 gives (int)13.5 = 13. Subtract here and Add in OnEquipped use the same
        // expression, so they cancel while the rank is unchanged.
        playerAttributes[PlayerAttribute.Speed] = (int)(data.rank * 1.35f);
        owner.Stats.attributes.Subtract(playerAttributes);

        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;
        PlayerAttributes playerAttributes = new PlayerAttributes();

        playerAttributes[PlayerAttribute.Speed] = (int)(data.rank * 1.35f);
        owner.Stats.attributes.Add(playerAttributes);
    }
}

// Tool
// AdvDebug.cs
public class AdvDebug : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static Log writes through it, so Log needs Awake to have run first.
    /// </summary>
    private static AdvDebug i;

    /// <summary>
    /// Holds the most recent 30 messages in memory, oldest first.
    /// </summary>
    public static LinkedList<string> logs = new LinkedList<string>();

    private void Awake()
    {
        // Extends the ApplicationData path from the field initializer with appFolder. The
        // directory is created when it does not exist yet.
        this.appDataPath += f.S.A.jn(-1639521387) + this.appFolder + f.S.A.jn(-1639521387);

        if (!System.IO.Directory.Exists(this.appDataPath))
        {
            System.IO.Directory.CreateDirectory(this.appDataPath);
        }

        // The file name includes the current time formatted by DateTime.ToString. File.CreateText
        // overwrites any existing file with the same name.
        this.filePath = this.appDataPath + f.S.A.jn(-1639521387) + this.logFileName + System.DateTime.Now.ToString(f.S.A.jn(-1639521379)) + f.S.A.jn(-1639521289);
        // BinaryWriter.Write(string) writes each string with a length prefix ahead of its UTF-8
        // bytes, not as plain text lines.
        this.logStream = new System.IO.BinaryWriter(System.IO.File.CreateText(this.filePath).BaseStream);

        this.logStream.Write(f.S.A.jn(-1639521286));

        AdvDebug.i = this;
        // Keeps the logger alive across scene loads.
        UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
    }

    public static void Log(string condition)
    {
        // Adding a 31st entry removes the oldest, so Count stays at 30 or less.
        logs.AddLast(condition);

        if (logs.Count > 30)
        {
            logs.RemoveFirst();
        }

        i.logStream.Write(condition);
    }

    private void OnApplicationQuit()
    {
        // Closing the writer flushes buffered output to the file.
        this.logStream.Close();
    }

    #region DECODED

    public string logFileName;
    public string appFolder;

    private string filePath;
    private System.IO.BinaryWriter logStream;
    private string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    #endregion DECODED
}

// Tool
// AirBurst.cs
[Factory("Tools", "AirBurst")]
public class AirBurst : ComponentBasedTool
{
    /// <summary>
    /// Read from custom data on equip and given to each projectile as its nearEntityRange.
    /// </summary>
    private float proximityFuse;
    /// <summary>
    /// Number of child projectiles spawned when a parent projectile dies. Zero or less spawns none.
    /// </summary>
    private int numChildren;
    private string childGUID = string.Empty;

    public override void OnEquip()
    {
        base.OnEquip();

        this.projectileLifeTime = 0.5f;

        // A knockback of exactly 0 in the data falls back to 10.
        if (this.data.KnockBack != 0f)
        {
            this.KnockBack = this.data.KnockBack;
        }
        else
        {
            this.KnockBack = 10f;
        }

        this.proximityFuse = this.data.GetCustomFloat(f.S.A.jn(-1639521321));
        this.numChildren = this.data.GetCustomInt(f.S.A.jn(-1639521341));
        this.childGUID = this.data.GetCustomString(f.S.A.jn(-1639522255));

        // A missing or zero velocity becomes 30.
        projectileVelocity = this.data.GetCustomInt(f.S.A.jn(-1639522261));
        if (projectileVelocity == 0) { projectileVelocity = 30; }

        projectileConfig.areaRange = 7;
        projectileConfig.lightBrightness = 1f;
        projectileConfig.lightRadius = 8f;
        projectileConfig.destoryOnTerrainCollide = true;
        projectileConfig.showAreaBlast = true;
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        // isFiring is read right after CheckAmmoEnergy, and firing stops here while it is false.
        this.CheckAmmoEnergy(muzzlePosition);

        if (!this.isFiring)
        {
            return;
        }

        this.PlayStartSound();

        this.toolRenderer.Fire();

        // Local Projectile
        if (this.owner != null && EGame.i.getLocalPlayer() == this.owner)
        {
            Vector2 pos = muzzlePosition;
            bool visible = true;
            // If the space from a point pulled back by muzzle.x to one step ahead is not clear,
            // the shot starts from the pulled-back point and is marked not visible.
            if (!this.IsWeaponAreaClear(muzzlePosition - (muzzleForward * this.toolRenderer.muzzle.x), muzzlePosition + muzzleForward))
            {
                pos = muzzlePosition - (muzzleForward * this.toolRenderer.muzzle.x);
                visible = false;
            }

            // Direct and area damage come from separate GetDamageRange calls, so they can differ.
            this.projectileConfig.healthDamageAmount = this.GetDamageRange((int)this.stats.damage, (int)this.stats.damageRange, true);
            this.projectileConfig.areaHealthDamage = this.GetDamageRange((int)this.stats.damage, (int)this.stats.damageRange, true);
            this.FireSpecial(pos, muzzleForward, visible, null);

            if (gc.net.IsClient)
            {
                if (owner.entityTypeID == 2)
                {
                    ((PlayerEntity)owner).Network.FireSpecialWeapon(pos, muzzleForward, visible, null);
                }
            }
        }
    }

    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
        Vector2 pos = muzzlePosition;
        Vector2 vel = muzzleForward;
        // A hidden shot passes 0.5 to CreateProjectile and a visible one passes 0.
        float life = visible ? 0f : 0.5f;

        nProjectile p = this.CreateProjectile(pos, vel, life);
        p.nearEntityRange = this.proximityFuse;
        p.minBouceVelocity = 0.05f;
        p.bounciness = 0.55f;
    }

    protected override void OnProjectileKilled(nProjectile projectile)
    {
        base.OnProjectileKilled(projectile);

        // Children carry customInt 1, so a dying child never spawns more children.
        if (projectile.customInt > 0)
        {
            return;
        }

        if (this.numChildren > 0)
        {
            Vector2 pos = projectile.pos;
            // The starting direction is straight up with length 0.5. Each child rotates it by 360
            // / numChildren degrees before use, so even the first child is one step round.
            Vector2 vel = new Vector2(0f, 0.5f);

            ProjectileData data = EGame.i.getDatabase().getTangible<ProjectileData>(this.childGUID);
            // Missing child data ends the handler with no children spawned.
            if (data == null) return;

            nProjectileConfiguration config = new nProjectileConfiguration();
            config.spriteSheet = data.sprite;
            config.animFrames = data.animFrames;
            config.damageType = defaultDamageType;
            config.healthDamageAmount = this.GetDefaultDamage();
            config.size = data.colliderSize;
            config.knockBackStrength = this.data.hitKnockback;
            config.lightBrightness = 1f;
            config.lightRadius = 3f;
            config.inhertOwnerVelocity = false;

            for (int i = 0; i < this.numChildren; i++)
            {
                // With 4 children the step is 90 degrees, and (0, 0.5) becomes (-0.5, 0), then (0,
                // -0.5), (0.5, 0) and (0, 0.5). At velocity 30, each child launches at speed 15.
                vel = (Vector2)(Quaternion.Euler(0f, 0f, 360f / this.numChildren) * (Vector3)vel);
                // Each child gets its own damage roll, replacing the GetDefaultDamage value set
                // above.
                config.healthDamageAmount = this.GetDamageRange((int)this.stats.damage, (int)this.stats.damageRange, true);

                nProjectile np = nProjectile.CreateProjectile(pos, vel * this.projectileVelocity, data.maxLife, owner, config, this.owner.EOSWorld);
                np.factionID = this.owner.factionID;
                np.customInt = 1;
                np.onProjectileEvent += this.OnProjectileEvent;
                np.placeableCollides = CollisionType.B;
                np.gravityFactor = 1f;
            }
        }
    }
}

// Tool
// AlternateCore.cs
[SingletonSet("ToolComponents", "AlternateCore")]
public class AlternateCore : ToolComponent
{
    public override string[] BlackList
    {
        get
        {
            return new string[]
            {
            };
        }
    }

    public override string GetName(int rank) { return f.S.A.jn(-1639522304); }

    public override string GetDescription(int rank) { return f.S.A.jn(-1639522179) + (int)(rank * 1.35f); }

    public override void OnUnequipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;
        PlayerAttributes playerAttributes = new PlayerAttributes();

        // Rank 20 changes max energy by (int)27.0 = 27. OnEquipped adds the same expression, so
        // the two cancel while the rank stays the same.
        playerAttributes[PlayerAttribute.MaxEnergy] = (int)(data.rank * 1.35f);
        owner.Stats.attributes.Subtract(playerAttributes);

        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;
        PlayerAttributes playerAttributes = new PlayerAttributes();

        playerAttributes[PlayerAttribute.MaxEnergy] = (int)(data.rank * 1.35f);
        owner.Stats.attributes.Add(playerAttributes);
    }
}

// Tool
// AlternateLifeSupport.cs
[SingletonSet("ToolComponents", "AlternateLifeSupport")]
public class AlternateLifeSupport : ToolComponent
{
    public override string[] BlackList
    {
        get
        {
            return new string[]
            {
            };
        }
    }

    public override string GetName(int rank) { return f.S.A.jn(-1639522223); }

    public override string GetDescription(int rank) { return f.S.A.jn(-1639522126) + (int)(rank * 1.35f); }

    public override void OnUnequipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;
        PlayerAttributes playerAttributes = new PlayerAttributes();

        playerAttributes[PlayerAttribute.ExposureRank] = (int)(data.rank * 1.35f);
        owner.Stats.attributes.Subtract(playerAttributes);

        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data)
    {
        PlayerEntity owner = (PlayerEntity)data.owner;
        PlayerAttributes playerAttributes = new PlayerAttributes();

        // For rank 7 the change is (int)9.45 = 9. The Add here is matched by the Subtract in
        // OnUnequipped.
        playerAttributes[PlayerAttribute.ExposureRank] = (int)(data.rank * 1.35f);
        owner.Stats.attributes.Add(playerAttributes);
    }
}

// Tangibles
// AlternateWorldData.cs
[Factory("Tangibles", "world")]
public class AlternateWorldData : TangibleData
{
    public bool allowPowergridView;
    public bool allowPlaceableRemove;
    public bool allowPlaceablePlacement;
    public bool allowTileRemove;
    public bool allowTilePlacement;
    public bool allowDropItems;
    public bool allowDeleteItems;

    public string background;

    public string music;
    public string ambience;

    public int exposureRank;
    public Int32 skyBrightness;
    public float gravityModifier;

    public bool allowJetpacks;
    public bool allowPIOS;
    public string associatedQuest;

    /// <summary>
    /// Only some keys have fallbacks when their getter returns false. allowDeleteItems and
    /// allowJetpacks become true, allowPIOS false, skyBrightness 150 and gravityModifier 30. The
    /// other fields keep what the helpers leave.
    /// </summary>
    public AlternateWorldData(LitJson.JsonData json) : base(json)
    {
        getBoolean(json, f.S.A.jn(-1639522155), out this.allowPowergridView);
        getBoolean(json, f.S.A.jn(-1639522166), out this.allowPlaceableRemove);
        getBoolean(json, f.S.A.jn(-1639522079), out this.allowPlaceablePlacement);
        getBoolean(json, f.S.A.jn(-1639522109), out this.allowTileRemove);
        getBoolean(json, f.S.A.jn(-1639521987), out this.allowTilePlacement);
        getBoolean(json, f.S.A.jn(-1639522030), out this.allowDropItems);

        if (!getBoolean(json, f.S.A.jn(-1639522033), out this.allowDeleteItems))
        {
            this.allowDeleteItems = true;
        }

        getString(json, f.S.A.jn(-1639521946), out this.background);

        getString(json, f.S.A.jn(-1639521961), out this.music);
        getString(json, f.S.A.jn(-1639521957), out this.ambience);

        getInt(json, f.S.A.jn(-1639521974), out this.exposureRank);

        if (!getInt(json, f.S.A.jn(-1639521863), out this.skyBrightness))
        {
            this.skyBrightness = 150;
        }

        if (!getFloat(json, f.S.A.jn(-1639521899), out this.gravityModifier))
        {
            this.gravityModifier = 30f;
        }

        if (!getBoolean(json, f.S.A.jn(-1639521905), out this.allowJetpacks))
        {
            this.allowJetpacks = true;
        }

        if (!getBoolean(json, f.S.A.jn(-1639521797), out this.allowPIOS))
        {
            this.allowPIOS = false;
        }

        getString(json, f.S.A.jn(-1639521813), out this.associatedQuest);
    }
}

// World
// AlternateWorldGenerator.cs
public class AlternateWorldGenerator : WorldGenerator
{
    protected override EdgeDynamicWorldSettings GetWorldSettings()
    {
        return new EdgeAlternateWorldSettings();
    }

    /// <summary>
    /// Base defaults for subclasses: no collapse time here and a null spawner list.
    /// </summary>
    public virtual float TimeTillCollapse()
    {
        return 0f;
    }

    public virtual List<string> getSpawners()
    {
        return null;
    }

    /// <summary>
    /// userData must be an object[] with the world at index 0 and the destination string at index
    /// 1. Any other shape throws on the casts.
    /// </summary>
    public void createExitPortal(object userData, int x, int y)
    {
        object[] data = (object[])userData;
        EdgeDynamicWorld world = (EdgeDynamicWorld)data[0];
        string destination = (string)data[1];

        Placeable portal = this.AddPlaceable(f.S.A.jn(-1639521851), new Point(x, y), true);
        portal.customData.add(f.S.A.jn(-1639520710), destination);

        // The overworld gets code 0. Any other world is cast to EdgeAlternateWorld, so it must be
        // one. savedWorld is tested first, so a saved world gets 2 even if static, a static
        // unsaved world gets 1, and one that is neither gets 3.
        if (world == EGame.i.getOverworld())
        {
            // If this a new world return it to the overworld
            portal.customData.set(f.S.A.jn(-1639520723), (byte)0);
        }
        else
        {
            EdgeAlternateWorld ed = (EdgeAlternateWorld)world;
            if (ed.savedWorld)
            {
                portal.customData.set(f.S.A.jn(-1639520723), (byte)2);
            }
            else if (!ed.savedWorld && !ed.staticWorld)
            {
                portal.customData.set(f.S.A.jn(-1639520723), (byte)3);
            }
            else if (ed.staticWorld)
            {
                portal.customData.set(f.S.A.jn(-1639520723), (byte)1);
            }
        }

        // The overworld and alternate worlds set this key to different values. A world of any
        // other type leaves it unset.
        if (world == EGame.i.getOverworld())
        {
            portal.customData.set(f.S.A.jn(-1639520742), f.S.A.jn(-1639520757));
        }
        else if (world is EdgeAlternateWorld)
        {
            string name = ((EdgeAlternateWorld)world).systemName;
            Debug.Log(f.S.A.jn(-1639520645) + name);
            portal.customData.set(f.S.A.jn(-1639520742), name);
        }

        portal.customData.set(f.S.A.jn(-1639520682), f.S.A.jn(-1639520697));
    }

    public virtual bool getIsSavedWorld()
    {
        return false;
    }
}
