/*
 * Defines the equippable pack. Pack is a base class whose owner and PackData are set through init
 * after construction; its equip, activation, draw, update and visual hooks do nothing unless a
 * subclass overrides them. PackData reads a pack's action, thrust, fuel setting, sounds and effect
 * animation from JSON, falling back to built-in defaults. It points its itemDefine at PackDefine,
 * an empty ArmorDefine registered under that name.
 */
using UnityEngine;


public class Pack
{
    protected PlayerEntity owner;
    protected PackData packData;

    public bool active;
	

    public Pack( ){

    }

    /// <summary>
    /// Prevents constructors being spawned outside of the factory
    /// </summary>
    public void init( PlayerEntity owner, PackData packData )
    {
        // The constructor takes no arguments, so owner and packData stay null until init is
        // called, and subclass hooks that use them rely on that order.
        this.owner = owner;
        this.packData = packData;
    }

    public virtual void OnEquip()
    {
    }

    public virtual void OnUnequip()
    {
    }

    public virtual void OnActivate()
    {
    }

    public virtual void OnDeactivate()
    {
    }

    public virtual void OnDraw()
    {
    }

    public virtual void OnUpdate()
    {
    }

    public virtual void StopJetPackSounds()
    {
    }
    
    public virtual void SetVisualPackEffect( AnimationData animData )
    {
    }


    public virtual void ResetVisualPackEffect()
    {

    }
}

[Factory("Tangibles", "pack")]
public class PackData : ArmorData
{
    public string actionGUID;

    public int FuelInefficacy = 3;
    public float ThrustPower = -10f;

    public AnimationData packAnimation;
    private string packEffect;
    private AnimationInfo packAnimInfo;

    public string startSound = string.Empty;
    public string loopSound = string.Empty;
    public string endSound = string.Empty;

    /// <summary>
    /// Missing keys fall back to the field initializer values for fuel and thrust, and to named
    /// sounds for the three sound slots.
    /// </summary>
    public PackData( LitJson.JsonData json )
        :base( json )
    {
        getString( json, "action", out actionGUID );
        getString( json, "packEffect", out packEffect );
        getAnimation( json, "packEffectAnim", out packAnimInfo );
        
        if( !getInt( json, "fuelEfficiency", out FuelInefficacy ) )
        {
            FuelInefficacy = 3;
        }
        
        if( !getFloat( json, "thrustPower", out ThrustPower ) )
        {
            ThrustPower = -10f;
        }

        if (!getString(json, "startSound", out startSound))
        {
            startSound = "none";
        }

        if (!getString(json, "loopSound", out loopSound))
        {
            loopSound = "JetPack6";
        }

        if (!getString(json, "endSound", out endSound))
        {
            endSound = "silence";
        }

        // The effect animation always uses a 3 by 2 frame grid; only its path and timing info come
        // from JSON.
        packAnimation = new AnimationData
        {
            path = packEffect,
            animFrames = new Vector2( 3, 2 ),
            info = packAnimInfo
        }; 

        // Must match the name PackDefine is registered under.
        itemDefine = "PackDefine";
    }
}

[SingletonSet("ItemDefines", "PackDefine")]
public class PackDefine : ArmorDefine
{
    public PackDefine() 
        : base()
    {

    }
}
