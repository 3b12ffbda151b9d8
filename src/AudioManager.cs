/*
 * Keeps a single AudioManager that plays music, ambient sound and sound effects through a pool of
 * spatial AudioSources built in Awake. The play methods pop a source from the pool, start it and
 * record it in playingSources. Each Update then moves the listener onto its target, returns
 * finished non-looping sources to the pool and copies each followed Transform's position onto its
 * source. Looping sources stay checked out until StopLooping hands them back. MuteSound gates
 * music and ambient, MuteSfx gates effects, and scene loads switch between battle music with
 * ambient and ambient off.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/**
	Pooled Audio Manager
*/
public class AudioManager : MonoBehaviour {

	/// <summary>
	/// Set by the first Awake; later copies destroy themselves, and OnDestroy clears it only when
	/// the registered copy goes.
	/// </summary>
	public static AudioManager instance;
	public AudioMixerGroup audioMixedGroup;
	public Transform	audioListener;
	private Transform 	audioListenerTarget;

	/// <summary>
	/// Toggled by StopMusic; while true, PlayMusic and PlayAmbient return without doing anything,
	/// so ambient sound is neither started nor stopped.
	/// </summary>
	public bool			MuteSound = false;
	public bool			MuteSfx = false;

	[Header("Sourcer")]
	public AudioSource	musicSource;
	public AudioSource	ambientSource;

	[Header("Music")]
	public AudioClip	menuMusic;
	public AudioClip	battleMusic;

	[Header("Sound clips")]
	public AudioClip	explosionSound;
	public AudioClip	reloadSound;
	public AudioClip	victorySound;
	public AudioClip	defeatSound;
	public AudioClip	drawSound;
	public AudioClip	levelupSound;
	public AudioClip	gainXPSound;
	public AudioClip	gainXPSlowSound;
	public AudioClip	unitAppearSound;
	public AudioClip 	goldCollectSound;
	public AudioClip 	enterBattleSound;
	public AudioClip 	loadingSound;
	public AudioClip	medicHeal;
	public AudioClip 	typeWriter;
	public AudioClip 	cardUsed;
	public AudioClip	minuteLeft;
	public AudioClip	click;
	public AudioClip	artilleryShot;
	public AudioClip	levelupgradeSound;
	public AudioClip 	chestDropSound;

	[Header("On hit sound clips")]
	public List<AudioClip>	HitSounds;
	public AudioClip[]	victorySounds;
	public AudioClip[]	defeatSounds;
	public AudioClip[]	victorySoundsTr;
	public AudioClip[]	defeatSoundsTr;

	public AudioClip	victoryMusic;
	public AudioClip	defeatMusic;

	[SerializeField]
	internal			Stack<AudioSource> audioSourcePool = new Stack<AudioSource>(32);
	[NonSerialized]
	public int			MAX_AUDIOSOURCES = 64;
	/// <summary>
	/// IsAlreadyPlaying refuses a clip once this many playingSources entries share its name.
	/// </summary>
	public int 			MAX_SIM_SOUNDS = 2;
	
	private struct SourceAndSound
	{
		public AudioSource source;
		public AudioClip   clip;
	}
	
	/// <summary>
	/// Every source handed out by PlayOneShot or PlayLooping, kept until Update finds it stopped or
	/// StopLooping removes it.
	/// </summary>
	private List<SourceAndSound> 				playingSources = new List<SourceAndSound>();
	/// <summary>
	/// Source to Transform whose position the source copies; ReturnAudioSourceToPool drops the
	/// entry.
	/// </summary>
	private Dictionary<AudioSource, Transform>	follow = new Dictionary<AudioSource, Transform>();

	public void SetAudioListenerTarget(Transform target) {
		audioListenerTarget = target;
	}

	void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) {
		// Build indices 0 to 2 only stop the ambient source; any higher index fades to battle
		// music and starts ambient.
		if (scene.buildIndex > 2) {
			StartCoroutine(AudioFadeOut.FadeOutMusic(musicSource, 1.5f, battleMusic, false));
			PlayAmbient(true);
		} else {
			PlayAmbient(false);
		}
	}

	public void PlayMusic(AudioClip clip, bool playOnce = false)
	{
		if (MuteSound) {
			return;
		}
		
		if (musicSource == null) {
			return;
		}

		// Asking for the clip that is already playing leaves it running instead of restarting it
		// from the start.
		if (musicSource.clip == clip && musicSource.isPlaying) {
			return;
		}

		// playOnce true plays the clip a single time; the default loops it.
		musicSource.loop = !playOnce;
		musicSource.clip = clip;
		musicSource.Play();
	}
	
	public void PlayAmbient(bool status)
	{
		if (MuteSound) {
			return;
		}
		
		if (ambientSource == null) {
			return;
		}

		// Each request is ignored when the source is already in the wanted state.
		if (status && !ambientSource.isPlaying) {
			ambientSource.Play();
		} else if (!status && ambientSource.isPlaying) {
			ambientSource.Stop();
		}
	}
	
	void Update()
	{
		/// Update the audio listener, if there is one
		if (audioListener) {
			// Priority is the explicit target, then the main camera, then the manager's own
			// position with no rotation.
			Transform target = (!audioListenerTarget) ? ((Camera.main) ? Camera.main.transform : null) : audioListenerTarget;
			
			if (target) {
				audioListener.position = target.position;
				audioListener.rotation = target.rotation;
			} else {
				audioListener.position = transform.position;
				audioListener.rotation = Quaternion.identity;
			}
		}
		
		/// Check if any of the playing sources have stopped
		for (int k = playingSources.Count - 1; k >= 0; k--) {
			SourceAndSound snds = playingSources[k];
			AudioSource source = snds.source;
			if (source == null) {
				continue;
			}
			// Looping sources never stop by themselves, so only StopLooping takes them out of the
			// list.
			if (source.loop) {
				continue;
			}

			if (!source.isPlaying) {
				/// The source had stopped playing
				ReturnAudioSourceToPool(source);
				// The loop runs backwards, so RemoveAt here does not shift entries that have not
				// been visited yet.
				playingSources.RemoveAt(k);
				follow.Remove(source);
			}
			
			Transform targ;
			
			// Positions are copied every frame while the source plays; a destroyed target leaves
			// the source where it last was.
			if (follow.TryGetValue(source, out targ)) {
				if (targ != null) {
					source.transform.position = targ.position;
				}
			}
		}
	}

	void Awake() {
		// A second manager, for example one in a newly loaded scene, removes its own GameObject
		// before subscribing or building a pool.
		if (instance) {
			Destroy(gameObject);
			return;
		}

		instance = this;

		SceneManager.sceneLoaded += OnSceneLoaded;
		
		// Falls back to the first AudioListener found in the scene when none is assigned.
		if (!audioListener) {
			AudioListener tmp = FindObjectOfType<AudioListener>();
			
			if (tmp) {
				audioListener = tmp.transform;
			}
		}
		
		/// Prepare pool
		for (int k = 0; k < MAX_AUDIOSOURCES; k++) {
			// Indices 0 to 63 give names PooledAudioSource_000 to PooledAudioSource_063.
			AudioSource source = CreatePooledAudioSource(k);
			audioSourcePool.Push(source);	/// Put it in the pool
		}

		// With the localization language code "tr", the victory and defeat pickers draw from the
		// Tr arrays instead.
		if (I2.Loc.LocalizationManager.CurrentLanguageCode == "tr") {
			victorySounds = victorySoundsTr;
			defeatSounds = defeatSoundsTr;
		}
	}
	
	private AudioSource CreatePooledAudioSource(int idx)
	{
		// The format pads to three digits, so index 7 becomes PooledAudioSource_007.
		GameObject go = new GameObject("PooledAudioSource_" + idx.ToString("000"));
		AudioSource source = go.AddComponent<AudioSource>();
		source.transform.parent = this.transform;
		source.transform.ResetLocal();
		source.playOnAwake = false;
		// Fully 3D with linear rolloff, so volume falls to zero at 200 units from the listener.
		source.maxDistance = 200f;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.spatialBlend = 1f;
		source.dopplerLevel = 0.05f;
		source.spread = 0f;
		source.outputAudioMixerGroup = audioMixedGroup;
		
		return source;
	}

	/// Clean singleton pattern
	void OnDestroy()
	{
		// Only the registered instance clears the static and unsubscribes, so a destroyed
		// duplicate leaves the live handler in place.
		if (instance == this) {
			instance = null;
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}
	}
	
	public AudioSource GetAudioSourceFromPool()
	{
		if (audioSourcePool.Count == 0) {
			/// Pool is empty - grow it
			AudioSource resizeSrc = CreatePooledAudioSource(++MAX_AUDIOSOURCES);
			return resizeSrc;
		} else {
			return audioSourcePool.Pop();
		}
	}
	
	public void ReturnAudioSourceToPool(AudioSource source)
	{
		if (!source) {
			return;
		}
		
		// Reparenting and ResetLocal put the source back at the manager's origin after a
		// positional play moved it.
		if (source.transform.parent != this.transform) {
			source.transform.parent = this.transform;
		}
		
		// Loop and pitch are reset so the next caller starts from defaults.
		source.Stop();		/// Stop playing
		source.loop = false; 
		source.pitch = 1f;
		source.transform.ResetLocal();		
		audioSourcePool.Push(source);		/// Return to the pool
		follow.Remove(source);		/// Remove the target it was following (if it was)
	}

	internal AudioClip GetVictorySoundClip() {
		if (victorySounds == null || victorySounds.Length == 0) {
			return null;	/// Bail if no clips on out dedicated slot
		}
		
		// The integer Random.Range excludes its maximum, so three clips give an index of 0, 1 or
		// 2.
		return victorySounds[UnityEngine.Random.Range(0, victorySounds.Length)];
	}

	internal AudioClip GetDefeatSoundClip() {
		if (defeatSounds == null || defeatSounds.Length == 0) {
			return null;	/// Bail if no clips on out dedicated slot
		}
		
		return (defeatSounds[UnityEngine.Random.Range(0, defeatSounds.Length)]);
	}

	internal AudioClip GetHitSoundClip() {
		if (HitSounds == null || HitSounds.Count == 0) {
			return null;	/// Bail if no clips on out dedicated slot
		}
		
		int idx = 0;
		// A single clip skips the random call and always uses index 0.
		if(HitSounds.Count > 1) {
			idx = UnityEngine.Random.Range(0, HitSounds.Count);
		}
		return ( HitSounds[idx] );
	}
	public AudioSource PlayOneShot(AudioClip clip)
    {
        if (MuteSfx)
            return null;

        if (!clip) 
			return null;
        
        // The clip is played with PlayOneShot, so source.clip is left unchanged; isPlaying stays
        // true until the clip ends, and then Update reclaims the source.
        AudioSource src = instance.GetAudioSourceFromPool();
        if (src != null) {
            src.PlayOneShot(clip);
            
            SourceAndSound sns;
            sns.clip = clip;
            sns.source = src;
            playingSources.Add(sns);
        }
        
        return src;
    }
    
	/// <summary>
	/// Compares clips by name, so different clip objects with the same name count together.
	/// Example: with MAX_SIM_SOUNDS at 2 and two entries named alike, a third request returns null.
	/// </summary>
	private bool IsAlreadyPlaying(AudioClip clip)
	{
		int count = 0;
		foreach (AudioManager.SourceAndSound source in playingSources) {
			if (source.clip.name == clip.name) {
				count += 1;
			}
		}
		if (count >= MAX_SIM_SOUNDS) {
			return true;
		}
		return false;
	}
    public AudioSource PlayOneShot(AudioClip clip, Transform t)
    { 
        if (MuteSfx)
            return null;

        if (clip == null)
            return null;
        // Only the Transform and Vector3 overloads apply this cap; the plain PlayOneShot does not.
        if (IsAlreadyPlaying(clip))
            return null;

        AudioSource src = PlayOneShot(clip);
        if (src) {
            
            // A reused source may still have a stale entry, so the indexer overwrites it instead
            // of letting Add throw.
            if (follow.ContainsKey(src)) {
                follow[src] = t;
            } else {
                follow.Add(src, t);
            }
        }
        
        return src;
    }
    
    public AudioSource PlayOneShot(AudioClip clip, Vector3 position)
    { 
        if (MuteSfx)
            return null;

        if (clip == null)
            return null;
        if (IsAlreadyPlaying(clip))
            return null;

        AudioSource src = PlayOneShot(clip);
        if (src) {
            src.transform.position = position;
        }
        
        return src;
    }
    
    public AudioSource PlayLooping(AudioClip clip)
    {
        if (MuteSfx)
            return null;

        if (!clip) 
			return null;
        
        AudioSource src = instance.GetAudioSourceFromPool();
        if (src != null) {
            src.clip = clip;
            src.loop = true;
            src.Play();
            
            SourceAndSound sns;
            sns.clip = clip;
            sns.source = src;
            playingSources.Add(sns);
        }
        
        return src;
    }
    
    public AudioSource PlayLooping(AudioClip clip, Transform t)
    { 
        if (MuteSfx)
            return null;

        if (clip == null)
            return null;
        
        AudioSource src = PlayLooping(clip);
        if (src) {
            // Requires a non-null t, because its position is read here to place the source right
            // away.
            src.transform.position = t.position;
            
            if (follow.ContainsKey(src)) {
                follow[src] = t;
            } else {
                follow.Add(src, t);
            }
        }
        
        return src;
    }
    
    public AudioSource PlayLooping(AudioClip clip, Vector3 position)
    { 
        if (MuteSfx)
            return null;

        if (clip == null)
            return null;
        
        AudioSource src = PlayLooping(clip);
        if (src) {
            src.transform.position = position;
        }
        
        return src;
    }
    
    public void StopLooping(AudioSource source)
    {
        if (source == null) 
			return;
        
        /// Simply return it to the pool and let it do it's thing
        playingSources.RemoveAll(s => s.source == source);
        // Entries are removed before the source goes back to the pool, so Update never sees it
        // again.
        ReturnAudioSourceToPool(source);
    }

	public void StopMusic(){
		// Unmuting replays whatever clip musicSource last held; the panel shows the button for the
		// opposite action.
		MuteSound = !MuteSound;

		if (MuteSound) {
			musicSource.Stop();
			if(SettingsPanel.instance != null) {
				SettingsPanel.instance.MuteSound.SetActive(false);
				SettingsPanel.instance.UnMuteSound.SetActive(true);
			}
		}else{
			musicSource.Play();
			if(SettingsPanel.instance != null){
				SettingsPanel.instance.MuteSound.SetActive(true);
				SettingsPanel.instance.UnMuteSound.SetActive(false);
			}
		}
		
		ProfileManager.Instance.SavePlayer ();
	}

	public void StopSfx(){
		MuteSfx = !MuteSfx;
		if (MuteSfx) {
			if(SettingsPanel.instance != null){
				SettingsPanel.instance.MuteSfx.SetActive(false);
				SettingsPanel.instance.UnMuteSfx.SetActive(true);
			}
		}else{
			if(SettingsPanel.instance != null){
				SettingsPanel.instance.MuteSfx.SetActive(true);
				SettingsPanel.instance.UnMuteSfx.SetActive(false);
			}
		}
		
		// The stored value follows MuteSfx, not MuteSound.
		PlayerPrefs.SetInt("sound_muted",MuteSfx ? 1 : 0);
		ProfileManager.Instance.SavePlayer ();
	}
}
