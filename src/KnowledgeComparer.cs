/*
 * Orders knowledge entries by ascending xpRequirement, so 100 sorts before 250.
 */
using System;
using System.Collections.Generic;

public class KnowledgeComparer : IComparer<KnowledgeData>
{
	public int Compare(KnowledgeData x, KnowledgeData y)
	{
		return x.xpRequirement.CompareTo( y.xpRequirement );
	}
}
