/*
 * Base class for per-placeable behaviour. The owning code assigns the placeable field and calls
 * init, which turns off blending and then runs the OnInit hook. Every other member is a virtual
 * hook or query for subclasses to override. The base versions do nothing or return defaults, with
 * fragility and hover text read from the placeable's data.
 */
using UnityEngine;
using Lidgren.Network;

public class PlaceableScript 
{
    /// <summary>
    /// Must be set before init or any default query runs, since they read it directly.
    /// </summary>
    public Placeable placeable;
	
    public PlaceableScript()
    {

    }

    /// <summary>
    /// Blending is switched off before the subclass's OnInit runs, so an override can turn it back
    /// on.
    /// </summary>
    public void init()
    {
        placeable.Blend = false;
        OnInit();
    }

    #region Functions

    /// <summary>
    /// Default answers: the fragile flag and the hover text come from the placeable's data, so
    /// every instance of the same data answers alike unless overridden.
    /// </summary>
    public virtual bool GetFragile() 
    {
        return placeable.data.fragile;
    }

    public virtual string GetHoverText()
    {
        return placeable.data.name;
    }

    public virtual void OnInit()
    {

    }

    public virtual void OnEntityEnter(EoSEntity entity)
    {

    }

    public virtual void OnEntityExit(EoSEntity entity)
    {
    }

    public virtual void OnAlert(BaseAlertType alert, int x, int y)
    {

    }

    public virtual void OnPredefinedEventStageConditional(PredefinedEvent evt)
    {

    }

    public virtual void OnPredefinedEventStageChanged(PredefinedEvent evt)
    {

    }

    public virtual void OnPredefinedEventActivate(PredefinedEvent evt)
    {

    }

    public virtual void OnPredefinedEventDeactivate(PredefinedEvent evt)
    {

    }

    public virtual void OnReceiveDamage(DamageType damageType, int amount, Entity from )
    {
        
    }

    public virtual void OnDamageDisabled()
    {
        
    }

    public virtual void OnRepairEnabled()
    {

    }

    public virtual void OnDamageDestroyed()
    {
    }

    public virtual void Wake(float sleepLength)
    {
        
    }

    public virtual void Sleep()
    {
    }

    /// <summary>
    /// Default queries: blocking and CanRemove return true, while CanActivate and
    /// IsUniversalPlaceable return false.
    /// </summary>
    public virtual bool IsBlocking() 
    {
        return true;
    }
	
    public virtual void OnPlayerEnter( PlayerEntity player )
    {
	    
    }
    
    public virtual void OnPlayerExit( PlayerEntity player )
    {
        
    }
    
    public virtual void OnPlaced( PlayerEntity placer )
    {
	    
    }

    //Like Copy Paste Generated
    public virtual void OnGenerated()
    {
        
    }

    public virtual void OnWorldReady()
    {
        
    }

    //After this tile has been loaded
    public virtual void OnPostLoad()
    {
    }

    //Before this tile has been saved
    public virtual void OnPreSave()
    {
    }

    public virtual void OnAllocated()
    {
	    
    }
    
    public virtual void OnDeallocated()
    {
	    
    }

    public virtual void OnDialogInvoke( PlayerEntity converser, string method )
    {

    }

    public virtual void OnUpdate()
    {
	    
    }

    public virtual void OnVisibleUpdate()
    {
        
    }

    public virtual void OnFieldChanged( string fieldName )
    {
    }

    public virtual void onPowerInputChange( string linkName, LinkStateChange change )
    {
    }

    public virtual void onPowerOutputChange(string linkName, LinkStateChange change)
    {
       
    }

    public virtual void onPowerState( bool powered )
    {
    }

    public virtual void OnActivate( PlayerEntity activator )
    {
    }

    public virtual void OnTrigger( PlayerEntity activator )
    {
    }

    public virtual bool CanRemove( PlayerEntity player )
    {
        return true;
    }

    public virtual void OnRemoved()
    {
    }

    public virtual void OnBaseStatusChange( Placeable commandCenter )
    {
    }

    public virtual void OnDraw()
    {
	    
    }

    public virtual void OnLastDraw()
    {
        
    }

    public virtual void OnReceiveMessage( NetIncomingMessage msg )
    {
	    
    }

    public virtual void OnReset()
    {
	    
    }

    public virtual void OnMouseEnter()
    {
    }

    public virtual void OnMouseLeave()
    {
    }

    public virtual void OnDungeonPlayerEnter( PlayerEntity player )
    {
    }

    public virtual bool CanActivate()
    {
        return false;
    }

    public virtual void DoCustomEditorUI(Placeable placeable)
    {
    }

    public virtual void OnGUIMessage(string message)
    {
    }

    public virtual bool IsUniversalPlaceable() 
    {
        return false;
    }

    #endregion
}
