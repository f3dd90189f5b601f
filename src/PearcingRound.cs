/*
 * Tool component whose projectiles keep going through extra targets. OnUpdateProjectile seeds a
 * pearceCount of 0 in each projectile's custom data. On each hit, OnProjectileCheck raises the
 * count and clears the tool's projectileCheckKill until the count reaches (int)(rank*1.35), then
 * sets the flag.
 */
using UnityEngine;

[SingletonSet("ToolComponents", "PearcingRound")]
public class PearcingRound : ToolComponent {

    public PearcingRound() {
    }

    public override string[] BlackList {
        get {
            return new string[0];
        }
    }

    public override string GetName(int rank) {
        return "Pearcing Round";
    }

    public override string GetDescription(int rank) {
        // For example, rank 3 gives (int)4.05 = 4 extra enemies, and rank 1 gives 1.
        return "Projectiles will pass through "+(int)(rank*1.35f)+" extra enemies before disappearing.";
    }

    public override void OnUnequipped(ToolComponentData data) {
        base.OnUnequipped(data);
    }

    public override void OnEquipped(ToolComponentData data) {
        // Power equals the rank, and the sound is empty.
        ComponentPower = (int)(1 * data.rank);
        ComponentSound = "";
    }

    public override void OnProjectileCheck(ToolComponentData data, nProjectile projectile, Entity check) {
        int pearceCount = 0;
        var maxPearceCount = (int)(data.rank*1.35f);
        // With no counter yet, the flag is left as it stands. Example with rank 2, so a maximum of
        // 2: hits with the counter at 0 and 1 raise it and clear the flag, and the third hit finds
        // 2 and sets the flag.
        if(projectile.customData.contains("pearceCount")) {
            projectile.customData.get<int>("pearceCount", out pearceCount);
            if (pearceCount < maxPearceCount) {
                pearceCount++;
                projectile.customData.set("pearceCount", pearceCount);
                data.tool.projectileCheckKill = false;
            }
            else {
                data.tool.projectileCheckKill = true;
            }
        }
        base.OnProjectileCheck(data, projectile, check);
    }

    public override void OnUpdateProjectile(ToolComponentData data, nProjectile projectile) {
        int n_customPearceCount = 0;
        if (!projectile.customData.contains("pearceCount")) {
            projectile.customData.add("pearceCount", n_customPearceCount);
        }
        base.OnUpdateProjectile(data, projectile);
    }
}
