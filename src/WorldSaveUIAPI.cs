/*
 * Connects UI events to world-save actions: Bind registers handlers for listing, deleting,
 * selecting and creating worlds. Every handler that takes an index calls WorldSave.LoadWorldSaves
 * again, so the index refers to the order of that freshly scanned list.
 */
using System;

public class WorldSaveUIAPI {
	public static void Bind() {
		UIManager.RegisterEvent("OnRequestWorldSaves", new Func<string[]>(GetWorlds));
		UIManager.RegisterEvent("OnClickDeleteWorld", new Func<int, string[]>(DeleteWorld));

		UIManager.RegisterEvent("OnClickWorldSave", new Func<int, int>(SelectWorld));
		UIManager.RegisterEvent("OnCreateWorld", new Action<string>(CreateWorld));
	}

	static string[] DeleteWorld(int index) {
		WorldSave[] saves = WorldSave.LoadWorldSaves();
		// An index outside the rescanned list throws here, since no bounds check precedes it.
		WorldSave save = saves[index];
		WorldSave.DeleteWorld(save);

		// Returns the refreshed name list so the UI can redraw without firing a separate request.
		return GetWorlds();
	}

	static void CreateWorld(string worldName) {
		EGame.i.CreateWorld(worldName, null);
	}

	static string[] GetWorlds() {
		WorldSave[] saves = WorldSave.LoadWorldSaves();
		string[] names = new string[saves.Length];
		for (int i = 0; i < names.Length; i++) {
			names[i] = saves[i].name;
		}

		return names;
	}

	static int SelectWorld(int index) {
		WorldSave[] saves = WorldSave.LoadWorldSaves();
		WorldSave save = saves[index];
		// load the world picked on the UI
		EGame.i.LoadWorld(save.name, null);

		return index;
	}
}
