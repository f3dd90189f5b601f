/*
 * Replaces #synonyms:word# tokens in text with a pick from a synonym list loaded by Setup, which
 * must run before Process.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


using UnityEngine;

public class SynonymGenerator 
{
	private static Dictionary<string,string[]> synonyms = null;

	public static void Setup()
	{
		TextAsset readMe = (TextAsset)Resources.Load("data/synonyms/synonyms",typeof(TextAsset));
		string file = readMe.text;
		synonyms = new Dictionary<string, string[]>();
		string[] parse = file.Split('\n');
		for(int i=0; i<parse.Length;i++)
		{
			string[] line = parse[i].Split('|');
			// The value keeps every field, the first included, so the base word can itself be
			// picked; a repeated first field makes Add throw.
			synonyms.Add("#synonyms:"+line[0]+"#",line);
		}
	}

	public static string Process(string input,int seed)
	{
		System.Random rand = new System.Random(seed);

		MatchCollection matchlist = Regex.Matches(input,"#synonyms:\\w*#");

		// Matches are found before any replacement, so each occurrence of a token gets its own
		// pick, and unknown tokens stay as they are.
		foreach(Match match in matchlist)
		{
			string[] synonym = null;
			if(!synonyms.TryGetValue(match.Value,out synonym))
			{
				continue;
			}
			string replacement = synonym[rand.RandomIndex(synonym.Length)];
			input = ReplaceFirst(input,match.Value,replacement);
		}
		return input;
	}
	public static string ReplaceFirst(string text,string search,string replace)
	{
		int i = text.IndexOf(search);
		if(i<0)
		{
			return text;
		}
		return text.Substring(0,i)+replace+text.Substring(i+search.Length);
	}
}
