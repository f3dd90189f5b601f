using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one clip at a time from the "pressureAudio/&lt;name&gt;" folder. It always moves toward
/// the clip with the highest accumulated pressure, crossfades on each change and waits at least
/// minTransitionDelay between changes. On a server it does nothing.
/// </summary>
public class PressureSound
{
    private GameObject host;
    private AudioSource musicSource;
    private AudioClip[] audioClips;
    private float[] currentPressures;
    private Dictionary<string, int> audioIndexByName = new Dictionary<string, int>();
    public bool mute = false;
    public bool fullLoop = false;

    //boolean for whether it's playing one of the programatically selected songs
    bool transition = false;
    //timer for transitions
    float transitionTime = 0.0f;
    //Controls the minimum time between song changes
    public float minTransitionDelay = 10.0f;
    //Controls the transition fade in/out time
    public float fadeTransitionTime = 1.0f;

    float transitionDelay = 0.0f;

    int currentAudio = -1;
    int newAudio = -1;
    float loopDelay = 0;
    public float silentDelay = 10.0f;
    public float maxVolume = 0.3f;
    bool music = false;

    public PressureSound(string name)
    {
        // On a server no fields are created, so every public method must return early as well;
        // otherwise it would touch null arrays.
        if (SettingsInitializer.server) return;

        if (name == "music")
            music = true;

        host = new GameObject(name + "Sound", typeof(AudioSource));
        musicSource = host.GetComponent<AudioSource>();
        musicSource.priority = 0;
        musicSource.dopplerLevel = 0;

        UnityEngine.Object[] clips = gc.system.getContent().LoadAll("pressureAudio/" + name);
        audioClips = new AudioClip[clips.Length];
        currentPressures = new float[clips.Length];

        for (int i = 0; i < clips.Length; i++)
        {
            audioClips[i] = (AudioClip)clips[i];
            // Dictionary.Add throws on a duplicate key, so two clips with the same name make
            // construction fail.
            audioIndexByName.Add(clips[i].name, i);
        }
    }


    public void Update()
    {
        if (SettingsInitializer.server) return;
        //if mute, turn off the sound.
        if (this.mute)
        {
            musicSource.volume = 0;
            return;
        }

        //if we're not transitioning between songs yet
        if (!transition)
        {
            //if we may be changing the song

            if (transitionDelay == 0)
            {
                //Get the song with the highest current "pressure"
                float highest = 0.0f;
                // With all pressures at zero, clip 0 is chosen. The strict "<" keeps the lowest
                // index on ties.
                int chosen = 0;
                for (int i = 0; i < currentPressures.Length; i++)
                {
                    if (highest < currentPressures[i])
                    {
                        highest = currentPressures[i];
                        chosen = i;
                    }
                }

                if (chosen != currentAudio)
                {
                    //start a song change
                    newAudio = chosen;
                    // AddPressure normalizes after adding, so the new clip ends up dominant. For
                    // example, {0.5, 0.5} plus 1 on index 1 becomes {0.25, 0.75}.
                    AddPressure(newAudio, 1);
                    transition = true;
                }
                if (!musicSource.isPlaying)
                {
                    if (fullLoop)
                    {
                        musicSource.Play();
                        if (music && EGame.i.getOverworld() != null)
                        {
                            EGame.i.getOverworld().IncrementMusicTracks();
                        }
                    }
                    else
                    {
                        // A loopDelay of zero means no countdown is running. The first silent
                        // frame arms it with silentDelay, later frames count it down, and Play
                        // sets it back to zero.
                        if (loopDelay == 0)
                        {
                            loopDelay = silentDelay;
                        }
                        else
                        {
                            loopDelay -= Time.deltaTime;
                            if (loopDelay < 0)
                            {
                                musicSource.Play();
                                loopDelay = 0;
                                if (music && EGame.i.getOverworld() != null)
                                {
                                    EGame.i.getOverworld().IncrementMusicTracks();
                                }
                            }
                        }
                    }
                }
                musicSource.volume = maxVolume;
            }
                //If we aren't planning on changing songs yet, decrement the transition timer
            else
            {
                transitionDelay -= Time.deltaTime;
                if (transitionDelay < 0)
                {
                    transitionDelay = 0;
                }
            }
        }
            //If we are transitioning songs...
        else
        {
            //But we haven't changed songs yet
            if (currentAudio != newAudio)
            {
                //Fade out the current song
                transitionTime += Time.deltaTime;
                // Volume falls linearly from maxVolume to 0. Halfway through a 1 s fade at 0.3
                // max, it is 0.15.
                musicSource.volume = ((1 - (transitionTime / fadeTransitionTime))) * maxVolume;
                //If we're done fading, change the song and start playing the new one, reset our transition timer.
                if (transitionTime >= fadeTransitionTime || currentAudio == -1)
                {
                    currentAudio = newAudio;
                    musicSource.clip = audioClips[currentAudio];
                    musicSource.Play();
                    transitionTime = 0;
                }

            }
            //Otherwise fade in the new song
            else
            {
                transitionTime += Time.deltaTime;
                musicSource.volume = (transitionTime / fadeTransitionTime) * maxVolume;
                //If we've finished fading in the new song, re-start our transition delay timer.
                if (transitionTime >= fadeTransitionTime)
                {
                    transitionDelay = minTransitionDelay;
                    transition = false;
                    transitionTime = 0;

                }
            }
        }
    }

    public void AddPressure(string name, float amount)
    {
        if (SettingsInitializer.server) return;

        if (!audioIndexByName.ContainsKey(name)) { return; }
        int index = audioIndexByName[name];
        AddPressure(index, amount);


    }
    public void AddPressure(int index, float amount)
    {
        if (SettingsInitializer.server) return;

        // index is not range-checked and must be below audioClips.Length.
        currentPressures[index] += amount;
        //and normalize the entire thing to avoid infinitely increasing pressure
        float total = 0;
        for(int i =0; i< audioClips.Length; i++)
        {
            total += currentPressures[i];
        }
        // After every add the pressures are rescaled to sum to 1. For example, {2, 1, 1} becomes
        // {0.5, 0.25, 0.25}.
        for (int i = 0; i < audioClips.Length; i++)
        {
            currentPressures[i] = currentPressures[i] / total;
        }
    }
}
