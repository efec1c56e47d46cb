/*
 * Passes each value straight to the assigned mixer's exposed parameter; nothing is clamped or
 * remembered here.
 */
using UnityEngine;
using UnityEngine.Audio;

// Sets the mixer's exposed levels, in decibels.
public class MixLevels : MonoBehaviour {
	public AudioMixer masterMixer;

	public void SetSoundEffects(float soundLevel) {
		masterMixer.SetFloat("sfxVol", soundLevel);
	}

	public void SetMusic(float musicLevel) {
		masterMixer.SetFloat("musicVol", musicLevel);
	}

	public void TurnOffMaster() {
		// -80 dB is the mixer's floor: silence.
		masterMixer.SetFloat("masterVol", -80f);
	}

	public void TurnOnMaster() {
		masterMixer.SetFloat("masterVol", 0f);
	}
}
