/*
 * Connects the conversation UI to gameplay: Bind registers Select for calls from the UI's
 * JavaScript, and ShowConversation plays the voice line and then, on the main thread, opens the
 * dialog or closes it when given null.
 */
using System;

using Coherent.UI.Binding;

public class ConversationUIAPI
{
    public ConversationUIAPI() { }

    public static void Bind()
    {
		//when the player selects a dialog method, called from the coherent js library
		UIManager.v.BindCall(f.S.A.jn(-1639524636), new Action<int>(Select));
    }

    private static void Select(int index)
    {
        // A client sends the choice to the server; otherwise it is applied directly.
        if(gc.net.IsClient)
        {
            EGame.i.getLocalPlayer().Container.currentConversation.SendSelectedResponse(index);
        }
        else
        {
            EGame.i.getLocalPlayer().Container.currentConversation.SelectedResponse(index);
        }
    }

    public static void ShowConversation(ConversationInfo info)
    {
        if (UIManager.v == null)
            return;

        if (info != null)
        {
            // The sound name joins the voice with the lower-cased mood name.
            gc.system.sound.Play(f.S.A.jn(-1639524646) + info.voice + f.S.A.jn(-1639521387) + info.mood.ToString().ToLower(), 1.0f);
        }

        ThreadEvents.Main(delegate()
        {
            if (info == null)
            {
                UIManager.v.TriggerEvent(f.S.A.jn(-1639524713));
            }
            else
            {
                UIManager.v.TriggerEvent(f.S.A.jn(-1639524724), info);
            }
        });
    }
}
