/*
 * Deploys one or more deployables described by the action's custom data. It resolves the
 * "deployGUID" string to DeployableData and requires every meta stat listed on the action. It then
 * drains the energy cost and, when not running as a client, spawns the entities just below the
 * owner, facing the way the owner faces.
 */
using UnityEngine;

[FactoryAttribute("Actions", "DeployAction")]
public class DeployAction : Action
{

    public override bool OnActivate()
    {
        string toDeploy = string.Empty;
        actionData.customData.getString("deployGUID", out toDeploy, string.Empty);
        if(toDeploy == string.Empty) {
            return false;
        }
        DeployableData data = EGame.i.getDatabase().getTangible<DeployableData>(toDeploy);
        if(data == null) {
            return false;
        }
        Debug.Log("Metastat length " + actionData.metaStats.Length);
        // One missing meta stat is enough to abort, and it happens before any energy is drained,
        // with a warning banner.
        for(int i = 0; i < actionData.metaStats.Length; i++) {
            if (owner.Container.HasMetaStat(actionData.metaStats[i]) == false) {
                BannerTextUIAPI.AddWarningBannerText("You lack the required Special item");
                return false;
            }
        }
        int spawnNum = 1;
        actionData.customData.getInt("spawnNumber",out spawnNum, 1);
        int energyRequired = 0;
        actionData.customData.getInt("energyRequired",out energyRequired, 0);
        // Energy is drained on clients too, but only the non-client side creates entities; both
        // sides then return true.
        if(owner.energy >= energyRequired) {
            owner.drainEnergy(energyRequired, owner);
            Vector2 spawnPoint = owner.pos;
            spawnPoint.y -= 1.75f; // top of the pole.
            if (gc.net.IsClient == false) {
                for (int i = 0; i < spawnNum; i++) {
                    Deployable deploy = EGame.i.getDeployableFactory().Create(data, owner.currentWorld, spawnPoint.x, spawnPoint.y);
                    if (deploy == null) {
                        return false;
                    }
                    deploy.deployVector.x = owner.Flipped ? -1 : 1;
                    deploy.deployer = owner;
                    // The offset grows with i, so three spawns land at y, y and y-0.1 relative to
                    // the pole top.
                    spawnPoint.y -= (i/ 10.0f);
                }
            }
            return true; 
        }
        return false;
    }
}
