/*
 * Contract for an object exposing a readable and writable integer Index.
 */
using UnityEngine;

namespace SettlersEngine
{
	public interface IIndexedObject
	{
		int Index { get; set; }
	}
}
