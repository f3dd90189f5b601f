/*
 * Turns a chat message into on-screen text lines for one entity and keeps them stacked at the
 * entity's position. Speak breaks long words into hyphenated pieces, packs the words into lines
 * and creates one sprite text per line. Draw is called each frame to place the lines and drop the
 * ones the text manager has marked removed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerChat
{
	EoSEntity entity;
	List<SpriteText> lines = new List<SpriteText>();
	
	public PlayerChat(EoSEntity entity)
	{
		this.entity = entity;
	}
	
	public void Speak(string text)
	{

		var wordsString = text.Split(' ');
		SpriteText line = null;
		var wordList = new List<string> ();

		//Handle any words that are over the 18 character limit
		for (var i = 0; i < wordsString.Length; i++) {
			if(wordsString[i].Length < 18){
				wordList.Add(wordsString[i]);
			}else{
				// A 40-character word becomes 18 characters plus "-", another 18 plus "-", and
				// then the last 4 characters. Every piece is at most 19 characters long.
				for(var j = 0; j < wordsString[i].Length; j+=18){
					if(j+19 < wordsString[i].Length){
						wordList.Add (wordsString[i].Substring(j, 18) + "-");
					}else{
						wordList.Add(wordsString[i].Substring(j));
					}
				}	
			}
		}

		var lineBuild = string.Empty;
		while (wordList.Count > 0) {

			if(wordList[0].Length + lineBuild.Length <= 19){
				lineBuild += " " + wordList[0];
				wordList.RemoveAt(0);

				if(wordList.Count == 0){
					line = entity.EOSWorld.spriteTextManager.CreateText(lineBuild, Vector2.zero, Color.white, 5, SpriteTextType.Static, SpriteTextFont.Medium, SpriteTextAlignment.Middle);
					line.backgroundColor = Color.white;
					lines.Add(line);
				}

            }else{
                //Spawn graphic at the back of the list
                line = entity.EOSWorld.spriteTextManager.CreateText(lineBuild, Vector2.zero, Color.white, 5, SpriteTextType.Static, SpriteTextFont.Medium, SpriteTextAlignment.Middle);
                line.backgroundColor = Color.white;
                lines.Add(line);

                lineBuild = string.Empty;
			}
		}

	}
	
	public void Draw()
	{
		List<SpriteText> markToBeRemoved = new List<SpriteText>();
		Vector2 localPos = new Vector2(0, -entity.size.y);
		// Goes from the newest line to the oldest. The newest line sits at minus the entity's
		// height, and each older one sits one unit lower in y.
		for (int i = lines.Count - 1; i >= 0; i--)
		{
			if (lines[i].removed)
			{
				markToBeRemoved.Add(lines[i]);
			}
			lines[i].position = entity.GetPosition() + localPos;
			localPos.y--;
		}
		for (int i = 0; i < markToBeRemoved.Count; i++)
		{
			lines.Remove(markToBeRemoved[i]);
		}
	}
}
