/*
 * Runs a powered crafting station with five input slots and one output slot, turning combinations
 * of resource types into a new item. OnActivate binds the slot items and their transfer checks to
 * the factory UI and opens it. The UI then sends GUIInformation to craft, GUIExit to close, or a
 * codex request. Crafting runs CalculateResourceStrings to flatten the inputs into a pool of
 * resource strings and a filled-slot count, then CalculateOutput to match that pool against each
 * recipe, then MakeItems to consume charges and fill the output. Leaving the station or closing
 * the UI drops every held item at the station's middle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


/// <summary>
/// Placeable script registered with the factory. Its slot items live on this instance, and
/// DropItems returns them to the world.
/// </summary>
[Factory("Placeables", "matrixProcessor")]
public class MatrixProcessor : PlaceableScript
{
	/// <summary>
	/// The five inputs and the output are handed to the UI slots in OnActivate and read back by the
	/// crafting code below.
	/// </summary>
	Item inputItem1 = new Item();
	Item inputItem2 = new Item();
	Item inputItem3 = new Item();
	Item inputItem4 = new Item();
	Item inputItem5 = new Item();
	Item outputItem = new Item();

	MatrixProcessorData matrixProcessorData;
	/// <summary>
	/// Pool of resource strings rebuilt by CalculateResourceStrings. It holds one entry per
	/// resource type of each filled slot, plus "empty" for each empty slot.
	/// </summary>
	List<string> inputsAsStrings = new List<string>();
	TangibleData outputItemData;
	/// <summary>
	/// Number of non-empty input slots from the last CalculateResourceStrings. ValidInputNumber and
	/// the error banner read it.
	/// </summary>
	int filledSlots;
	/// <summary>
	/// GUID of the matched recipe's output. An empty string means CalculateOutput found no match.
	/// </summary>
	string currentOutputGUID = string.Empty;
	int smallestRecipe;
	/// <summary>
	/// Reset by MakeItems. OnVisibleUpdate shows the "active" animation until it expires.
	/// </summary>
	Timer animTimer = new Timer(5);

	public override bool CanActivate()
	{
		return placeable.IsPowered();
	}

	/// <summary>
	/// Only the local player's activation is handled, and only while the station can activate and
	/// that player occupies it.
	/// </summary>
	public override void OnActivate(PlayerEntity activator)
	{
		if (activator != EGame.i.getLocalPlayer())
			return;

        if (!placeable.CanActivate())
            return;

		if (!activator.occupyingPlaceables.Contains(placeable))
			return;

		matrixProcessorData = ((MatrixProcessorData)placeable.data);

		ItemSlot.SetSlotsItem(GameSlot.Factory_Output, outputItem);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_1, inputItem1);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_2, inputItem2);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_3, inputItem3);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_4, inputItem4);
		ItemSlot.SetSlotsItem(GameSlot.Factory_Input_5, inputItem5);
		// Input slots accept only items that match some recipe input. The output slot uses
		// ValidateOutput instead.
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_1, ValidateInput);
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_2, ValidateInput);
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_3, ValidateInput);
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_4, ValidateInput);
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Input_5, ValidateInput);
		ItemSlot.SetSlotsValidateTransfer(GameSlot.Factory_Output, ValidateOutput);

		// With several recipes, the UI opens without input labels. With exactly one recipe, the
		// last path segment of each input is sent as a label: "metal/iron" gives "iron", and an
		// empty input gives an empty label.
		if (matrixProcessorData.matrixRecipes.Length > 1)
		{
			UIManager.SendPlaceableMessage(placeable, new object[] { "ui/factoryUI" });
		}
		else
		{
			string _input1 = string.Empty;
			string _input2 = string.Empty;
			string _input3 = string.Empty;
			string _input4  = string.Empty;
			string _input5 = string.Empty;
			string[] array;
			array = matrixProcessorData.matrixRecipes[0].inputResource1.Split(new char[] { '/' });
			if (array.Length > 0)
				_input1 = array[array.Length - 1];

			array = matrixProcessorData.matrixRecipes[0].inputResource2.Split(new char[] { '/' });
			if (array.Length > 0)
				_input2 = array[array.Length - 1];

			array = matrixProcessorData.matrixRecipes[0].inputResource3.Split(new char[] { '/' });
			if (array.Length > 0)
				_input3 = array[array.Length - 1];

			array = matrixProcessorData.matrixRecipes[0].inputResource4.Split(new char[] { '/' });
			if (array.Length > 0)
				_input4 = array[array.Length - 1];

			array = matrixProcessorData.matrixRecipes[0].inputResource5.Split(new char[] { '/' });
			if (array.Length > 0)
				_input5 = array[array.Length - 1];
		

			UIManager.SendPlaceableMessage(placeable, new object[] { "ui/factoryUI",_input1, _input2, _input3,_input4,_input5 });
		}
		

	}

	/// <summary>
	/// Joins the item's resource types with "/" (["metal","iron"] becomes "metal/iron"). It accepts
	/// the item if that string starts with any non-empty input of any recipe, so a recipe input of
	/// "metal" also accepts it.
	/// </summary>
	public bool ValidateInput(ItemSlot source, ItemSlot dest)
	{
		
		string sourceType = string.Empty;
		for(int i = 0; i < source.Item.getTangibleData().resourceTypes.Length; i++)
		{
			sourceType += source.Item.getTangibleData().resourceTypes[i] + "/";
		}
		if (sourceType.Length > 0)
			sourceType = sourceType.Substring(0,sourceType.Length-1);

		for(int i = 0; i < matrixProcessorData.matrixRecipes.Length; i++)
		{
			if((matrixProcessorData.matrixRecipes[i].inputResource1 != string.Empty && sourceType.StartsWith(matrixProcessorData.matrixRecipes[i].inputResource1)) ||
				(matrixProcessorData.matrixRecipes[i].inputResource2 != string.Empty && sourceType.StartsWith(matrixProcessorData.matrixRecipes[i].inputResource2)) ||
				(matrixProcessorData.matrixRecipes[i].inputResource3 != string.Empty && sourceType.StartsWith(matrixProcessorData.matrixRecipes[i].inputResource3)) ||
				(matrixProcessorData.matrixRecipes[i].inputResource4 != string.Empty && sourceType.StartsWith(matrixProcessorData.matrixRecipes[i].inputResource4)) ||
				(matrixProcessorData.matrixRecipes[i].inputResource5 != string.Empty && sourceType.StartsWith(matrixProcessorData.matrixRecipes[i].inputResource5)))
			{
				return true;
			}
		}

		return false;

	}

	/// <summary>
	/// Rejects every transfer it is asked to validate, so the output slot takes nothing through
	/// transfers.
	/// </summary>
	public static bool ValidateOutput(ItemSlot source, ItemSlot dest)
	{
		return false;
	}

	/// <summary>
	/// Only the local player's exit matters. All held items are dropped, and then the same empty
	/// message that GUIExit sends is posted to the UI.
	/// </summary>
	public override void OnPlayerExit(PlayerEntity player)
	{
		if (player != EGame.i.getLocalPlayer())
			return;

		DropItems();

		UIManager.SendPlaceableMessage(placeable, new object[] { "" });
	    
	}

	public override void OnGUIMessage(string message)
	{
		switch (message)
		{
			case "MatrixProcessorCodex":
				// Opens the codex book only when the data names one.
				if (matrixProcessorData.codexBook != null && matrixProcessorData.codexBook != string.Empty)
				{
					StatsUIAPI.ShowCodexBook(matrixProcessorData.codexBook);
				}
				break;

			case "GUIExit":
				
				DropItems();
				UIManager.SendPlaceableMessage(placeable, new object[] { "" });
				break;
			case "GUIInformation":

				// Crafting is refused while the output slot still holds an item.
				if (outputItem.isEmpty() == false)
				{
					BannerTextUIAPI.AddCenterBannerText("Please take the output item before continuing.", "action_mine");
					return;
				}
				// CalculateResourceStrings must run first, because CalculateOutput reads
				// inputsAsStrings and ValidInputNumber reads filledSlots.
				CalculateResourceStrings();
				CalculateOutput();

				if (currentOutputGUID == string.Empty)
				{
					// With no match, a filled-slot count that fits no recipe gets its own banner.
					// Otherwise the resources themselves did not match.
					if (ValidInputNumber() == false)
						BannerTextUIAPI.AddCenterBannerText("Only " + filledSlots + " inputs were found. There must be at least 2.", "action_mine");
					else
						BannerTextUIAPI.AddCenterBannerText("No recipe found using resourcecs supplies.", "action_mine");
				}
				else
				{
					MakeItems();
				}
				break;

		}
	}
	
	public override void OnPlaced(PlayerEntity placer)
	{
		// The warning appears only for the local placer, and only when the data names a power
		// node.
		if (placeable.data.powerNodeGUID != string.Empty && placer == EGame.i.getLocalPlayer())
            BannerTextUIAPI.AddWarningBannerText((placeable.data.name + " has a basic power node you can access after the item is placed. Simply add power components to the power node to ready it."));
	}

	public override void OnVisibleUpdate()
	{
		// Shows "active" for animTimer's 5 seconds after each craft and "inactive" otherwise.
		if (animTimer.expired())
			placeable.currentAnimation = placeable.animations["inactive"];
		else
			placeable.currentAnimation = placeable.animations["active"];
	}


	//Calculates output based on inputsAsStrings
	void CalculateOutput()
	{
		// Tries every recipe and keeps the last one that matches, since the loop never stops
		// early.
		currentOutputGUID = string.Empty;
		for(int i = 0; i < matrixProcessorData.matrixRecipes.Length; i++)
		{
			// Each recipe works on its own copy of the pool. Each path segment it needs removes
			// one matching entry, so needing "iron" twice requires two "iron" entries. A pool of
			// [metal, iron, gas, empty, empty, empty] matches inputs "metal/iron" and "gas", and
			// leftover entries do not block the match.
			List<string> copy = new List<string>(inputsAsStrings);

			string[] array;
			// RemoveEmptyEntries means an empty recipe input requires no entries at all.
			array = matrixProcessorData.matrixRecipes[i].inputResource1.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			// Set once a needed segment is missing; each later input is then skipped by continue.
			bool foundItems = false;
			for (int j = 0; j < array.Length; j++)
			{
				if (!copy.Contains(array[j]))
				{
					foundItems = true;
					break;
				}

				copy.Remove(array[j]);
			}
			
			if (foundItems) continue;

			array = matrixProcessorData.matrixRecipes[i].inputResource2.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int j = 0; j < array.Length; j++)
			{
				if (!copy.Contains(array[j]))
				{
					foundItems = true;
					break;
				}

				copy.Remove(array[j]);
			}

			if (foundItems) continue;
			array = matrixProcessorData.matrixRecipes[i].inputResource3.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int j = 0; j < array.Length; j++)
			{
				if (!copy.Contains(array[j]))
				{
					foundItems = true;
					break;
				}

				copy.Remove(array[j]);
			}
			if (foundItems) continue;
			array = matrixProcessorData.matrixRecipes[i].inputResource4.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int j = 0; j < array.Length; j++)
			{
				if (!copy.Contains(array[j]))
				{
					foundItems = true;
					break;
				}

				copy.Remove(array[j]);
			}
			if (foundItems) continue;
			array = matrixProcessorData.matrixRecipes[i].inputResource5.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int j = 0; j < array.Length; j++)
			{
				if (!copy.Contains(array[j]))
				{
					foundItems = true;
					break;
				}

				copy.Remove(array[j]);
			}
			if (foundItems) continue;

			currentOutputGUID = matrixProcessorData.matrixRecipes[i].outputGUID;

		}

		

	}

//Calcualtes the string array using slot item's resourceTypes
	void CalculateResourceStrings()
	{
		// Clears the pool and count first so that results from earlier crafts do not carry over.
		inputsAsStrings.Clear();
		filledSlots = 0;
		string[] resources;
		if (inputItem1.isEmpty() == false)
		{
			filledSlots++;
			resources = inputItem1.getTangibleData().resourceTypes;
			for (int i = 0; i < resources.Length; i++)
			{
				inputsAsStrings.Add(resources[i]);
			}
		}
		else
		{
			// An empty slot adds the literal "empty", which only a recipe segment named "empty"
			// would consume.
			inputsAsStrings.Add("empty");
		}
		if (inputItem2.isEmpty() == false)
		{
			filledSlots++;
			resources = inputItem2.getTangibleData().resourceTypes;
			for (int i = 0; i < resources.Length; i++)
			{
				inputsAsStrings.Add(resources[i]);
			}
		}
		else
		{
			inputsAsStrings.Add("empty");
		}
		if (inputItem3.isEmpty() == false)
		{
			filledSlots++;
			resources = inputItem3.getTangibleData().resourceTypes;
			for (int i = 0; i < resources.Length; i++)
			{
				inputsAsStrings.Add(resources[i]);
			}
		}
		else
		{
			inputsAsStrings.Add("empty");
		}
		if (inputItem4.isEmpty() == false)
		{
			filledSlots++;
			resources = inputItem4.getTangibleData().resourceTypes;
			for (int i = 0; i < resources.Length; i++)
			{
				inputsAsStrings.Add(resources[i]);
			}
		}
		else
		{
			inputsAsStrings.Add("empty");
		}
		if (inputItem5.isEmpty() == false)
		{
			filledSlots++;
			resources = inputItem5.getTangibleData().resourceTypes;
			for (int i = 0; i < resources.Length; i++)
			{
				inputsAsStrings.Add(resources[i]);
			}
		}
		else
		{
			inputsAsStrings.Add("empty");
		}
	}

	bool ValidInputNumber()
	{
		// Returns true if any recipe's number of non-empty inputs equals filledSlots. For example,
		// two filled slots pass when some recipe lists exactly two inputs. It is used only to
		// choose the error banner.
		for (int i = 0; i < matrixProcessorData.matrixRecipes.Length; i++)
		{
			int validIngredients = 0;
			if (matrixProcessorData.matrixRecipes[i].inputResource1 != string.Empty)
				validIngredients+=1;
			if (matrixProcessorData.matrixRecipes[i].inputResource2 != string.Empty)
				validIngredients+=1;
			if (matrixProcessorData.matrixRecipes[i].inputResource3 != string.Empty)
				validIngredients+=1;
			if (matrixProcessorData.matrixRecipes[i].inputResource4 != string.Empty)
				validIngredients+=1;
			if (matrixProcessorData.matrixRecipes[i].inputResource5 != string.Empty)
				validIngredients+=1;

			if(validIngredients == filledSlots)
				return true;
		}
		
		return false;
	}

	void MakeItems()
	{
		// Finds the smallest charge count among filled slots. The starting value of 10000 remains
		// only when no slot is filled.
		int charges = 10000;
		if (inputItem1.isEmpty() == false)
		{
			if (inputItem1.Charges < charges) charges = inputItem1.Charges;
		}
		if (inputItem2.isEmpty() == false)
		{
			if (inputItem2.Charges < charges) charges = inputItem2.Charges;
		}
		if (inputItem3.isEmpty() == false)
		{
			if (inputItem3.Charges < charges) charges = inputItem3.Charges;
		}
		if (inputItem4.isEmpty() == false)
		{
			if (inputItem4.Charges < charges) charges = inputItem4.Charges;
		}
		if (inputItem5.isEmpty() == false)
		{
			if (inputItem5.Charges < charges) charges = inputItem5.Charges;
		}

		// Nothing is made when no slot is filled or when some filled slot has zero charges.
		if (charges == 10000 || charges == 0) return;
		// Every filled slot loses that many charges and is emptied at zero, and the output gets
		// the same count. Slots with 3 and 5 charges give an output of 3, empty the first slot and
		// leave 2 in the second.
		if (inputItem1.isEmpty() == false)
		{
			inputItem1.Charges -= charges;
			if (inputItem1.Charges == 0) inputItem1.Empty(true);
		}
		if (inputItem2.isEmpty() == false)
		{
			inputItem2.Charges -= charges;
			if (inputItem2.Charges == 0) inputItem2.Empty(true);
		}
		if (inputItem3.isEmpty() == false)
		{
			inputItem3.Charges -= charges;
			if (inputItem3.Charges == 0) inputItem3.Empty(true);
		}
		if (inputItem4.isEmpty() == false)
		{
			inputItem4.Charges -= charges;
			if (inputItem4.Charges == 0) inputItem4.Empty(true);
		}
		if (inputItem5.isEmpty() == false)
		{
			inputItem5.Charges -= charges;
			if (inputItem5.Charges == 0) inputItem5.Empty(true);
		}

		outputItem.Set(new Item() { TangibleGUID = currentOutputGUID, Charges = charges }, false);

		// Plays the craft sound at the station and restarts the active animation window.
		gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("billioncrumbs_alien2.sound"), placeable.GetPosition());
		animTimer.reset();
	}

	void DropItems()
	{
		// Each held item, the output included, becomes a world item at the station's middle with
		// the same GUID and charges, and its slot is then emptied.
		if (inputItem1.isEmpty() == false)
		{
			WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
			{
				TangibleGUID = inputItem1.TangibleGUID,
				Charges = inputItem1.Charges
			});

			inputItem1.Empty(true);
		}
		if (inputItem2.isEmpty() == false)
		{
			WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
			{
				TangibleGUID = inputItem2.TangibleGUID,
				Charges = inputItem2.Charges
			});

			inputItem2.Empty(true);
		}
		if (inputItem3.isEmpty() == false)
		{
			WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
			{
				TangibleGUID = inputItem3.TangibleGUID,
				Charges = inputItem3.Charges
			});
			inputItem3.Empty(true);
		}
		if (inputItem4.isEmpty() == false)
		{
			WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
			{
				TangibleGUID = inputItem4.TangibleGUID,
				Charges = inputItem4.Charges
			});
			inputItem4.Empty(true);
		}
		if (inputItem5.isEmpty() == false)
		{
			WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
			{
				TangibleGUID = inputItem5.TangibleGUID,
				Charges = inputItem5.Charges
			});
			inputItem5.Empty(true);
		}
		if (outputItem.isEmpty() == false)
		{
			WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, new Item()
			{
				TangibleGUID = outputItem.TangibleGUID,
				Charges = outputItem.Charges
			});
			outputItem.Empty(true);
		}
	}
}
