using System;
using System.Linq;
using Lidgren.Network;

public class Timer {
    public static double _last = 0;
    /// <summary>
    /// The clock starts at 1, not 0, because pausedAt uses 0 to mean not paused. While time stays
    /// above 0, a real pause time is never 0.
    /// </summary>
    public static double time = 1.0;
    public static double timeScale = 1.0;
    public static double maxStep = 0.05;

    /// <summary>
    /// Ticks the time value.
    /// Call once per frame, since it calculates
    /// the delta between now and the last tick.
    /// </summary>
    public static void step() {
        double now = NetTime.Now;
        double delta = now - _last;

        // Each step adds at most maxStep before scaling, so a 2-second hitch advances the clock by
        // only 0.05 × timeScale. The first call, with _last still 0, is clamped the same way.
        time += Math.Min(delta, maxStep) * timeScale;
        _last = now;
    }

    private static Random rand = new Random();
    double target;
    double start;
    double last;
    double pausedAt;

    /// <summary>
    /// Initializes a new instance of the <see cref="Timer"/> class.
    /// </summary>
    /// <param name="seconds">Seconds.</param>
    public Timer(double seconds) {
        this.start = time;
        this.last = time;
        this.target = seconds;
    }
    public Timer(double start, double target) {
        this.start = start;
        this.last = start;
        this.target = target;
    }

    public double getStart() {
        return this.start;
    }

    public double getTarget() {
        return this.target;
    }

    /// <summary>
    /// Sets the target time and resets the start time to the current time.
    /// </summary>
    /// <param name='seconds'>
    /// Seconds in the future when the timer will expire.
    /// </param>
    public void set(double seconds) {
        this.target = seconds;
        this.start = time;
        // Clearing pausedAt here also ends a pause, without the start shift that unpause applies.
        this.pausedAt = 0;
    }

    /// <summary>
    /// Resets the timer expiration to the expiration time to the current
    /// time + the expiration (making it expire equiv. to when it was
    /// initialized).
    /// </summary>
    public void reset() {
        this.start = time;
        this.pausedAt = 0;
    }

    /// <summary>
    /// Calculate the amount of elapsed time since the
    /// last tick.<br/>
    /// To use as a periodic event that gets called once a second,
    /// for example, use code like this:<br/>
    /// <br/>
    /// if (timer.tick() > 1) { dostuff... }
    /// </summary>
    /// <returns>The amount of time that has elapsed since the last tick</returns>
    public double tick() {
        double delta = time - last;
        last = time;
        // last advances even while paused, so time spent paused is dropped rather than returned on
        // the next tick.
        return ((this.pausedAt == 0) ? delta : 0);
    }

    /// <summary>
    /// Has the timer expired? Means that current elapsed time >
    /// expiration time. To check if it next expires, then call
    /// <code>reset()</code>.
    /// </summary>
    /// <returns>true if expired, false otherwise</returns>
    public bool expired() {
        return this.delta() > 0;
    }

    /// <summary>
    /// Has the timer expired? Means that current elapsed time >
    /// expiration time. To check if it next expires, then call
    /// <code>reset()</code>.
    /// </summary>
    /// <returns>the amount of time past the timer was past time was expired</returns>
    public double delta() {
        // Negative while running, zero at expiry and positive afterwards; frozen at the pause time
        // while paused. Example: start 10, target 2.5 and time 11 give -1.5.
        return (this.pausedAt == 0) ? time - start - target : this.pausedAt - start - target;
    }

    public float ratio() {
        // Fraction of target elapsed: the example above gives 1 - 1.5 / 2.5 = 0.4. It exceeds 1
        // after expiry, and target must be non-zero.
        return 1 - (float)(-this.delta() / target);
    }

    public void reverse() {
        // Moves start so the elapsed time becomes the time that was left, mirroring progress: a
        // ratio of 0.4 becomes 0.6.
        this.start = time + this.delta();
    }

    public void pause() {
        if (this.pausedAt == 0) {
            this.pausedAt = time;
        }
    }

    public void unpause() {
        if (this.pausedAt != 0) {
            // Pushes start forward by the paused span, so the pause does not count as elapsed
            // time.
            this.start += time - this.pausedAt;
            this.pausedAt = 0;
        }
    }

    public bool isPaused() {
        return (this.pausedAt != 0);
    }

    /// <summary>
    /// Forces the timer to be complete.
    /// </summary>
    public void forceDone() {
        // Leaves delta at exactly 0, so expired() stays false until the clock next advances.
        this.start = time - this.target;
    }

    /// <summary>
    /// Randomizes the start of the timer so it is
    /// somewhere in the middle of its lifetime.
    /// </summary>
    public void randomize() {
        // The remaining time ends up between 0 and twice target.
        this.start = time + rand.Range((float)(-target), (float)target);
    }
}
