/*
 * Placeable script that produces one item type over time into a hopper held in madeItem. The host,
 * or an offline game, adds one charge per timer interval while IsActive holds, up to
 * maxHopperSize, and broadcasts the hopper to clients, which only mirror it. Opening and taking go
 * through FabricatorEvent messages: a client asks the host, and the host replies with an Open
 * message carrying the current hopper so the requesting player opens the UI. The hopper count
 * survives saving through the r_created custom data key.
 */
using System;
using Lidgren.Network;
using UnityEngine;


[Factory("Placeables", "Fabricator")]
public class Fabricator : PlaceableScript
{
	//Item currently in the slot available to be crafted;
	Item madeItem = new Item();
	
	/// <summary>
	/// Backs the hopper charge count across save and load.
	/// </summary>
	private int CreatedItems {
		get {
			int value = 0;
			placeable.customData.get("r_created",out value);
			return value;
		}
		set {
			placeable.customData.set("r_created",value);
		}
	}

	//Networked>
	public override void OnPlayerExit (PlayerEntity player)
	{
		// Exits by other players are ignored, so they do not close the local UI.
		if (player != EGame.i.getLocalPlayer()) {
			return;
		}
		UIManager.SendPlaceableMessage(placeable, new object[] {UIManager.UI_CLOSE});
	}

	//Transient
	private FabricatorData fabData;
	//calculated per update
	private bool active;
	private Item localItem;
	/// <summary>
	/// fabData and fabricateTimer must be set before OnUpdate runs. createdItemData is only looked
	/// up when EGame.i exists, and GetTooltip reads it.
	/// </summary>
	public override void OnInit ()
	{
		localItem = new Item();
		localItem.TangibleGUID = placeable.data.guid;
		fabData = placeable.data as FabricatorData;
		fabricateTimer = new Timer(fabData.timePerItem);
		if (EGame.i == null) {
			return;
		}
		createdItemData = EGame.i.getDatabase().getTangible< TangibleData>(fabData.generatedItemGUID);
	}
	private string failureReason = string.Empty;
	public override void OnPlaced (PlayerEntity placer)
	{
		if (placeable.data.powerNodeGUID != string.Empty && placer == EGame.i.getLocalPlayer()) {
			BannerTextUIAPI.AddWarningBannerText(placeable.data.name+" must be powered.");
		}
	}
	public override void OnWorldReady ()
	{
	}
	
	/// <summary>
	/// Stores the charge count, or 0 for an empty hopper, so OnPostLoad can rebuild the item.
	/// </summary>
	public override void OnPreSave ()
	{
		if (madeItem.isEmpty()) {
			CreatedItems = 0;
		} else {
			CreatedItems = madeItem.Charges;
		}
	}
	
	public override void OnPostLoad ()
	{
		// A zero count leaves madeItem as it is, so no empty stack is recreated.
		if (CreatedItems != 0) {
			madeItem = new Item();
			madeItem.TangibleGUID = fabData.generatedItemGUID;
			madeItem.Charges = CreatedItems;
		}
	}
	
	public override void OnDamageDisabled ()
	{
		//Drop Items
		madeItem.Empty(true);
	}
	private Timer updateTimer = new Timer(1);
	public override bool CanActivate ()
	{
		return placeable.IsPowered();
	}
	public override void OnActivate (PlayerEntity activator)
	{
		// Offline, the UI opens directly. A client instead asks the host, and the host's Open
		// reply triggers OpenFabricator in OnReceiveMessage.
		if (!gc.net.IsConnected) {
			//will only be called in offline/host
			OpenFabricator();
		}
		if (gc.net.IsClient) {
			NetOutgoingMessage message = gc.net.CreateMessage();
			message.Write((byte)FabricatorEvent.Open);
			message.Write(activator.info.uniqueID);
			placeable.SendMessage(message);
		}
	}
	private Timer fabricateTimer;
	private TangibleData createdItemData;
	public override void OnUpdate ()
	{

		// active is refreshed once a second and only feeds the tooltip; production below calls
		// IsActive directly.
		if (updateTimer.expired()) {
			active = IsActive();
			updateTimer.reset();
		}
	
		// Only non-clients produce. Each expiry starts a new stack or adds one charge to the
		// existing one.
		if (!gc.net.IsClient && IsActive() && fabricateTimer.expired()) {
			fabricateTimer.reset();
			//Host Logic, only creates new items if not at max hopper.
			if (madeItem.isEmpty()) {
				madeItem.Set(new Item() { TangibleGUID = fabData.generatedItemGUID},false);
			} else {
				// A full hopper returns before the server broadcast, so clients get no message on
				// that tick.
				if (fabData.maxHopperSize <= madeItem.Charges) { return; }
				madeItem.Charges++;
			}
			
			if (gc.net.IsServer) {
				NetOutgoingMessage message = gc.net.CreateMessage();
				message.Write((byte)FabricatorEvent.AddOutputItem);
				madeItem.Send(message);
				placeable.SendMessage(message);
			}
		}
	}
	
	void OpenFabricator() {
		// Opens only for a local player who occupies this placeable, and binds the output slot to
		// madeItem with ValidateTransfer as its transfer check.
		if (EGame.i.getLocalPlayer() == null) { return; }
		if (!EGame.i.getLocalPlayer().occupyingPlaceables.Contains(placeable)) {
			return;
		}
		ItemSlot.SetSlotsItem(GameSlot.Fabricator_Output,madeItem);
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Fabricator_Output,new ValidTransfer(ValidateTransfer));
		UIManager.SendPlaceableMessage(placeable,new object[] { "Fabricate"});
	}
	
	/// <summary>
	/// Always refuses, so the output slot cannot be changed by dragging.
	/// </summary>
	static bool ValidateTransfer(ItemSlot source, ItemSlot dest)
	{
		return false;
	}
	public override void OnReceiveMessage (NetIncomingMessage msg)
	{
		// Message layouts: AddOutputItem carries an item; Open carries a player id and, when sent
		// by the server, an item after it; TakeItems carries a player id.
		FabricatorEvent evt = (FabricatorEvent)msg.ReadByte();
		switch(evt) {
		case FabricatorEvent.AddOutputItem: {
				Item item = new Item();
				item.Receive(msg);
				madeItem.Set(item,false);
				break;
			}
		case FabricatorEvent.Open: {
				ushort playerUniqueID = msg.ReadUInt16();
				// A client takes the hopper contents from Open and opens the UI only if the id is
				// its local player's.
				if (gc.net.IsClient) {
					Item item = new Item();
					item.Receive(msg);
					madeItem.Set(item,false);
					if (playerUniqueID == EGame.i.getLocalPlayer().info.uniqueID) {
						OpenFabricator();
					}
				}
				// The server answers a request by sending the id back with its current hopper.
				if (gc.net.IsServer) {
					NetOutgoingMessage message = gc.net.CreateMessage();
					message.Write((byte)FabricatorEvent.Open);
					message.Write(playerUniqueID);
					madeItem.Send(message);
					placeable.SendMessage(message);
				}
				break;
			}
		case FabricatorEvent.TakeItems: {
				// The host moves the hopper to the requesting player, then broadcasts Open so
				// clients resync the hopper.
				PlayerEntity player = ENet.i.GetNetworkSubject(msg.ReadUInt16()) as PlayerEntity;
				if (player != null) {
					TakeItems(player);
					NetOutgoingMessage message = gc.net.CreateMessage();
					message.Write((byte)FabricatorEvent.Open);
					message.Write(player.info.uniqueID);
					madeItem.Send(message);
					placeable.SendMessage(message);
				}
				break;
			}
		}
	}
	//Checks to see if requirements met, on host this is used to make items, on client this is just used for graphics.
	bool IsActive() {
		if (fabData.requirePowered) {
			//shouldn't be called if unpowered in the first place.
		}
		
		// Power is checked here only when requireCommandCenter is set; CanActivate separately
		// requires power to open the UI.
		if (fabData.requireCommandCenter) {
			if (!placeable.IsPowered()) {
				return false;
			}
		}
		if (fabData.requirePressurization) {
			int midX = Mathf.RoundToInt(placeable.Middle.x);
			int midY = Mathf.RoundToInt(placeable.Middle.y);
			
		}
		
		// Terraforming is only checked in the overworld; a fabricator in any other world passes
		// this test.
		if (fabData.requireTerraformed) {
			if (EGame.i.getOverworld() == placeable.world) {
				
				int midX = Mathf.RoundToInt(placeable.Middle.x);
				int midY = Mathf.RoundToInt(placeable.Middle.y);
				Planetoid planetoid = EGame.i.getOverworld().magnetosphere.getPlanetoid(midX,midY);
				if (planetoid == null || !planetoid.Flag.IsFlagSet(PlanetoidFlag.Terraformed)) {
					return false;
				}
			}
		}
		return true;
	}
	
	public void OnHeldEnterLoadable (ItemSlot source, ItemSlot dest, Item heldItem)
	{
	}
	
	public void OnHeldLeaveLoadable (ItemSlot source, ItemSlot dest, Item heldItem)
	{
	}
	
	public bool OnDropAttemptLoadable (ItemSlot source, ItemSlot dest, Item heldItem)
	{
		return false;
	}
	
	/// <summary>
	/// A client sends TakeItems and waits for the host; the host or an offline game takes the items
	/// directly. Returns false in every case.
	/// </summary>
	public bool ApplyItem (Item item, bool replicated = true)
	{
		if (madeItem.isEmpty()) {
			return false;
		}
		//Client Logic
		if (gc.net.IsClient) {
			NetOutgoingMessage message = gc.net.CreateMessage();
			message.Write((byte)FabricatorEvent.TakeItems);
			message.Write(EGame.i.getLocalPlayer().info.uniqueID);
			placeable.SendMessage(message);
		} else {
			TakeItems(EGame.i.getLocalPlayer());
		}

		return false;
	}
	/// <summary>
	/// Inserts a copy into the player's inventory, drops it at the player's position if insertion
	/// fails, then empties the hopper.
	/// </summary>
	void TakeItems(PlayerEntity player) {
		Item inserted = madeItem.Copy();
		if (!player.insertItem(inserted,true)) {
			WorldItem.CreateWorldItem(player.pos.x,player.pos.y,placeable.world,inserted);
		}
		
		madeItem.Empty(true);
	}
	
	public void GetTooltip (ref string title, ref string body)
	{
		title = "Fabricator";
		body+="Fabricates "+createdItemData.name+"\n";
		body+="Seconds to Fabricate: "+fabData.timePerItem+"\n";
		body+="Max Stored Items: "+fabData.maxHopperSize+"\n";
		if (active) {
			body+="State: Online";
		} else {
			body+="State: Offline";
		}
		
	}
	
	public Item GetHostItem ()
	{
		return localItem;
	}
	
	public Item GetContainedItem ()
	{
		return Item.ItemEmpty;
	}

}
