/*
 * Status effect on a player that adds its flat addAttributes once per stack and, every two
 * seconds, a percentage bonus on top. StatUpdate works out the bonus for each attribute from the
 * stack count and the attribute's value minus this effect's earlier bonus. appliedBonus records
 * what is currently on the player, so each pass applies only the difference and OnRemoved can take
 * all of it back.
 */
using UnityEngine;

[Factory("StatusEffects", "PercentageBuff")]
public class PercentageBuff : StatusEffect {
    private Point[] EffectData;

    PlayerAttributes attrBuffer;
    enum main {
        Current,
        Max,
        Recast
    }
    /// <summary>
    /// Defaults to Current, the only branch of StatUpdate that changes stats.
    /// </summary>
    main theUpdate;
    private Timer StatChecks = new Timer(2.0); // every 2 seconds
    /// <summary>
    /// One entry per attribute index 0 to 48, holding the percentage bonus this effect has added.
    /// </summary>
    private float[] appliedBonus = new float[49];

    public PercentageBuff() {

    }

    protected override void OnStackAdded() {
        PlayerEntity player = (PlayerEntity)owner;
        StatusEffectData statusData = data;

        // The percentage pass runs before this stack's flat values are added, so they only count
        // in the base from the next timed pass.
        StatUpdate(player);
        player.Stats.attributes.Add(statusData.addAttributes);
    }

    protected override void OnStackRemoved() {
        PlayerEntity player = (PlayerEntity)owner;
        StatusEffectData statusData = data;
        player.Stats.attributes.Subtract(statusData.addAttributes);
    }

    protected override void OnReady() {
        PlayerEntity player = (PlayerEntity)owner;
        StatusEffectData statusData = data;
        player.Stats.attributes.Add(statusData.addAttributes);
    }

    protected override void OnUpdate() {
        if (StatChecks.expired()) {
            StatUpdate((PlayerEntity)owner);
            StatChecks.reset();
        }
        base.OnUpdate();
    }

    protected override void OnRemoved() {
        // Takes back the flat values once per remaining stack, then each non-zero percentage
        // bonus.
        for (int i = 0; i < Stacks; i++) {
            PlayerEntity player = (PlayerEntity)owner;
            StatusEffectData statusData = data;
            player.Stats.attributes.Subtract(statusData.addAttributes);
        }
        for (byte i = 0; i < 49; i++) {
            if (appliedBonus[i] == 0) continue;
            ((PlayerEntity)owner).Stats.attributes[(PlayerAttribute)i] -= appliedBonus[i];
            appliedBonus[i] = 0;
        }
    }

    protected void StatUpdate(PlayerEntity thisPlayer) {
        switch (theUpdate) {
            case main.Recast:
                break;
            // UPDATE CURRENT STATS
            case main.Current:
                {
                    StatusEffectData thisData = data;

                    PlayerAttributes attr = thisPlayer.Stats.attributes;
                    attrBuffer = attr;
                    float StatBufferFill = 0;

                    for (byte i = 0; i < 49; i++) {
                        StatBufferFill = 0;
                        // The root JSON value only decides whether attribute i takes part; the
                        // percentage itself comes from addAttributes.
                        TangibleData.getFloat(thisData.rootJson, PlayerAttributes.attributeTags[i], out StatBufferFill);
                        if (StatBufferFill != 0) {
                            float dataAttribute = thisData.addAttributes[(PlayerAttribute)i];
                            // Bonus = percent × stacks / 100 × (current value minus this effect's
                            // previous bonus). For example, with percent 10, 2 stacks, value 150
                            // and no earlier bonus, the bonus is 30 and the value becomes 180. On
                            // the next pass the base is 180 - 30 = 150, so the bonus stays 30 and
                            // nothing more is added.
                            dataAttribute = dataAttribute * Stacks / 100f * (thisPlayer.Stats.attributes[(PlayerAttribute)i] - appliedBonus[i]);
                            thisPlayer.Stats.attributes[((PlayerAttribute)i)] += dataAttribute - appliedBonus[i];
                            appliedBonus[i] = dataAttribute;
                        } else {
                            continue;
                        }
                    }
                }
                break;
            //UPDATE MAX STATS:
            case main.Max:
                break;
        }
    }

    /// <summary>
    /// Point array kept in customData under "Stat".
    /// </summary>
    public Point[] Stat {
        get {
            Point[] dataB = null;
            customData.get<Point[]>("Stat", out dataB);
            return dataB;
        }
        set {
            customData.set("Stat", value);
        }
    }
}
