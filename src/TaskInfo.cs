/*
 * Task view data: guid, title, state and description, abort flag, and arrays of rewards and goals.
 */
using UnityEngine;


public struct TaskInfo
{
	public string guid;
	public string title;
	public string state;
	public string desc;
	public bool abortable;

	public Reward[] rewards;
	public GoalInfo[] goals;
}
