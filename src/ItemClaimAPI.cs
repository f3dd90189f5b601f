/*
 * Feeds a claim list to the UI and hands out the chosen entry. SendList builds one layout per
 * owned-product key that resolves to tangible data. When the DLC check passes, it adds one layout
 * for each of a fixed set of tangibles that exist in the database. It then triggers
 * OnClaimListReceived through ThreadEvents.Main. The UI calls ClaimItem with a row index, and
 * ClaimItem rebuilds the key list and inserts that item into the local player.
 */
using Coherent.UI.Binding;
using System.Collections.Generic;

public class ItemClaimAPI {
	public static void Bind() {
		// Registers ClaimItem under the name "ClaimItem", so the UI can call it with an integer
		// index.
		UIManager.v.BindCall("ClaimItem", new System.Action<int>(ClaimItem));
	}

	public static void SendList() {
		// Does nothing when no UI manager exists yet.
		if (UIManager.v == null)
			return;

		List<string> ownedProductsKey = SteamAPI.GetOwnedProducts();

		List<ElementLayoutInfo> items = new List<ElementLayoutInfo>();

		for(int i = 0; i < ownedProductsKey.Count; i++)
		{
			ElementLayout layout = new ElementLayout();
			Item item = new Item ();
			item.TangibleGUID = ownedProductsKey[i];

			// Keys without a database entry are logged and left out of the list.
			if(item.getTangibleData () == null)
			{
				UnityEngine.Debug.LogError("Unable to find " + item.TangibleGUID);
				continue;
			}

			layout.AddItemTitle(item);
			items.Add(layout.GetInfoObject());
		}

		if (SteamAPI.CSteam_GetHasDLC(403630)) {
			List<TangibleData> toolshedTangibles = new List<TangibleData> ();

			toolshedTangibles.Add(EGame.i.getDatabase().getTangible<TangibleData> ("a1345f5f-2ae7-4e85-9526-25e60fddf027"));
			toolshedTangibles.Add(EGame.i.getDatabase().getTangible<TangibleData> ("b9015883-5f35-4aee-a06c-7a6e11e9b119"));
			toolshedTangibles.Add(EGame.i.getDatabase().getTangible<TangibleData> ("2d64d878-23ef-4e96-9dc6-53d613933f6f"));
			toolshedTangibles.Add(EGame.i.getDatabase().getTangible<TangibleData> ("ee626220-7890-452a-8b35-c0beb2ece922"));
			toolshedTangibles.Add(EGame.i.getDatabase().getTangible<TangibleData> ("e112baa2-46c1-457a-95c3-e6a9a332b117"));
			toolshedTangibles.Add(EGame.i.getDatabase().getTangible<TangibleData> ("f33b5184-9b02-4c48-bdff-122f93f4b219"));
			toolshedTangibles.Add(EGame.i.getDatabase().getTangible<TangibleData> ("3a347a1d-9d60-4d8c-8790-3eefc2d7a79b"));
			toolshedTangibles.Add(EGame.i.getDatabase().getTangible<TangibleData> ("f4b88ab1-4f53-477d-a1a7-ec08a3d64e7c"));
			toolshedTangibles.Add(EGame.i.getDatabase().getTangible<TangibleData> ("4d5e65eb-b7ca-4ea1-8bb6-a7cd38e62898"));

			for (int i = 0; i < toolshedTangibles.Count; i++) {
				if(toolshedTangibles[i] == null)
					continue;
				
				Item item = new Item ();
				item.TangibleGUID = toolshedTangibles [i].guid;

				ElementLayout layout = new ElementLayout ();
				layout.AddItemTitle (item);
				items.Add (layout.GetInfoObject());
			}
		}

		// The finished array is captured by the delegate and passed to the UI from the main
		// thread.
		ThreadEvents.Main ( delegate() {
			UIManager.v.TriggerEvent("OnClaimListReceived", items.ToArray());
		} );
	}

	public static void ClaimItem(int index) {

		if(EGame.i.getLocalPlayer() == null)
			return;

		// The keys must be built in the same order as in SendList, owned products first and then
		// the fixed list, so the index picks the row the UI showed.
		List<string> ownedProductsKey = SteamAPI.GetOwnedProducts();

		if (SteamAPI.CSteam_GetHasDLC(403630)) {
			ownedProductsKey.Add ("a1345f5f-2ae7-4e85-9526-25e60fddf027");
			ownedProductsKey.Add ("b9015883-5f35-4aee-a06c-7a6e11e9b119");
			ownedProductsKey.Add ("2d64d878-23ef-4e96-9dc6-53d613933f6f");
			ownedProductsKey.Add ("ee626220-7890-452a-8b35-c0beb2ece922");
			ownedProductsKey.Add ("e112baa2-46c1-457a-95c3-e6a9a332b117");
			ownedProductsKey.Add ("f33b5184-9b02-4c48-bdff-122f93f4b219");
			ownedProductsKey.Add ("3a347a1d-9d60-4d8c-8790-3eefc2d7a79b");
			ownedProductsKey.Add ("f4b88ab1-4f53-477d-a1a7-ec08a3d64e7c");
			ownedProductsKey.Add ("4d5e65eb-b7ca-4ea1-8bb6-a7cd38e62898");
		}

		Item item = new Item ();
		item.TangibleGUID = ownedProductsKey[index];
		
		// The claimed item gets the default single charge from a new Item.
		EGame.i.getLocalPlayer().insertItem(item);
	}
}
