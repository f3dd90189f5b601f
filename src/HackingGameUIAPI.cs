/*
 * Runs a timed code-entry hacking minigame shown in a UI view. StartGame builds a random solution,
 * sends it with shuffled choices to the UI and keeps one static current game. UI selections come
 * back through the events registered in Bind, so Bind must be called first. Each game ends exactly
 * once through its callback: true on success, false on a wrong pick, a UI close, a timeout or
 * being replaced by a new game.
 */
using System;
using UnityEngine;
using Coherent.UI;
using Coherent.UI.Binding;

public class HackingGameInstance
{
	public int difficulty;
	public int position;
	public string solution;
	public OnGameComplete onGameComplete;
	public double endTime;
}

public class HackingGameUIAPI
{
	private static System.Random rand = new System.Random();
	
	const string choices = "0123456789ABCDE";
	static HackingGameInstance currentGame;
	
	public static void Bind()
	{
		UIManager.RegisterEvent("selectHackingGame", new System.Action<string>(OnSelectHackingGame));
		UIManager.RegisterEvent("closeHackingGame", new System.Action(OnCloseHackingGame));
	}
	
	public static void StartGame(int difficulty, int duration, OnGameComplete onGameComplete)
	{
		// Difficulty is the solution length and is at least 1.
		difficulty = Mathf.Max(difficulty, 1);
		
		if(currentGame != null)
		{
			// Starting a new game replaces the old one, so the old callback is told it failed.
			if (currentGame.onGameComplete != null)
			{
				currentGame.onGameComplete(false);
			}
		}
		
		string solution = string.Empty;
		string options = string.Empty;
		
		options += choices;
		
		// Drawing without replacement makes every solution character distinct, e.g. difficulty 3
		// might give "7C2" and leave 12 choices.
		for(int i = 0; i < difficulty; i++)
		{
			int sol = rand.Next(0,options.Length);
			solution += options[sol];
			options = options.Remove(sol,1);
		}
		
		string items = string.Empty;
		
		items += solution;
		
		// Filler characters are drawn with replacement from the unused choices until the set has
		// nine characters, so fillers can repeat but never match a solution character.
		while(items.Length < 9 && options.Length > 0)
		{
			items += options[rand.Next(0, options.Length)];
		}
		
		string optionsString = string.Empty;
		int it = 0;
		
		// Picking a random remaining character each time shuffles the set, so the display order
		// hides the solution order.
		while(items.Length > 0 && it < 10)
		{
			it++;
			int toRemove = rand.Next(0, items.Length);
			optionsString += items[toRemove];
			items = items.Remove(toRemove,1);
		}
		
		currentGame = new HackingGameInstance();
		currentGame.difficulty = difficulty;
		currentGame.solution = solution;
		currentGame.onGameComplete = onGameComplete;
		currentGame.endTime = gc.system.Time + duration;
		
		// The UI receives duration, solution and choices joined by "|".
		UIManager.v.TriggerEvent<string>("openHackingGame", duration + "|" + solution + "|" + optionsString);
	}
	
	static void OnSelectHackingGame(string message)
	{
		if (EGame.i.getLocalPlayer() == null)
			return;
		
		if(currentGame == null)
			return;
		
		if (message.Length < 1)
			return;
		
		// Only the first character of the message counts, checked against the next expected
		// solution character.
		char s = currentGame.solution[currentGame.position];
		
		if(message[0] != s)
		{
			gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("HackError"), false);
			
			currentGame.onGameComplete(false);
			currentGame = null;
			
			UIManager.v.TriggerEvent("closeHackingGame");
		}
		else
		{
			// A correct pick advances one step; the game succeeds once every solution character
			// has been entered in order.
			currentGame.position++;
			
			if(currentGame.position >= currentGame.solution.Length)
			{
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("HackSuccess"), false);
				
				currentGame.onGameComplete(true);
				currentGame = null;
				
				UIManager.v.TriggerEvent("closeHackingGame");
			}
			else
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("HackSuccessStep"), false);
		}
	}
	
	static void OnCloseHackingGame()
	{
		// Closing from the UI counts as a failure.
		if(currentGame != null)
		{
			if(currentGame.onGameComplete != null)
			{
				currentGame.onGameComplete(false);
			}
			currentGame = null;
		}
	}
	
	public static void OnUpdate()
	{
		if(currentGame != null)
		{
			// Must be called regularly for timeouts to fire; the game fails once the current time
			// passes the end time set at start.
			if(gc.system.Time > currentGame.endTime)
			{
				if(currentGame.onGameComplete != null)
					currentGame.onGameComplete(false);
				
				currentGame = null;
				
				UIManager.v.TriggerEvent("closeHackingGame");
			}
		}
	}
	
	public static void TestDelegate (bool s)
	{
		Debug.Log("test delegate:"+s);
	}
}
