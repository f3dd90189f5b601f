/*
 * Plays sounds from a fixed pool of AudioSource channels. Play calls build a SoundInstance and,
 * unless running as a server, put it on the newSounds queue. Update moves queued instances into
 * the live list and gives each waiting instance a free channel, loading its clip once into the
 * cache. It copies settings whenever needUpdate is set and returns the channel when the sound
 * finishes or is stopped. Callers keep the returned instance to change properties or call Stop,
 * and Update applies those changes on its next pass.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Sound
{
    /// <summary>
    /// Parent object that groups the channel GameObjects.
    /// </summary>
    GameObject host;
    /// <summary>
    /// Indexes into this array are what freeChannels holds and what SoundInstance.channel stores.
    /// </summary>
    AudioSource[] channels;

    /// <summary>
    /// The key is the path without the "sound/" prefix, so each clip is loaded from content once
    /// and then reused.
    /// </summary>
    Dictionary<string, AudioClip> cache = new Dictionary<string, AudioClip>();

    System.Random random = new System.Random();

    /// <summary>
    /// Holds the indexes of idle channels. Update takes them out and puts them back when a sound
    /// ends.
    /// </summary>
    LockFreeQueue<int> freeChannels = new LockFreeQueue<int>();
    /// <summary>
    /// Play methods only enqueue here; the live sounds list is touched by Update alone.
    /// </summary>
    LockFreeQueue<SoundInstance> newSounds = new LockFreeQueue<SoundInstance>();

    /// <summary>
    /// Live instances, both playing and still waiting for a channel.
    /// </summary>
    LinkedList<SoundInstance> sounds = new LinkedList<SoundInstance>();

    /// <summary>
    /// channelCount limits how many sounds can play at once. With 0, sounds never get a channel and
    /// stay listed until stopped.
    /// </summary>
    public Sound(int channelCount)
    {
        host = new GameObject("Audio Channels");
        channels = new AudioSource[channelCount];
        for (int i = 0; i < channelCount; ++i)
        {
            GameObject channel = new GameObject("Channel" + i.ToString(), typeof(AudioSource));
            channel.transform.parent = host.transform;
            channels[i] = channel.GetComponent<AudioSource>();
            // The channel starts only when Update calls Play on it.
            channels[i].playOnAwake = false;
            freeChannels.Enqueue(i);
        }
    }

    public SoundInstance Play2D(string path, float volume)
    {
        SoundInstance sound = new SoundInstance() { path = path, Volume = volume, SpatialBlend = 0 };
        // On a server the instance is returned but never queued, so it never plays and done is
        // never set.
        if (SettingsInitializer.server) return sound;

        newSounds.Enqueue(sound);
        return sound;
    }

    /// <summary>
    /// Positional overload; SpatialBlend keeps the instance default of 1, which is fully 3D in
    /// Unity.
    /// </summary>
    public SoundInstance Play(string path, float volume, float pitch, float dopplerLevel, float minDistance, float maxDistance, int priority, AudioRolloffMode rollOffMode, Vector2 position)
    {
        SoundInstance sound = new SoundInstance()
        {
            path = path,
            Volume = volume,
            Pitch = pitch,
            DopplerLevel = dopplerLevel,
            MinDistance = minDistance,
            MaxDistance = maxDistance,
            Priority = priority,
            RollOffMode = rollOffMode,
            Position = position
        };

        if (SettingsInitializer.server) return sound;

        newSounds.Enqueue(sound);
        return sound;
    }

    // Play a 2D sound.
    public SoundInstance Play(string path, float volume)
    {
        SoundInstance sound = new SoundInstance() { path = path, Volume = volume, SpatialBlend = 0 };

        if (SettingsInitializer.server) return sound;

        newSounds.Enqueue(sound);
        return sound;
    }

    public SoundInstance Play(SoundData data, bool is2D = true)
    {
        if (data == null)
        {
            Debug.LogError("Tangible is trying to access a null sound data entry. You probably have a tangible which is referencing a non-existent sound. Check your tangibles for missing sounds in the tangible manager.");
            // The fresh instance is not queued, so nothing plays.
            return new SoundInstance();
        }

        // When either random bound is nonzero, "_n" is appended, where Random.Next excludes the
        // upper bound. For example, min 1 and max 4 give path_1 to path_3; a max below the min
        // makes Next throw.
        string actualPath = data.soundPath;

        // Get a random sound
        if (data.randomMin != 0 || data.randomMax != 0)
            actualPath += "_" + random.Next(data.randomMin, data.randomMax);

        SoundInstance sound = new SoundInstance()
        {
            path = actualPath,
            Volume = data.volume,
            Pitch = data.pitch,
            DopplerLevel = data.dopplerLevel,
            MinDistance = data.minDistance,
            MaxDistance = data.maxDistance,
            Priority = data.priority,
            RollOffMode = data.rollOff
        };

        if (!is2D) sound.SpatialBlend = 0;

        if (SettingsInitializer.server) return sound;

        newSounds.Enqueue(sound);
        return sound;
    }

    public SoundInstance Play(SoundData data, Vector2 position)
    {
        // Unlike the other overload, a null entry returns an unqueued instance without logging.
        if (data == null) return new SoundInstance();

        string actualPath = data.soundPath;

        // Get a random sound
        if (data.randomMin != 0 || data.randomMax != 0)
            actualPath += "_" + random.Next(data.randomMin, data.randomMax);

        SoundInstance sound = new SoundInstance()
        {
            path = actualPath,
            Volume = data.volume,
            Pitch = data.pitch,
            DopplerLevel = data.dopplerLevel,
            MinDistance = data.minDistance,
            MaxDistance = data.maxDistance,
            Priority = data.priority,
            RollOffMode = data.rollOff,
            Position = position
        };

        if (SettingsInitializer.server) return sound;

        newSounds.Enqueue(sound);
        return sound;
    }

    public void Update()
    {
        SoundInstance sound = null;
        // The queue is drained first so sounds added since the last pass can get a channel in this
        // same pass.
        while (newSounds.TryDequeue(out sound))
        {
            sounds.AddLast(sound);
        }

        LinkedListNode<SoundInstance> node = sounds.First;
        while (node != null)
        {
            bool kill = false;

            sound = node.Value;
            // -1 means the sound has no channel yet. It is retried on each pass in list order, so
            // older waiting sounds get freed channels first.
            if (sound.channel == -1)
            {
                int channelIndex = -1;
                if (freeChannels.TryDequeue(out channelIndex))
                {
                    AudioSource channel = channels[channelIndex];
                    sound.channel = channelIndex;
                    if (cache.ContainsKey(sound.path))
                    {
                        channel.clip = cache[sound.path];
                    }
                    else
                    {
                        channel.clip = gc.system.getContent().Load<AudioClip>("sound/" + sound.path);
                        cache.Add(sound.path, channel.clip);
                    }
                    channel.Play();
                    // Setting needUpdate makes the block below copy every setting onto the channel
                    // in this same pass.
                    sound.needUpdate = true;
                }
            }
            if (sound.channel != -1)
            {
                AudioSource channel = channels[sound.channel];

                // Settings are pushed only when something changed; the property setters raise the
                // flag only for a different value.
                if (sound.needUpdate)
                {
                    channel.volume = sound.Volume;
                    channel.pitch = sound.Pitch;
                    channel.spatialBlend = sound.SpatialBlend;
                    channel.dopplerLevel = sound.DopplerLevel;
                    channel.priority = sound.Priority;
                    channel.rolloffMode = sound.RollOffMode;
                    channel.transform.position = sound.Position;

                    channel.loop = sound.loop;
                    channel.priority = 50;

                    // If the max distance is not above the min, both are set to the max. For
                    // example, min 600 and max 500 both become 500.
                    if (sound.MaxDistance > sound.MinDistance)
                    {
                        channel.maxDistance = sound.MaxDistance;
                        channel.minDistance = sound.MinDistance;
                    }
                    else
                    {
                        channel.maxDistance = sound.MaxDistance;
                        channel.minDistance = sound.MaxDistance;
                    }

                    sound.needUpdate = false;
                }

                // Copies the playback position back to the instance so callers can read it.
                sound.time = channel.time;
                // A non-looping sound ends when its channel stops playing; a looping one stays
                // until stopped.
                if (!channel.isPlaying && !sound.loop) kill = true;
            }

            if (sound.stopped) kill = true;

            if (kill)
            {
                // The next node is taken before removal so the loop can keep walking the list.
                var toRemove = node;
                node = node.Next;
                sounds.Remove(toRemove);

                sound.done = true;
                if (sound.channel != -1)
                {
                    // The channel is stopped and its index returned to the pool for the next
                    // waiting sound.
                    channels[sound.channel].Stop();
                    freeChannels.Enqueue(sound.channel);
                }
            }
            else
            {
                node = node.Next;
            }
        }
    }

    /// <summary>
    /// This only flags each instance; Update does the actual stopping and releases the channels.
    /// Sounds still in newSounds are not in this list and are not flagged.
    /// </summary>
    public void StopAllSounds()
    {
        for (var node = sounds.First; node != null; node = node.Next)
        {
            node.Value.Stop();
        }
    }
}

[FactoryAttribute("Tangibles", "sound")]
public class SoundData : TangibleData
{
    /// <summary>
    /// Read from the "sound" key and resolved under the "sound/" content folder.
    /// </summary>
    public string soundPath = string.Empty;

    public float volume = 1;

    public float pitch = 1;

    public float dopplerLevel = 1;

    // between 0 and 256, 0 most important, 128 default, 256 least important.
    public int priority = 128;

    public float minDistance = 1;

    public float maxDistance = 500;

    public AudioRolloffMode rollOff;

    // only used for random sounds.
    public int randomMin;
    public int randomMax;

    /// <summary>
    /// Each float setting is first read as a float. If that read fails, it is read as an int and
    /// converted, so "volume": 2 can become 2.0.
    /// </summary>
    public SoundData(LitJson.JsonData json)
        : base(json)
    {
        getString(json, "sound", out soundPath);
        int i = 0;
        if (!getFloat(json, "volume", out volume, 1.0f)) if (getInt(json, "volume", out i, 0)) volume = i;
        if (!getFloat(json, "pitch", out pitch, 1.0f)) if (getInt(json, "pitch", out i, 0)) pitch = i;
        if (!getFloat(json, "dopplerLevel", out dopplerLevel, 1.0f)) if (getInt(json, "dopplerLevel", out i, 0)) dopplerLevel = i;
        getInt(json, "priority", out priority, 128);
        if (!getFloat(json, "minDistance", out minDistance, 1.0f)) if (getInt(json, "minDistance", out i, 0)) minDistance = i;
        if (!getFloat(json, "maxDistance", out maxDistance, 500.0f)) if (getInt(json, "maxDistance", out i, 0)) maxDistance = i;
        getEnum<AudioRolloffMode>(json, "rollOff", out rollOff);
        getInt(json, "randomMin", out randomMin);
        getInt(json, "randomMax", out randomMax);
    }
}

/// <summary>
/// Shared between the caller that started the sound and Sound.Update. Each property setter raises
/// needUpdate so the change reaches the channel.
/// </summary>
public class SoundInstance
{
    private float pitch = 1;
    private float volume;
    /// <summary>
    /// The default of 1 is fully 3D; the 2D Play methods set it to 0.
    /// </summary>
    private float spatialBlend = 1;
    private float dopplerLevel;
    private float minDistance = 1;
    private float maxDistance = 500;
    private int priority = 128;
    private AudioRolloffMode rollOffMode;
    public bool loop;
    private Vector2 position;

    /// <summary>
    /// -1 means no channel has been assigned yet.
    /// </summary>
    public int channel = -1;
    public string path = string.Empty;
    public float time;

    public bool stopped;

    public bool needUpdate;
    /// <summary>
    /// Set by Update when the sound is removed and its channel released.
    /// </summary>
    public bool done;

    public SoundInstance()
    {
    }

    public float Volume
    {
        get { return this.volume; }
        // The value is compared first so writing the same value does not resend the settings.
        set { if (this.volume != value) { this.volume = value; this.needUpdate = true; } }
    }

    public float Pitch
    {
        get { return this.pitch; }
        set { if (this.pitch != value) { this.pitch = value; this.needUpdate = true; } }
    }

    public float DopplerLevel
    {
        get { return this.dopplerLevel; }
        set { if (this.dopplerLevel != value) { this.dopplerLevel = value; this.needUpdate = true; } }
    }

    public float SpatialBlend
    {
        get { return this.spatialBlend; }
        set { if (this.spatialBlend != value) { this.spatialBlend = value; this.needUpdate = true; } }
    }

    public float MinDistance
    {
        get { return this.minDistance; }
        set { if (this.minDistance != value) { this.minDistance = value; this.needUpdate = true; } }
    }
    public float MaxDistance
    {
        get { return this.maxDistance; }
        set { if (this.maxDistance != value) { this.maxDistance = value; this.needUpdate = true; } }
    }

    public AudioRolloffMode RollOffMode
    {
        get { return this.rollOffMode; }
        set { if (this.rollOffMode != value) { this.rollOffMode = value; this.needUpdate = true; } }
    }

    public int Priority
    {
        get { return this.priority; }
        set { if (this.priority != value) { this.priority = value; this.needUpdate = true; } }
    }

    public Vector2 Position
    {
        get { return this.position; }
        set { if (this.position != value) { this.position = value; this.needUpdate = true; } }
    }

    /// <summary>
    /// Update sees the flag on its next pass, then removes the instance and stops its channel.
    /// </summary>
    public void Stop()
    {
        this.stopped = true;
        this.needUpdate = true;
    }
}
