/*
 * Shuffle extensions: a LinkedList version that swaps each node's value with the first or last
 * value at random, and two in-place IList shuffles, one seeding its own Random and one using the
 * caller's.
 */
using System;
using System.Collections.Generic;

internal static class ListExtensions
{
	public static void Shuffle<T>(this LinkedList<T> list)
	{
		Random rng = new Random();
		for(LinkedListNode<T> n = list.First; n != null; n = n.Next) {
			T tmp = n.Value;

			if(rng.Next(0,2) == 1) {
				n.Value = list.Last.Value;
				list.Last.Value = tmp;
			}else{
				n.Value = list.First.Value;
				list.First.Value = tmp;
			}
		}
	}

	/// Fisher-Yates (Knuth) Shuffle
	public static void Shuffle<T>(this IList<T> list)
	{
		Random rng = new Random();
		int n = list.Count;
		while (n > 1)
		{
			n--;
			// k ranges over 0..n, so an element can stay where it is.
			int k = rng.Next(n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	public static void Shuffle<T>(this IList<T> list, Random rng)
	{
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int k = rng.Next(n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}
}
