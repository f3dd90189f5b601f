/*
 * An entity whose behaviour is handed to an IPawnMaster: each overridden hook (fixed update,
 * update, draw, kill, check, murder and damage) calls the master before the base entity.
 * CreatePawn looks up PawnData, spawns entity type 12 in the master's world with a PawnSettings,
 * and then sets the name, data and master on the result. LoadSettings takes the PawnData from a
 * PawnSettings and builds the sprite, animations, collision, size and stats from it.
 */
using LitJson;
using UnityEngine;

public class Pawn : Entity {
    private IPawnMaster master;
    private PawnData data;
    private string uniqueName = string.Empty;

    public Pawn(World world, float x, float y, EntitySettings settings)
    : base(world, x, y, settings) {
        // Faction 2 and type 12; 12 is also the type that CreatePawn asks the world to spawn.
        factionID = 2;
        entityTypeID = 12;
    }

    public string UniqueName {
        get { return uniqueName; }
    }

    public static Pawn CreatePawn(IPawnMaster master, string pawnGUID, Vector2 position, string uniqueName) {
        PawnData pawnData = EGame.i.getDatabase().getTangible<PawnData>(pawnGUID);
        // For an unknown GUID nothing is spawned and null is returned.
        if (pawnData == null) {
            return null;
        }
        EdgeDynamicWorld world = master.GetPawnMasterWorld();
        Pawn newPawn = (Pawn)world.spawnEntity(12, position.x, position.y, new PawnSettings {
            pawnData = pawnData,
        });
        // The name, data and master are set only after spawnEntity returns.
        newPawn.uniqueName = uniqueName;
        newPawn.data = pawnData;
        newPawn.master = master;
        return newPawn;
    }

    public override void LoadSettings(EntitySettings settings) {
        base.LoadSettings(settings);
        mask = CollisionType.B;
        PawnSettings pawnSettings = (PawnSettings)settings;
        PawnData data = pawnSettings.pawnData;
        // The sprite path is Sprites/player/ plus the data's sprite, cut into frames of
        // pixelPerFrame width and height with fractions truncated.
        animSheet = new AnimationSheet("Sprites/player/" + data.sprite, (int)data.pixelPerFrame.x, (int)data.pixelPerFrame.y, "Default");

        if (data.standable) {
            collides = Collides.Fixed;
        }

        if (data.animations != null) {
            foreach (AnimationData animData in data.animations.Values) {
                animData.path = animSheet.path;
                Animation anim = new Animation(animData);
                // For a duplicate animation name, the first animation is kept and an error is
                // logged; the later one is skipped.
                if (anims.ContainsKey(animData.info.name)) {
                    Debug.LogError("Animation with same name already exist, overwriting: " + animData.info.name + " in " + data.guid);
                    continue;
                }

                anims.Add(animData.info.name, anim);
            }
            if (anims.ContainsKey("default")) {
                currentAnim = anims["default"];
            }
        }

        size = data.size;
        offset = data.offset;

        // Size and offset are also written back into the settings object that was passed in.
        settings.size = data.size;
        settings.offset = data.offset;

        maxHealth = data.Health;
        health = maxHealth;
        // Zero health in the data becomes 1 of 1, so the pawn does not start with zero health.
        if (health == 0) {
            health = 1;
            maxHealth = 1;
        }
        maxEnergy = data.Energy;
        energy = maxEnergy;
    }

    public void OnMasterKilled() {
        kill();
    }

    public override void fixedUpdate() {
        master.OnPawnFixedUpdate(this);
        base.fixedUpdate();
    }

    public override void update() {
        master.OnPawnUpdate(this);
        base.update();
    }

    public override void draw() {
        master.OnPawnDraw(this);
        base.draw();
    }

    public override void kill() {
        master.OnPawnKilled(this);
        base.kill();
    }

    public override void check(Entity other) {
        master.OnPawnCheck(this, other);
        base.check(other);
    }

    public override void murdered(Entity murderer) {
        master.OnPawnMurdered(this, murderer);
        base.murdered(murderer);
    }

    public override void _receiveDamage(DamageType damageType, int amount, Entity from) {
        // The master returns the amount that goes on to the base, so it can change the damage
        // taken.
        int newAmount = master.OnPawnDamaged(this, amount);
        base._receiveDamage(damageType, newAmount, from);
    }
}
