/*
 * Keeps a list of lasers and draws them with immediate-mode GL in two passes: first every beam
 * under a photon material, then every hit flash under an edge material. Both materials use one
 * shader and differ only in texture. They are built at once when EGame.i is null, and otherwise
 * later on the main thread through ThreadEvents.Main, so Draw does nothing until they exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaserManager
{
	private Material laserPhoton;
	private Material laserEdge;
	private LinkedList<Laser> lasers = new LinkedList<Laser>();

	public LaserManager()
	{
        if(EGame.i == null)
        {
            laserPhoton = new Material(Shader.Find("Tangram/Laser/Photon Beam"));
            laserPhoton.mainTexture = Resources.Load<Texture2D>("Autotiles/color_particle_11");
            
            laserEdge = new Material(Shader.Find("Tangram/Laser/Photon Beam"));
            laserEdge.mainTexture = Resources.Load<Texture2D>("FX/RadiateFront");
        }
        else
        {
            ThreadEvents.Main(new onCallback(() =>
            {
                laserPhoton = new Material(Shader.Find("Tangram/Laser/Photon Beam"));
                laserPhoton.mainTexture = Resources.Load<Texture2D>("Autotiles/color_particle_11");

                laserEdge = new Material(Shader.Find("Tangram/Laser/Photon Beam"));
                laserEdge.mainTexture = Resources.Load<Texture2D>("FX/RadiateFront");
            }), null);
        }
	}

	public Laser AddLaser(LaserData laserData)
	{
		Laser laser = Laser.CreateLaser(laserData, this);
		// Contains walks the whole list, so a laser that is already held is not added a second
		// time.
		if (!this.lasers.Contains(laser))
		{
			this.lasers.AddLast(laser);
		}
		return laser;
	}

	public void AddLaser(Laser laser)
	{
		this.lasers.AddLast(laser);
	}

	public void Draw()
	{
        // Returns early while the main-thread callback has not yet built the materials, or while a
        // texture is missing.
        if (laserPhoton == null || laserPhoton.mainTexture == null)
        {
            return;
        }

        if (laserEdge == null || laserEdge.mainTexture == null)
        {
            return;
        }

        LinkedListNode<Laser> laserNode = this.lasers.First;
        // Mode 7 is GL.QUADS, so each group of four vertices the lasers emit forms one quad.
        GL.Begin(7);
        laserPhoton.SetPass(0);
		while (laserNode != null)
		{
			// Removed lasers are unlinked here, before the hit pass, so hits are drawn only for
			// lasers still in the list.
			if (Laser.IsRemoved(laserNode.Value))
			{
				LinkedListNode<Laser> nextNode = laserNode.Next;
				this.lasers.Remove(laserNode);
				laserNode = nextNode;
			}
			else
			{
				laserNode.Value.DrawBeams();
				laserNode = laserNode.Next;
			}
		}
        GL.End();
        
        GL.Begin(7);
        laserEdge.SetPass(0);
        laserNode = this.lasers.First;
        while (laserNode != null)
        {
            laserNode.Value.DrawHits();
            laserNode = laserNode.Next;
        }
        GL.End();
	}
}
