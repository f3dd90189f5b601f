/*
 * Base class for tool components. Every projectile, equip, update, draw and mouse hook is an empty
 * virtual method, so a subclass overrides only the events it handles. Each hook receives a
 * ToolComponentData with the rank, tool and owner. The getters expose the power and sound values a
 * subclass assigns to the protected fields.
 */
using UnityEngine;

public class ToolComponent {
    /// <summary>
    /// The direct and area-of-effect powers stay 0, and their sounds stay empty, unless a subclass
    /// sets them.
    /// </summary>
    protected int ComponentPower = 0;
    protected int AoEComponentPower = 0;
    protected string ComponentSound = string.Empty;
    protected string AoEComponentSound = string.Empty;

    public ToolComponent() { }

    /// <summary>
    /// Empty by default; a new array is returned on each read.
    /// </summary>
    public virtual string[] BlackList {
        get { return new string[0]; }
    }

    /// <summary>
    /// The base version ignores rank and returns a placeholder.
    /// </summary>
    public virtual string GetName(int rank) {
        return "Unknown";
    }

    public virtual string GetDescription(int rank) {
        return "Unknown component. How ?";
    }

    public virtual void OnProjectileCheck(ToolComponentData data, nProjectile projectile, Entity check) { }
    public virtual void OnCollideTerrain(ToolComponentData data, nProjectile projectile, TraceResult result) { }
    public virtual void OnDamageTarget(ToolComponentData data, nProjectile projectile, Entity target) { }
    public virtual void OnUpdateProjectile(ToolComponentData data, nProjectile projectile) { }
    public virtual void OnProjectileKilled(ToolComponentData data, nProjectile projectile) { }
    public virtual void OnEquipped(ToolComponentData data) { }
    public virtual void OnUnequipped(ToolComponentData data) { }
    public virtual void OnUpdate(ToolComponentData data, Vector2 mousePosition) { }
    public virtual void Draw(ToolComponentData data) { }
    public virtual void OnMouseDown(ToolComponentData data, Vector2 mousePosition) { }
    public virtual void OnMouseHeld(ToolComponentData data, Vector2 mousePosition) { }
    public virtual void OnMouseUp(ToolComponentData data, Vector2 mousePosition) { }

    public int getComponentEffectPower() {
        return ComponentPower;
    }

    public string getComponentSound() {
        return ComponentSound;
    }

    public int getAoEComponentEffectPower() {
        return AoEComponentPower;
    }

    public string getAoEComponentSound() {
        return AoEComponentSound;
    }
}
