/*
 * Contract for a node that reports, for a caller-supplied context, whether it is walkable.
 */
using System;

namespace SettlersEngine
{
	public interface IPathNode<TUserContext>
	{
		Boolean IsWalkable(TUserContext inContext);
	}
}
