/*
 * Parses a tool's JSON definition into fields and applies a built-in default when a read for an
 * optional key fails. It also builds inventory icons for tools that have no fixed icon. The
 * TangibleData helpers return a boolean, so a default can be set after a failed read. For icons,
 * the tool's group is looked up by partGroup, and frame and grip sprites are picked with a
 * generator seeded by the item's serial id, so the same serial id yields the same picture.
 */
using System;
using UnityEngine;
using LitJson;

[FactoryAttribute("Tangibles", "tool")]
public class ToolData : SpritedData {
    public string partGroup;
    public Vector2 partRange;
    public string ShotStart;
    public string ShotEnd = string.Empty;
    public float hitKnockback = 15;

    public AmmoType ammoType;
    public DamageType damageType;
    public string muzzlePath;
    public Vector2 muzzleFrameSize;
    public int[] muzzleFrames;

    public Vector2 toolOffset;
    public Vector2 toolMuzzle;
    public Vector2 toolPivot;
    public Vector2 toolEjector;

    public float aoeKnockback;
    public float KnockBack;
    public float projectileLife;
    public int energyCostPerShot;

    public float emitLight;
    public float radiusLight = 8.0f;

    public string beamFX = string.Empty;
    public string laserFX = string.Empty;
    public string[] theStartShots;

    public string reloadStartSound;
    public string reloadLoopSound;
    public string reloadEndSound;

    public float machinGunEffect;
    public float coneAngle;
    public int shotsPerFire;

    public string[] requiredMetaStats;

    public float recoilDistance;

    public bool hideAmmo;
    public bool hideCrosshairs;

    public ToolData(JsonData json) : base(json) {
        TangibleData.getString(rootJson, "PART_GROUP", out this.partGroup);
        TangibleData.getString(rootJson, "SHOT_END", out this.ShotEnd);
        TangibleData.getFloat(rootJson, "PROJECTILE_LIFE", out this.projectileLife);
        TangibleData.getFloat(rootJson, "KNOCKBACK", out this.KnockBack);

        // get lights stats
        if (!TangibleData.getFloat(rootJson, "LIGHT_ON", out this.emitLight)) 
        { this.emitLight = 0.0f; }
        // An out parameter is always written by the helper, so the initializer value of 8 has to
        // be restored explicitly when the read fails.
        if (!TangibleData.getFloat(rootJson, "LIGHT_RANGE", out this.radiusLight)) 
        { this.radiusLight = 8; }

        TangibleData.getInt(rootJson, "ENERGY_COST", out this.energyCostPerShot);


        // SHOT_START is read only when it is an array; otherwise theStartShots stays null.
        // Elements are copied in order, so three entries give a three-element array.
        if (rootJson.Contains("SHOT_START") && rootJson["SHOT_START"].IsArray) {
            JsonData StartShotsJson = rootJson["SHOT_START"];
            this.theStartShots = new string[StartShotsJson.Count];
            for (int i = 0; i < StartShotsJson.Count; i++) {
                TangibleData.getString(StartShotsJson, i, out this.theStartShots[i]);
            }
        }

        
        // As with the light range, the initializer value of 15 is lost through the out parameter
        // and is set again on failure.
        if (!TangibleData.getFloat(rootJson, "HIT_KNOCKBACK", out hitKnockback)) {
            hitKnockback = 15;
        }
        TangibleData.getFloat(rootJson, "AOE_KNOCKBACK", out aoeKnockback);

        // Offset, muzzle, ejector and pivot fall back to fixed positions when absent.
        // ToolBonusEffect.OnEquip copies offset, muzzle and pivot to the renderer.
        if (!TangibleData.getVector2(rootJson, "POSITION", out toolOffset)) {
            toolOffset = new Vector2(-0.2f, -0.8f);
        }
        if (!TangibleData.getVector2(rootJson, "MUZZLE", out this.toolMuzzle)) {
            toolMuzzle = new Vector2(1.3f, 0.1f);
        }
        if (!TangibleData.getVector2(rootJson, "EJECTOR", out this.toolEjector)) {
            toolEjector = new Vector2(0.7f, 0.1f);
        }
        if (!TangibleData.getVector2(rootJson, "PIVOT", out this.toolPivot)) {
            toolPivot = new Vector2(-0.1f, -0.4f);
        }

        // Each bound of PART_RANGE is accepted as an integer or a double; a bound of any other
        // type leaves that component at 0. For example, min 2 and max 4.5 give (2, 4.5).
        if (json.Contains("PART_RANGE")) {
            if (json["PART_RANGE"]["min"].IsInt) {
                this.partRange.x = (int)json["PART_RANGE"]["min"];
            } else if (json["PART_RANGE"]["min"].IsDouble) {
                this.partRange.x = (float)(double)json["PART_RANGE"]["min"];
            }
            if (json["PART_RANGE"]["max"].IsInt) {
                this.partRange.y = (int)json["PART_RANGE"]["max"];
            } else if (json["PART_RANGE"]["max"].IsDouble) {
                this.partRange.y = (float)(double)json["PART_RANGE"]["max"];
            }
        }

        // The enum fields fall back to Bullet and Kinetic when the read fails.
        if (!TangibleData.getEnum<AmmoType>(json, "AMMO_TYPE", out ammoType)) {
            ammoType = AmmoType.Bullet;
        }

        if (!TangibleData.getEnum<DamageType>(json, "DAMAGE", out damageType)) {
            damageType = DamageType.Kinetic;
        }

        TangibleData.getFloat(json, "MACHINE_GUN_EFFECT", out this.machinGunEffect);

        TangibleData.getInt(json, "SHOTS_PER_FIRE", out this.shotsPerFire);
        TangibleData.getFloat(json, "CONE_ANGLE", out this.coneAngle);


        TangibleData.getFloat(json, "RECOIL_DISTANCE", out this.recoilDistance);

        if (!TangibleData.getString(json, "BEAM_FX", out beamFX)) {
            beamFX = "lasertriggered";
        }

        TangibleData.getString(json, "LASER_FX", out laserFX);

        TangibleData.getBoolean(json, "HIDE_AMMO", out hideAmmo);
        TangibleData.getBoolean(json, "HIDE_CROSSHAIRS", out hideCrosshairs);

        // Reload start and end sounds fall back to stock UI sounds; the loop sound falls back to
        // empty.
        if (!TangibleData.getString(json, "RELOAD_START_SOUND", out reloadStartSound)) {
            reloadStartSound = "CommonSounds/sfx_ui_unmenu_3";
        }
        if (!TangibleData.getString(json, "RELOAD_LOOP_SOUND", out reloadLoopSound)) {
            reloadLoopSound = string.Empty;
        }
        if (!TangibleData.getString(json, "RELOAD_END_SOUND", out reloadEndSound)) {
            reloadEndSound = "CommonSounds/sfx_ui_unmenu_1";
        }


        // A MUZZLE object supplies a custom flash: frame size, sprite path and frame indices.
        // Without a FRAMES array, muzzleFrames stays null even if a path is set. Without a MUZZLE
        // key, a four-frame 32 by 32 default is used.
        if (json.Contains("MUZZLE")) {
            JsonData muzzle = json["MUZZLE"];
            Vector2 size = Vector2.zero;
            string path = string.Empty;
            int[] frames = null;

            TangibleData.getVector2(muzzle, "FRAME_SIZE", out size);
            TangibleData.getString(muzzle, "PATH", out path);

            if (muzzle.Contains("FRAMES") && muzzle["FRAMES"].IsArray) {
                frames = new int[muzzle["FRAMES"].Count];
                for (int i = 0; i < muzzle["FRAMES"].Count; i++) {
                    frames[i] = (int)muzzle["FRAMES"][i];
                }
            }

            this.muzzleFrames = frames;
            this.muzzlePath = path;
            this.muzzleFrameSize = size;
        } else {
            this.muzzlePath = "Tangibles/Effects_Particles/spr_muzzle_flash";
            this.muzzleFrames = new int[] { 0, 1, 2, 3 };
            this.muzzleFrameSize = new Vector2(32, 32);
        }

        // requiredMetaStats is filled only when the key holds an array; otherwise it remains null.
        if (rootJson.Contains("REQUIRED_META_STATS") && rootJson["REQUIRED_META_STATS"].IsArray) {
            JsonData reqStats = rootJson["REQUIRED_META_STATS"];
            requiredMetaStats = new string[reqStats.Count];
            for (int i = 0; i < reqStats.Count; i++) {
                TangibleData.getString(reqStats, i, out requiredMetaStats[i]);
            }
        }
    }

    /// <summary>
    /// Uses the base icon when getTangibleData returns null, when the data names an explicit icon,
    /// or when the tool has no part group.
    /// </summary>
    protected override ItemIconInfo _GetItemIconInfo(Item item) {
        ToolData data = (ToolData)item.getTangibleData();
        if(data != null) {
            if(data.icon != string.Empty || data.partGroup == string.Empty) {
                return base._GetItemIconInfo(item);
            }

            ToolGroupData groupData = EGame.i.getDatabase().getTangible<ToolGroupData>(data.partGroup);

            string path = "Tangibles/Items/" + groupData.tag;

            int serial; // we match icon to serial id... serial id's are unique items, so this gets a unique icon!
            item.customData.get<int>("SERIALID", out serial);

            // The upper bound of Next is exclusive. With frames = 4 the frame suffix is 1, 2 or 3,
            // and with sets = 3 each of the six grip suffixes is 1 or 2.
            System.Random r = new System.Random(serial);
            string[] iconSet = new string[7];
            iconSet[0] = path + "_frame_" + r.Next(1, groupData.frames);
            iconSet[1] = path + "_grip_" + r.Next(1, groupData.sets) + "_01";
            iconSet[2] = path + "_grip_" + r.Next(1, groupData.sets) + "_02";
            iconSet[3] = path + "_grip_" + r.Next(1, groupData.sets) + "_03";
            iconSet[4] = path + "_grip_" + r.Next(1, groupData.sets) + "_04";
            iconSet[5] = path + "_grip_" + r.Next(1, groupData.sets) + "_05";
            iconSet[6] = path + "_grip_" + r.Next(1, groupData.sets) + "_06";

            // Colour channels become HSV fractions; for example, r = 255 gives hue 1.0 and g = 51
            // gives saturation 0.2.
            return new ItemIconInfo() {
                name = item.Name,
                icons = iconSet,
                width = 32, height = 16,
                top = 8,
                hue = item.color.r / 255.0f, sat = item.color.g / 255.0f, val = item.color.b / 255.0f
            };
        } else {
            return base._GetItemIconInfo(item);
        }
    }

}
