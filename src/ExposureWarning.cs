/*
 * Draws a horizontal warning strip at exposureDepth, one tile per unit across twice xrange around
 * the screen centre. The strip is tinted differently once the player is deeper than that depth,
 * and the label is drawn at xstart-16.
 */
using UnityEngine;

public class ExposureWarning {

    Image warning = new Image("NoEnvironmentProof");

    Image text = new Image("NoEnvironmentProofText");

	public void draw(float xstart, float ystart, float xrange, float yrange, float exposureDepth, float playerDepth) {
		Vector2 center = gc.system.WorldScreenCenter;
		
		GL.Begin(GL.QUADS);
		
		if (playerDepth > exposureDepth) {
			GL.Color(new Color(Mathf.Lerp(0.33f,0.50f,Mathf.Cos(Time.deltaTime)),1f,1f,1f));
		} else {
			GL.Color(new Color(0.33f,1f,1f,1f));
		}
		
		for (int i=0;i<xrange*2;i++) {
			warning.draw(i+center.x-xrange,exposureDepth,0,0,1f);
		}
		GL.End();
		
		GL.Begin(GL.QUADS);
		GL.Color(Color.white);
		
		text.draw(xstart-16,exposureDepth,0,0,1f);
		
		GL.End();
	
	}
}
