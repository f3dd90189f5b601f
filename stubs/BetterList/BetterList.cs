// Working replacement for NGUI's BetterList<T>: a growable list whose backing array (buffer) and count (size) are open to callers.
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer;
	public int size;

	/// <summary>
	/// Read only, unlike NGUI's, which also sets.
	/// </summary>
	public T this[int i] { get { return buffer[i]; } }

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; i++) yield return buffer[i];
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length) System.Array.Resize(ref buffer, buffer == null ? 32 : buffer.Length * 2);
		buffer[size++] = item;
	}

	// Keeps the buffer for reuse.
	public void Clear() { size = 0; }

	public bool Remove(T item)
	{
		if (buffer == null) return false;
		int i = System.Array.IndexOf(buffer, item, 0, size);
		if (i < 0) return false;
		size--;
		System.Array.Copy(buffer, i + 1, buffer, i, size - i);
		buffer[size] = default(T);
		return true;
	}
}
