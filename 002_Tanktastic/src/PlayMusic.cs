/**
 * Manages music for players.
 */ 

using UnityEngine;

public class PlayMusic : MonoBehaviour {
	public AudioSource music;
	public AudioClip garage;

	public static PlayMusic Instance { get; private set; }
	
	//singleton
	private void Awake() {
		//Allow only 1 instance exist.
		if (Instance != null && Instance != this)
		{
			// Only the first instance survives scene loads. Copies placed in later scenes destroy
			// themselves.
			Destroy(gameObject);
			return;
		}
		//Make available a link to this class.
		Instance = this;
		//Not destroy class instance while level is loaded.
		DontDestroyOnLoad(this);
		//Get some preferences.
		music.volume = PlayerPrefs.GetFloat("settings.music.volume", 1f);
	}

	/**
	 * Unity callback function.
	 * 
	 * Track the scene loading and difference music by scene.
	 */ 
	private void OnLevelWasLoaded(int level)
	{
		switch(level)
		{
		// Level 1 is the garage loaded from Login. Play restarts the clip from the beginning on
		// each load.
		case 1:
			//Garage.
			music.clip = garage;
			music.Play();
			break;
		default:
			//Stop instead.
			if (music.clip != null && music.isPlaying)
				music.Stop();
			break;
		}
	}
}
