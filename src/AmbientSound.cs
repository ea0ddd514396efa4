/*
 * Plays the BirdSounds clips in a loop, one every 6.5 seconds of frame time, only while the cursor
 * is locked and the player has loaded.
 */
using UnityEngine;

public class AmbientSound : MonoBehaviour {
	public AudioClip[] BirdSounds;
	float TimeCounter=0f;
	float TimeToSound=6.5f;
	int birdsound=0;
	// Update is called once per frame
	void Update () {
		if (Cursor.lockState == CursorLockMode.Locked) {
			if (PlayerIO.currentPlayerIO.Loaded == false) {
				return;
			}
			if (TimeCounter >= TimeToSound) {
				GetComponent<AudioSource> ().PlayOneShot(BirdSounds[birdsound]);
				// After the last clip, the index wraps back to 0.
				if (birdsound == (BirdSounds.Length - 1)) {
					birdsound = 0;
				} else {
					birdsound++;
				}
				TimeCounter = 0f;
			} else {
				TimeCounter += Time.deltaTime;
			}
		}
	}
}
