using UnityEngine;
using System.IO;

public class StatusEffect
{
    protected StatusEffect() { }
    protected CustomData customData = new CustomData();
    private int stacks = 1;
    public int Stacks { get { return stacks; } }
    protected EoSEntity owner;
    public StatusEffectData data;
    private string effectName = string.Empty;
    public float LifeTime { get { return lifeTimeRemaining; } set { lifeTimeRemaining = value; this.owner.statusEffects.FireEvent(StatusEffectUpdateEvent.Update, this); }  }
    private float lifeTimeRemaining;
    public string EffectName { get { return effectName; } }

    /// <summary>
    /// /This is fired ONLY when a effect attempts to add another one of itself to the modds
    /// this is used by for example increasing a counter.
    /// </summary>
    public void AddStack()
    {
        stacks++;
        if (stacks >= 1 )
            lifeTimeRemaining = data.lifeTime;
        OnStackAdded();
    }

    public void RemoveStack()
    {
        stacks--;
        if (stacks >= 1 )
            lifeTimeRemaining = data.lifeTime;
        OnStackRemoved();
    }

    public int GetStacks()
    {
        return stacks;
    }

    /// <summary>
    /// This is fired when you first connect to a server
    /// this can be used by the client to activate them enter any preset device data.
    /// </summary>
    /// <param name="applier"></param>
    public void setup(Entity applier)
    {
        
        OnSetup(applier);
    }
    /// <summary>
    /// Server only command to create a new mod, these mods will be syncronised if player mods
    /// </summary>
    /// <param name="owner"></param>
    /// <returns></returns>
    public static StatusEffect Create(string effectGUID, EoSEntity owner, Entity applier)
    {
        StatusEffectData tangible = EGame.i.getDatabase().getTangible<StatusEffectData>(effectGUID);
        if (tangible == null)
            return null;

        StatusEffect newEffect = null;
        if (EGame.i.getStatusEffectFactory().Create(tangible.behaviour, out newEffect))
        {
            newEffect.effectName = tangible.behaviour;
            newEffect.data = tangible;
            newEffect.owner = owner;
            newEffect.lifeTimeRemaining = tangible.lifeTime;
            return newEffect;
        }
        else
            return null;
    }

    public static StatusEffect Load(string effectGUID, BinaryReader reader)
    {
        StatusEffectData tangible = EGame.i.getDatabase().getTangible<StatusEffectData>(effectGUID);
        if (tangible == null)
            return null;

        StatusEffect newEffect = null;
        if (EGame.i.getStatusEffectFactory().Create(tangible.behaviour, out newEffect))
        {
            newEffect.effectName = tangible.behaviour;
            newEffect.data = tangible;

            //Load more stuff
            newEffect.Load(reader);

            return newEffect;
        }
        else
            return null;
    }

    public void Load(BinaryReader reader)
    {
        this.lifeTimeRemaining = reader.ReadSingle();
        this.stacks = reader.ReadByte();
        customData.Load(reader);
        OnPostLoad(reader);
    }

    public void Flush(BinaryWriter writer)
    {
        writer.Write(this.lifeTimeRemaining);
        writer.Write((byte)this.stacks);
        customData.Flush(writer);
        OnPreSave(writer);
    }
    /// <summary>
    /// Only needs to be reinitialize if owner is your self since it needs to be deleted on next
    /// Ready on your owner.
    /// </summary>
    /// <param name="owner"></param>
    public void Ready(EoSEntity owner)
    {
        this.owner = owner;
        OnReady();
    }    

    /// <summary>
    /// Server only
    /// </summary>
    public void Reapply(Entity applier)
    {
        
        LifeTime = data.lifeTime;
        OnReapplied(applier);
    }

    public void Removed()
    {
        if (data.deactivateSound != string.Empty)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(data.deactivateSound), owner.pos);
        }
        OnRemoved();
    }

    public void Update()
    {
        this.OnUpdate();
        if (data.lifeTime != 0)
        {
            lifeTimeRemaining -= Time.deltaTime;
            if (lifeTimeRemaining < 0)
                owner.statusEffects.RemoveEffect(this);
        }
    }

    //Virtuals
    protected virtual void OnReapplied(Entity applier) { }
    protected virtual void OnRemoved() { }
    protected virtual void OnUpdate() { }
    protected virtual void OnSetup(Entity applier) { }
    protected virtual void OnReady() { }
    protected virtual void OnPostLoad(BinaryReader reader) { }
    protected virtual void OnPreSave(BinaryWriter writer) { }
    protected virtual void OnStackAdded() { }
    protected virtual void OnStackRemoved() { }
    public virtual void OnOwnerReceiveEffect(StatusEffect effect) { }
    public virtual void OnOwnerRemoveEffect(StatusEffect effect) { }
}
