/*
 * One player reply in a dialog: parent is the owning dialog's id, and forward lists the dialog ids
 * it may lead to, tried in order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ConversationResponse
{
    public int parent;
    
	public string text = string.Empty;

    public List<int> forward = new List<int>();
    public List<int> copiedLink = new List<int>();

	public string comment = string.Empty;

    public string check = string.Empty;
    public string action = string.Empty;
    public string otherAction = string.Empty;
}
