/*
 * A lock-free FIFO queue built on a linked list with a dummy node: _head always points at a
 * sentinel whose Next is the oldest item. Enqueue links a node with CompareExchange on tail.Next
 * and then advances _tail, helping forward a lagging tail. TryDequeue advances _head, and the
 * dequeued node becomes the new sentinel.
 */
using System.Collections.Generic;
using System.Threading;

public class LockFreeQueue<T>
{
	private sealed class Node
	{
		public readonly T Item;
		public Node Next;
		
		public Node(T item)
		{
			Item = item;
		}
	}
	
	private volatile Node _head;
	private volatile Node _tail;

	public LockFreeQueue()
	{
		_head = _tail = new Node(default(T));
	}

	public List<T> CopyToList()
	{
		List<T> list = new List<T>();

		Node head = _head.Next;
		while(head != null) {
			list.Add(head.Item);
			head = head.Next;
		}

		return list;
	}
	
	public void Enqueue(T item)
	{
		var newNode = new Node(item);
		
		while (true)
		{
			var tail = _tail;

			if (Interlocked.CompareExchange(ref tail.Next, newNode, null) == null)
			{
				Interlocked.CompareExchange(ref _tail, newNode, tail);
				break;
			}else{
				Interlocked.CompareExchange(ref _tail, tail.Next, tail);
			}
		}
	}
	
	public bool TryDequeue(out T item)
	{
		while (true)
		{
			var head = _head;
			var tail = _tail;
			var first = head.Next;

			if (head == tail)
			{
				if (first == null)
				{
					item = default(T);
					return false;
				}

				Interlocked.CompareExchange(ref _tail, first, tail);
			}
			else
			{
				item = first.Item;

				if (Interlocked.CompareExchange(ref _head, first, head) == head)
				{
					return true;
				}
			}
		}
	}
}
