using System;

public class Action
{
    protected PlayerEntity owner;

    protected ActionData actionData;

    protected ActionType actionType;

    protected bool activated;

    /// <summary>
    /// Stays null when the data's cooldown is -1; Trigger and IsReady then treat the action as
    /// always ready.
    /// </summary>
    protected Timer timer;

    protected int index;

    public OnActionEvent onActionEvent;

    public bool Activated
    {
        get
        {
            return this.activated;
        }
    }

    public ActionData getActionData()
    {
        return this.actionData;
    }

    public void Setup(int index, PlayerEntity owner, ActionData actionData)
    {
        this.index = index;
        this.owner = owner;
        this.actionData = actionData;
        this.actionType = actionData.actionType;
        if (actionData.cooldown != -1f)
        {
            this.timer = new Timer((double)actionData.cooldown);
        }
        // Runs after every field is set, so subclass hooks can read owner, actionData and the
        // timer.
        this.OnSetup();
    }

    public virtual void OnSetup()
    {
    }

    public void Equip()
    {
        this.OnEquip();
    }

    public virtual void OnEquip()
    {
    }

    public void Unequip()
    {
        // Deactivate runs before OnUnequip, and for a Toggle action it raises ActionToggleOff even
        // if the action was already off.
        this.Deactivate();
        this.OnUnequip();
    }

    public virtual void OnUnequip()
    {
    }

    public void Trigger()
    {
        switch (this.actionType)
        {
            // Passive actions ignore triggers entirely.
            case ActionType.Passive:
                break;
            case ActionType.Activate:
                // The cooldown restarts only when activation succeeds, so a failed attempt (for
                // example, too little energy) can be retried at once.
                if (this.timer == null || this.timer.expired())
                {
                    if (this.Activate())
                    {
                        if (this.timer != null)
                        {
                            this.timer.reset();
                        }
                        this.onActionEvent.Invoke(this.index, this, ActionEvent.ActionActivated);
                    }
                }
                break;
            case ActionType.Toggle:
                // A Toggle restarts its cooldown only on switching off, so the wait counts from
                // turn-off; switching off is never blocked by the timer.
                if (this.activated)
                {
                    this.Deactivate();
                    if (this.timer != null)
                    {
                        this.timer.reset();
                    }
                }
                else if (this.timer == null || this.timer.expired())
                {
                    if (this.Activate())
                    {
                        this.onActionEvent.Invoke(this.index, this, ActionEvent.ActionToggleOn);
                    }
                }
                break;
            case ActionType.Stance:
                // A Stance flips state once the cooldown allows it and then always restarts the
                // timer and raises StanceChanged, even if Activate returned false.
                if (this.timer == null || this.timer.expired())
                {
                    if (this.activated)
                    {
                        this.Deactivate();
                    }
                    else
                    {
                        this.Activate();
                    }
                    if (this.timer != null)
                    {
                        this.timer.reset();
                    }
                    this.onActionEvent.Invoke(this.index, this, ActionEvent.StanceChanged);
                }
                break;
        }
    }

    public bool Activate()
    {
        bool result;
        // A cost of 0 skips the energy check. With a cost of 10 and 7 energy, this returns false
        // before OnActivate is called.
        if (this.actionData.energyCost != 0 && this.owner.energy < this.actionData.energyCost)
        {
            result = false;
        }
        else if (this.OnActivate())
        {
            // Energy is drained only after OnActivate agrees, so a refused activation costs
            // nothing.
            if (this.actionData.energyCost != 0)
            {
                this.owner.drainEnergy(this.actionData.energyCost, this.owner);
            }
            this.activated = true;
            // An empty sound name means the activation plays no sound.
            if (this.actionData.activateSound != string.Empty)
            {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(this.actionData.activateSound), this.owner.pos);
            }
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    public virtual bool OnActivate()
    {
        return true;
    }

    public void Deactivate()
    {
        this.activated = false;
        // Only Toggle actions report switching off; other types deactivate silently apart from
        // OnDeactivate.
        bool flag = this.actionType == ActionType.Toggle;
        if (flag)
        {
            this.onActionEvent.Invoke(this.index, this, ActionEvent.ActionToggleOff);
        }
        this.OnDeactivate();
    }

    public virtual void OnDeactivate()
    {
    }

    public void Update()
    {
        this.OnUpdate();
    }

    public virtual void OnUpdate()
    {
    }

    /// <summary>
    /// Passes the damage through the subclass hook, and the int it returns is widened to float.
    /// </summary>
    public float OwnerDamaged(int damage)
    {
        return this.OnOwnerDamaged(damage);
    }

    public virtual int OnOwnerDamaged(int damage)
    {
        // By default damage passes through unchanged, so an override can reduce or increase what
        // the owner takes.
        return damage;
    }

    public bool IsReady()
    {
        return this.timer == null || this.timer.expired();
    }

    public PlayerEntity GetOwner()
    {
        return this.owner;
    }
}
