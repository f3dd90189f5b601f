/*
 * Wraps a JSON array of {Name, Data} entries as named fields with typed getters. The string, float
 * and int getters write the default first and return true only when the tag holds a value of the
 * matching JSON type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;


public class TangibleCustom
{
	private JsonData data;
	Dictionary<string,JsonData> fields  = new Dictionary<string, JsonData>();

	public TangibleCustom(JsonData json)
	{
		this.data = json;
		// A non-array JSON value leaves fields empty, so every getter yields its default; a
		// repeated Name makes Add throw.
		if(data.IsArray)
		{
			for(int i=0; i<data.Count; i++)
			{
				this.fields.Add((string)data[i]["Name"],data[i]["Data"]);
			}
		}
	}
	public TangibleCustom()
	{
	}

	public bool getString(string tag, out string val,string defaultValue = "")
	{
		val = defaultValue;
		if(fields.ContainsKey(tag) && fields[tag].IsString)
		{
			val = (string)fields[tag];
			return true;
		}
		return false;
	}
	public bool getFloat(string tag, out float val,float defaultValue)
	{
		val = defaultValue;
		// Both JSON doubles and ints are accepted, so 5 and 5.0 both read as 5f; getInt, by
		// contrast, rejects 5.0.
		if(fields.ContainsKey(tag))
		{
			if(fields[tag].IsDouble)
			{
				val = (float) (double)fields[tag];
				return true;
			}
			else if(fields[tag].IsInt)
			{
				val =  (int)fields[tag];
				return true;
			}
		}
		return false;
	}
	public bool getInt(string tag, out int val,int defaultValue)
	{
		val = defaultValue;
		if(fields.ContainsKey(tag) && fields[tag].IsInt)
		{
			val = (int)fields[tag];
			return true;
		}
		return false;
	}
	public bool getVector2(string tag, out Vector2 val,Vector2 defaultValue)
	{
		val = defaultValue;
		// Each axis is optional and keeps the default's component when absent; a non-numeric axis
		// resets the whole value to the default and returns false.
		if(fields.ContainsKey(tag))
		{
			if(fields[tag].IsObject)
			{
				if(fields[tag].Contains("x"))
				{
					if(fields[tag]["x"].IsDouble)
						val.x = (float)(double)fields[tag]["x"];
					else if(fields[tag]["x"].IsInt)
						val.x = (int)fields[tag]["x"];
					else
					{
						val = defaultValue;
						return false;
					}
				}
				if(fields[tag].Contains("y"))
				{
					if(fields[tag]["y"].IsDouble)
						val.y = (float)(double)fields[tag]["y"];
					else if(fields[tag]["y"].IsInt)
						val.y = (int)fields[tag]["y"];
					else
					{
						val = defaultValue;
						return false;
					}
				}
			}
		}
		return true;
	}
}
