/*
 * Holds one conversation as a dictionary of dialogs keyed by id, read from JSON through the base
 * TangibleData helpers and written back with ParseToJson. Dialogs link to one another through each
 * response's forward list of ids, and only root dialogs can open a conversation. Saving first
 * prunes non-root dialogs that no other dialog links to, then rebuilds the whole dialog array into
 * rootJson along with the name, voice and lastDialogID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LitJson;

using Jurassic;
using Jurassic.Library;
using UnityEngine;

[FactoryAttribute("Tangibles", "conversation")]
public class ConversationData : TangibleData
{
	public Dictionary<int, ConversationDialog> dialogs;//object list of dialogs

	public string voice;
	public string displayName;

    /// <summary>
    /// lastDialogID defaults to 1 and is saved and reloaded as is; nothing in this class changes
    /// it.
    /// </summary>
    public int lastDialogID = 1;

    public ConversationData(JsonData data)
        : base(data)
	{
		getString(data, f.S.A.jn(-1639525979), out this.voice);
		getString(data, f.S.A.jn(-1639525975), out this.displayName);
		getDialogs(data, f.S.A.jn(-1639526009));

        getInt( data, f.S.A.jn(-1639525901), out this.lastDialogID );

        // With no dialog array in the JSON, a single empty root dialog with id 0 is created and
        // written straight back; after either path dialog 0 is forced to be a root, so loaded JSON
        // must contain a dialog with id 0 or the indexer throws.
        if(dialogs == null)
        {
            dialogs = new Dictionary<int, ConversationDialog>();
            dialogs.Add(0, new ConversationDialog
            {
                rootDialog = true
            });

            this.ParseToJson();
        }

        //obselete dialogs have no root = true field
        dialogs[0].rootDialog = true;
	}

    public void ParseToJson()
    {
        JsonData dialogJsonData = new JsonData();
        dialogJsonData.SetJsonType(JsonType.Array);

        // Pruning happens before serialising, so abandoned dialogs are never written.
        RemoveAbandonDialogs();

        foreach (ConversationDialog dialog in dialogs.Values)
        {
            JsonData objData = new JsonData();
            objData.SetJsonType(JsonType.Object);

            objData[f.S.A.jn(-1639525906)] = dialog.text;
            // Mood is stored as its enum name.
            objData[f.S.A.jn(-1639525931)] = dialog.mood.ToString();
            objData[f.S.A.jn(-1639525928)] = dialog.id;
            objData[f.S.A.jn(-1639525951)] = dialog.comment;
            objData[f.S.A.jn(-1639518952)] = dialog.check;
            objData[f.S.A.jn(-1639524813)] = dialog.action;
            objData[f.S.A.jn(-1639524828)] = dialog.otherAction;
            objData[f.S.A.jn(-1639524846)] = dialog.rootDialog;
			objData[f.S.A.jn(-1639524861)] = dialog.converserViewImage;

            JsonData responseData = new JsonData();
            responseData.SetJsonType(JsonType.Array);

            for(int i=0; i<dialog.responses.Length; i++ )
            {
                JsonData respData = new JsonData();
                respData.SetJsonType(JsonType.Object);

                JsonData forwardData = new JsonData();
                forwardData.SetJsonType(JsonType.Array);
                // Empty forward and copiedLink lists are still written as empty arrays.
                respData[f.S.A.jn(-1639524744)] = forwardData;
                for (int j = 0; j < dialog.responses[i].forward.Count; j++)
                {
                    forwardData.Add(dialog.responses[i].forward[j]);
                }

                respData[f.S.A.jn(-1639525906)] = dialog.responses[i].text;
                respData[f.S.A.jn(-1639525951)] = dialog.responses[i].comment;


                JsonData copiedData = new JsonData();
                copiedData.SetJsonType(JsonType.Array);
                respData[f.S.A.jn(-1639524758)] = copiedData;
                for (int j = 0; j < dialog.responses[i].copiedLink.Count; j++)
                {
                    copiedData.Add(dialog.responses[i].copiedLink[j]);
                }

                respData[f.S.A.jn(-1639518952)] = dialog.responses[i].check;
                respData[f.S.A.jn(-1639524813)] = dialog.responses[i].action;
                respData[f.S.A.jn(-1639524828)] = dialog.responses[i].otherAction;

                responseData.Add(respData);
            }

            objData[f.S.A.jn(-1639524773)] = responseData;

            dialogJsonData.Add(objData);
        }

        // rootJson comes from the base class; these keys match the ones the constructor and
        // getDialog read, so a saved conversation loads back the same.
        rootJson[f.S.A.jn(-1639525975)] = displayName;
        rootJson[f.S.A.jn(-1639525979)] = voice;
        rootJson[f.S.A.jn(-1639526009)] = dialogJsonData;
        rootJson[f.S.A.jn(-1639525901)] = this.lastDialogID;
    }

    void RemoveAbandonDialogs()
    {
        // Only one pass is made, so a dialog linked only from a dialog removed in the same pass
        // survives until the next save. With root 0 not linking to 1 and 1 linking to 2, dialog 1
        // is removed now and dialog 2 only on the following call.
        List<ConversationDialog> removeList = new List<ConversationDialog>();

        foreach (ConversationDialog dialog in dialogs.Values)
        {
            //skip rooted dialogs
            if (dialog.rootDialog)
                continue;

            //find other dialogs linked to this one
            //  to check if this dialog is abandon
            bool linked = false;
            foreach (ConversationDialog otherDialog in dialogs.Values)
            {
                // A dialog's links to itself do not count as being linked.
                if (dialog == otherDialog)
                    continue;

                foreach (ConversationResponse response in otherDialog.responses)
                {
                    if (response.forward.Contains(dialog.id))
                    {
                        linked = true;
                        break;
                    }
                }
            }

            if (linked)
                continue;

            removeList.Add(dialog);
        }

        foreach (ConversationDialog dialog in removeList)
        {
            dialogs.Remove(dialog.id);
        }
    }

    private void getDialogs(JsonData data, string tag)
	{
		if (data.Contains(tag) && data[tag].IsArray)
		{
			// Each load replaces the dictionary; a duplicate dialog id makes Add throw.
			dialogs = new Dictionary<int, ConversationDialog>();
			for (int i = 0; i < data[tag].Count; i++)
			{
                ConversationDialog diag = new ConversationDialog();
				getDialog(data[tag][i], ref diag);
				dialogs.Add(diag.id, diag);
			}
		}
	}
	
	private void getDialog(JsonData data, ref ConversationDialog dialog)
	{
		getString(data, f.S.A.jn(-1639525906), out dialog.text);
        getEnum<ConversationMood>(data, f.S.A.jn(-1639525931), out dialog.mood);

        // id is read before the responses so each response's parent can be set from it.
        getInt(data, f.S.A.jn(-1639525928), out dialog.id);
        getBoolean(data, f.S.A.jn(-1639524846), out dialog.rootDialog);

        getString(data, f.S.A.jn(-1639518952), out dialog.check);
        getString(data, f.S.A.jn(-1639524813), out dialog.action);
        getString(data, f.S.A.jn(-1639524828), out dialog.otherAction);
		getString(data, f.S.A.jn(-1639525951), out dialog.comment);
		getString(data, f.S.A.jn(-1639524861), out dialog.converserViewImage);

        // A dialog without a responses array keeps its default empty array.
        if (data.Contains(f.S.A.jn(-1639524773)) && data[f.S.A.jn(-1639524773)].IsArray)
		{
            dialog.responses = new ConversationResponse[data[f.S.A.jn(-1639524773)].Count];

            for (int i = 0; i < data[f.S.A.jn(-1639524773)].Count; i++)
			{
                dialog.responses[i] = new ConversationResponse();
                dialog.responses[i].parent = dialog.id;
				getResponse(data[f.S.A.jn(-1639524773)][i], ref dialog.responses[i]);
			}
		}
	}
	
	private void getResponse(JsonData data, ref ConversationResponse response)
	{
		// Missing forward or copiedLink arrays leave the response's default empty lists in place.
		if (data.Contains(f.S.A.jn(-1639524744)) && data[f.S.A.jn(-1639524744)].IsArray)
		{
            response.forward = new List<int>();

            for (int i = 0; i < data[f.S.A.jn(-1639524744)].Count; i++ )
            {
                int test = 0;
                getInt(data[f.S.A.jn(-1639524744)], i, out test);
                response.forward.Add(test);
            }
		}


        getString(data, f.S.A.jn(-1639525906), out response.text);
        getString(data, f.S.A.jn(-1639525951), out response.comment);
		


        if (data.Contains(f.S.A.jn(-1639524758)) && data[f.S.A.jn(-1639524758)].IsArray)
		{
            response.copiedLink = new List<int>();

            for (int i = 0; i < data[f.S.A.jn(-1639524758)].Count; i++ )
			{
                int test = 0;
                getInt(data[f.S.A.jn(-1639524758)], i, out test);
                response.copiedLink.Add(test);
            }
		}

        getString(data, f.S.A.jn(-1639518952), out response.check);
        getString(data, f.S.A.jn(-1639524813), out response.action);
        getString(data, f.S.A.jn(-1639524828), out response.otherAction);
	}
}

/// <summary>
/// responses starts as an empty array, so a new dialog or one loaded without responses can still be
/// looped over.
/// </summary>
[System.Serializable]
public class ConversationDialog
{
    public int id;

    public string text = string.Empty;
    public ConversationResponse[] responses = new ConversationResponse[0];
    public ConversationMood mood;
    public string comment = string.Empty;

    public bool rootDialog;
    public string check = string.Empty;
    public string action = string.Empty;
    public string otherAction = string.Empty;

    public string converserViewImage = string.Empty;
}
