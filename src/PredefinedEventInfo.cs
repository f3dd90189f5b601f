/*
 * Value snapshot of an event: name, goal, conditional text, a distance and a completion flag.
 */
using UnityEngine;


	public struct PredefinedEventInfo
	{
		public  string name;
		public  string goal;
		public string conditional;
		public  float distance;
		public  bool complete;
	}
