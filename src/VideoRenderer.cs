/*
 * Loads a movie texture on the main thread and plays it when drawn. Load clears both flags first,
 * then the queued load sets either loaded or failed. Draw does nothing until loaded is true.
 */
using UnityEngine;

public class VideoRenderer
{
    private bool loaded = false;
    private bool failed = false;
    private MovieTexture movieTexture = null;

    public VideoRenderer()
    {
    }

    public void Load(string moviePath)
    {
        loaded = false;
        failed = false;
        ThreadEvents.Main(delegate
        {
            movieTexture = gc.system.getContent().Load<MovieTexture>(moviePath);
            if (movieTexture != null) loaded = true;
            else failed = true;
        });
    }

    public void Draw(float x, float y, float width, float height, Color color)
    {

        if (!loaded) return;

        GL.Color(color);
        GL.Begin(GL.QUADS);

        this.movieTexture.Play();

        GL.End();
    }


}
