/*
 * Routes sound requests to three groups of clips picked by name. The solo group gives each playing
 * sound its own AudioSource, added at runtime to the emitting object or to a holder and tracked by
 * key. Those keys are pruned and their sources destroyed every frame once playback stops. The
 * shared group fires one-shots on a single AudioSource, and the music group swaps clips on its own
 * source. On Start and after each scene load, every found Button gets the click sound as a
 * listener.
 */
using System.Collections.Generic;
using System.Linq;
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;
using UnityEngine.UI;

public class AudioManager : Singleton<AudioManager>
{
    #region Private variables

    #region Music
    /// <summary>
    /// Inspector edits write this field directly and do not reach the music source; only the
    /// property setter pushes the value into musicAudios.
    /// </summary>
    [SerializeField] private float _musicSourceVolume = 0f;
    #endregion

    /// <summary>
    /// Sounds that each need their own AudioSource, so they can be placed on an object, pitched or
    /// stopped one by one.
    /// </summary>
    [SerializeField] private SingleOutputSingleSourceAudio soloSourceAudios = new SingleOutputSingleSourceAudio();

    /// <summary>
    /// Sounds played as one-shots on a single source: they may overlap, but none can be stopped on
    /// its own.
    /// </summary>
    [SerializeField] private SingleOutputMultipleSourcesAudio sharedSourceAudios =
        new SingleOutputMultipleSourcesAudio();

    [SerializeField] private MusicAudio musicAudios = new MusicAudio();

    #endregion


    #region Properties

    public float musicSourceVolume
    {
        get => _musicSourceVolume;
        set
        {
            _musicSourceVolume = value;
            musicAudios.SetVolume(value);
        }
    }

    #endregion


    #region Unity events

    //NOTE: AudioManager instance lifespan = game lifespan, OnDestroy & OnDisable not called. in else case, unregister play event to prevent memoryleak

    void Start()
    {
        this.RegisterButtonClicks();
    }

    void Update()
    {
        // Without this per-frame pruning, finished keys would stay in the dictionary. Play(name)
        // would then refuse to replay the sound, and non-stoppable keys would keep gaining numeric
        // suffixes.
        soloSourceAudios.UpdateAudioSources();
    }

    #endregion


    #region SISO

    /// <summary>
    /// A pitch of 0 means a random pitch from 0.75 to 1.25. With no source object the sound goes to
    /// the holder through Play(name, volume), which ignores both stoppable and pitch.
    /// </summary>
    public void PlaySISO(string soundName, float volume, GameObject soundSource = null, bool stoppable = false,
        float pitch = 0f)
    {
        if (soundSource != null)
        {
            soloSourceAudios.PlayFromObject(soundName, volume, soundSource, stoppable, pitch);
        }
        else
        {
            soloSourceAudios.Play(soundName, volume);
        }
    }

    /// <summary>
    /// GameObject.Find gives null when no active object has that name, and the sound then plays on
    /// the holder instead.
    /// </summary>
    public void PlaySISO(string soundName, float volume, string sourceObjectName, bool stoppable = false)
    {
        GameObject sourceObject = GameObject.Find(sourceObjectName);

        this.PlaySISO(soundName, volume, sourceObject, stoppable);
    }

    public void PlaySISOPitched(string soundName, float pitch, float volume, GameObject source)
    {
        this.PlaySISO(soundName, volume, source, false, pitch);
    }

    /// <summary>
    /// Builds the same key PlayFromObject uses for stoppable sounds. For example, PlaySISO("Step",
    /// 1, player named "Player", true) stores "StepPlayer", which StopSISO("Step", "Player") stops.
    /// An empty source name matches sounds played without an object.
    /// </summary>
    public void StopSISO(string soundName, string soundSourceName = "")
    {
        soloSourceAudios.StopSound(soundName + soundSourceName);
    }

    #endregion


    #region Not-SISO

    public void Play(string soundName, float volume = 1.0f)
    {
        sharedSourceAudios.Play(soundName, volume);
    }

    #endregion


    #region Music

    public void PlayMusic(string soundName, float volume = 1.0f)
    {
        musicAudios.Play(soundName, volume);
    }

    public void StopMusic()
    {
        musicAudios.Stop();
    }

    #endregion

    /// <summary>
    /// Forgets the tracked sources without stopping or destroying them. They play on but are no
    /// longer pruned by Update.
    /// </summary>
    public void Clear()
    {
        soloSourceAudios.Clear();
    }

    #region Hacking oldschool scene loading with RegisterButtonClicks

    void OnLevelWasLoaded(int level)
    {
        this.RegisterButtonClicks();
    }

    /// <summary>
    /// Runs after every scene load on the same instance. Removing the listener before adding it
    /// keeps a button seen in an earlier pass from playing the click twice. Any button whose object
    /// name contains "SideButton" is left untouched.
    /// </summary>
    void RegisterButtonClicks()
    {
        Button[] buttons = FindObjectsOfType<Button>();

        foreach (Button button in buttons)
        {
            if (button.gameObject.name.Contains("SideButton"))
            {
                continue;
            }

            this.UnregisterButton(button);
            this.RegisterButton(button);
        }
    }

    /// <summary>
    /// Public so buttons created after a scene load can be hooked or unhooked by hand.
    /// </summary>
    public void UnregisterButton(Button button)
    {
        button.onClick.RemoveListener(PlayButtonClickSound);
    }

    public void RegisterButton(Button button)
    {
        button.onClick.AddListener(PlayButtonClickSound);
    }

    public void PlayButtonClickSound()
    {
        this.sharedSourceAudios.Play("ButtonClick");
    }

    #endregion


    #region Serializable classes

    /// <summary>
    /// A non-generic subclass lets the name-to-clip dictionary be serialized and filled in the
    /// Inspector.
    /// </summary>
    [System.Serializable]
    class StringAudioClipDictionary : SerializableDictionaryBase<string, AudioClip>
    {
    }

    [System.Serializable]
    abstract class Audio
    {
        [SerializeField] protected StringAudioClipDictionary sounds = new StringAudioClipDictionary();
        public abstract void Play(string soundName);
        public abstract void Play(string soundName, float volume = 1.0f);
        public abstract void Stop();
    }

    [System.Serializable]
    class SingleOutputMultipleSourcesAudio : Audio
    {
        [SerializeField] protected AudioSource audioSource;


        /// <summary>
        /// Names with no clip are ignored silently.
        /// </summary>
        public override void Play(string soundName)
        {
            if (sounds.ContainsKey(soundName))
            {
                audioSource.PlayOneShot(this.sounds[soundName]);
            }
        }

        /// <summary>
        /// The volume scales this one shot only.
        /// </summary>
        public override void Play(string soundName, float volume)
        {
            if (sounds.ContainsKey(soundName))
            {
                audioSource.PlayOneShot(this.sounds[soundName], volume);
            }
        }

        public override void Stop()
        {
            audioSource.Stop();
        }
    }

    /// <summary>
    /// Each sound gets a fresh AudioSource component. The dictionary maps its key to that component
    /// until UpdateAudioSources or StopSound removes and destroys it.
    /// </summary>
    [System.Serializable]
    sealed class SingleOutputSingleSourceAudio : Audio
    {
        //Holds references to the audiosources currently being used
        private Dictionary<string, AudioSource> audioSources = new Dictionary<string, AudioSource>();
        public GameObject audioHolder;



        /// <summary>
        /// While the key is still tracked, the call returns without replaying, so the same sound
        /// cannot restart until its earlier source has been pruned.
        /// </summary>
        public override void Play(string soundName)
        {
            if (audioSources.ContainsKey(soundName))
            {
                //Do not play the same audiosource before it finished it's playing
                return;
            }

            AudioSource source = audioHolder.AddComponent<AudioSource>();

            source.clip = this.sounds[soundName];
            source.Play();

            audioSources.Add(soundName, source);
        }

        /// <summary>
        /// The source is attached to soundSource, so it follows that object. A spatialBlend of 0.5
        /// mixes 2D and 3D sound, and a minDistance of 4 keeps it at full volume within 4 units.
        /// </summary>
        public void PlayFromObject(string soundName, float volume, GameObject soundSource, bool stoppable = false,
            float pitch = 0f)
        {
            AudioSource source = soundSource.AddComponent<AudioSource>();
            source.spatialBlend = 0.5f;
            source.minDistance = 4;
            source.clip = this.sounds[soundName];
            source.volume = volume;

            // The key ties the sound to one object, e.g. "RamHit" on "Ram" gives "RamHitRam".
            string audioSourceTag = soundName + soundSource.name;

            if (stoppable)
            {
                // Stoppable sounds reuse the key: the old source is stopped and removed first.
                this.StopSound(audioSourceTag);
            }
            else
            {
                this.SetKeyName(ref audioSourceTag);
            }

            if (!audioSources.ContainsKey(audioSourceTag))
            {
                audioSources.Add(audioSourceTag, source);

                if (pitch != 0f)
                {
                    source.pitch = pitch;
                }
                else
                    source.pitch = Random.Range(0.75f, 1.25f);


                source.Play();
            }
            else
            {
                Debug.LogWarning("Couldn't assign new audiosource, because audioSourceTag: " + audioSourceTag +
                                 " already exists in audiosources dictionary!");
            }
        }

        /// <summary>
        /// If the sound is already playing, Play returns early and this only changes the volume of
        /// the running source.
        /// </summary>
        public override void Play(string soundName, float volume)
        {
            this.Play(soundName);
            audioSources[soundName].volume = volume;
        }

        /// <summary>
        /// Prunes in two passes. Null entries go first, because a destroyed component compares
        /// equal to null, and reading isPlaying on it would fail. The ToList snapshot then lets
        /// entries be removed while looping.
        /// </summary>
        public void UpdateAudioSources()
        {
            //Note: scene lifespan is short, better to query once in LINQ vs every frame. do not find better solution.
            RemoveEmptyReferences();

            if (audioSources.Count > 0)
            {
                var expendedAudioSources = audioSources
                    .Where(kvp => kvp.Value.isPlaying == false)
                    .ToList();

                if (expendedAudioSources.Count > 0)
                {
                    foreach (KeyValuePair<string, AudioSource> kvp in expendedAudioSources)
                    {
                        AudioSource expendedAudioSource = audioSources[kvp.Key];
                        audioSources.Remove(kvp.Key);
                        GameObject.Destroy(expendedAudioSource);
                    }
                }
            }
        }

        /// <summary>
        /// Walks from last to first so a removal does not shift entries still to be checked. The
        /// same index is used on Values and on the dictionary because both enumerate pairs in the
        /// same order.
        /// </summary>
        private void RemoveEmptyReferences()
        {
            var audioSourcesValues = audioSources.Values;

            for (int i = audioSourcesValues.Count - 1; i >= 0; i--)
            {
                if (audioSourcesValues.ElementAt(i) == null)
                {
                    audioSources.Remove(audioSources.ElementAt(i).Key);
                }
            }
        }

        /// <summary>
        /// An unknown key does nothing.
        /// </summary>
        public void StopSound(string key)
        {
            if (audioSources.ContainsKey(key))
            {
                audioSources[key].Stop();
                GameObject.Destroy(audioSources[key]);
                audioSources.Remove(key);
            }
        }

        /// <summary>
        /// Entries stay in the dictionary; the next UpdateAudioSources finds them not playing and
        /// destroys them.
        /// </summary>
        public override void Stop()
        {
            foreach (var source in this.audioSources.Values)
            {
                source.Stop();
            }
        }

        public void Clear()
        {
            audioSources.Clear();
        }

        /// <summary>
        /// Counts keys containing the name, so with "Hit" and "Hit1" stored the next key is "Hit2";
        /// a number still taken (an earlier one has ended) moves on to the next free one.
        /// </summary>
        private void SetKeyName(ref string name)
        {
            //	Key with same name is already stored in dict so,replace manually
            uint suffix = 0;
            foreach (string key in audioSources.Keys)
            {
                if (key.Contains(name))
                {
                    suffix++;
                }
            }

            // A suffix of 0 means no key contains the name, so the plain name is free and kept.
            if (suffix > 0)
            {
                while (audioSources.ContainsKey(name + suffix)) suffix++;
                name = name + suffix.ToString();
            }
        }
    }

    /// <summary>
    /// Music shares one AudioSource, so starting a track replaces the current one.
    /// </summary>
    [System.Serializable]
    sealed class MusicAudio : SingleOutputMultipleSourcesAudio
    {
        public void PlayNext()
        {
        }

        public void PlayPrevious()
        {
        }

        /// <summary>
        /// Applies even when music is switched off in the settings.
        /// </summary>
        public void SetVolume(float value)
        {
            audioSource.volume = value;
        }

        /// <summary>
        /// The source is stopped first, so an unknown name still silences the current track. With
        /// music off the clip still plays at volume 0, so a later SetVolume makes it heard at once.
        /// </summary>
        public override void Play(string soundName, float volume)
        {
            audioSource.Stop();
            if (sounds.ContainsKey(soundName))
            {
                audioSource.clip = sounds[soundName];
                if (GameController.Instance.gameSettings.IsMusicOn)
                {
                    audioSource.volume = volume;
                }
                else
                {
                    audioSource.volume = 0;
                }

                audioSource.Play();
            }
            else
            {
                Debug.LogWarning("There is no music audio called: " + soundName);
            }
        }
    }

    #endregion
}
