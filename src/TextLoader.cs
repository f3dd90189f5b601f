/*
 * Loads a text resource through the main thread's message queue and stores it. If loading throws,
 * it stores a marker string instead. The callback fires in both cases once Text is set.
 */
using UnityEngine;

public class TextLoader {
	private string text;
	private string textPath;
	public TextLoader( string textPath ) {
		this.textPath = textPath;
		this.text = "";
	}
	
	public string Text { get { return this.text; } }
	
	public void Load( onCallback readyCallback ) {
		
		ThreadEvents.AddThreadMessage( Threads.Main , delegate( ThreadMessage msg ) {
			try {
				TextAsset tas = (TextAsset) Resources.Load( textPath , typeof( TextAsset ) );
				this.text = tas.text;
				readyCallback();
			} catch( System.Exception e ) {
				this.text = "#TEXTLOADER " + textPath + " is missing.";
				readyCallback();
				Debug.LogError( e );
				return;
			}
		});
		
	}
}
