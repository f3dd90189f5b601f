using UnityEngine;

[Factory("Creatures", "MachineGunPenguin")]
public class MachineGunPenguin : BaseCreature
{
    public Timer fireTimer = new Timer(0.1);
    public Timer sprayTime = new Timer(1.5);
    public Timer fireCoolDown = new Timer(3d);
    public float enemyAngle;

    private ProjectileData projectileData;

    public override void BaseCreature_OnInit()
    {
        scriptedEntity.useNaviator = true;
        targetFactionID = 1;

        string projectileGUID;
        scriptedEntity.data.customData.getString("projectile", out projectileGUID, "Ammos/GreenPlasmaEnergy");
        projectileData = EGame.i.getDatabase().getTangible<ProjectileData>(projectileGUID);

        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.ignoreGravity = true;
        scriptedEntity.nav.maxSpeed = 5;

        if (!gc.net.IsClient)
            FSM.ChangeState(MachineGunPenguinWander.i);
    }

    /// <summary>
    /// One shot of the spray, towards enemyAngle (degrees from straight down, as the attack state measures it) give or take a few degrees
    /// </summary>
    public void Fire()
    {
        float angle = (enemyAngle + rand.Range(-8f, 8f)) * Mathf.Deg2Rad;

        ProjectileConfig config = new ProjectileConfig
        {
            position = scriptedEntity.pos + scriptedEntity.size / 2f,
            muzzleForward = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)),
            fireSpeed = 30f,
            maxLifeTime = 2f,
            brightness = 0.5f,
            lightRadius = 3f,
            target = MostHated as Entity
        };

        FireProjectile(projectileData, config);
    }
}
