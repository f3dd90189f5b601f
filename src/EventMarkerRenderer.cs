/*
 * Keeps a list of event markers and draws rotating arrows around each one. Handlers registered
 * through AddCheckMarkEvent act as a filter in add, and reset empties the list.
 */
using UnityEngine;
using System;


public class EventMarkerRenderer
{
    private Image arrowMarker;
    private float rotationTimer;
	private BetterList<IEventMarker> eventMarkers = new BetterList<IEventMarker>();
    
    private event OnCheckMark onCheckMarked;
    public void AddCheckMarkEvent(OnCheckMark onCheckMarked)
    {
        this.onCheckMarked += onCheckMarked;
        // The invocation list is cached here so add can call each handler without rebuilding it.
        delegates = this.onCheckMarked.GetInvocationList();

    }
    System.Delegate[] delegates;
	object[] parameter = new object[1];
    public EventMarkerRenderer()
    {
        arrowMarker = new Image("Interface/arrowMarker");
    }

    public void add(IEventMarker marker)
    {
        if(onCheckMarked != null)
        {
            bool stopAdding = false;
            // A single shared array carries the marker to each handler, which is invoked by
            // reflection; the first handler that returns true lets the marker in, and if none does
            // it is dropped.
            parameter[0] = marker;
            for(int i=0; i<delegates.Length; i++)
            {
                if ((bool)delegates[i].Method.Invoke(delegates[i].Target, parameter))
                {
                    stopAdding = true;
                    break;
                }
            }

            if (!stopAdding)
                return;
        }

        eventMarkers.Add(marker);
    }

    public void reset()
    {
        eventMarkers.Clear();
    }

    public void draw(int xstart, int ystart, int xrange, int yrange)
    {
        // rotationTimer grows by two per second of frame time and sets the arrow angle in radians.
        rotationTimer += Time.deltaTime * 2;

        // All arrows are drawn inside one quad batch.
        GL.Begin(GL.QUADS);
        GL.Color(Color.white);
        for (int index = 0; index < eventMarkers.size; index++)
        {
            IEventMarker marker = eventMarkers[index];

            Vector2 origin = marker.GetPosition();

            float radOffsetFromMarker = 3f;

            // Three arrows per marker, each placed 3 units from the marker along theta and rotated
            // to theta in degrees plus 90.
            for (int deg = 0; deg < 3; deg++)
            {
                float theta = rotationTimer + (float)(deg * 90);
                Vector2 dir = AngleToVector(theta) * radOffsetFromMarker;
                arrowMarker.draw(origin.x + dir.x, origin.y + dir.y, 0, 0, theta * Mathf.Rad2Deg + 90, false, false);
            }
        }
        GL.End();
    }

    public Vector2 AngleToVector(float angle)
    {
        // Example: angle 0 gives (1, 0).
        return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
    }
}
