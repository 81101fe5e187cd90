/*
 * Plays audioClip once on Awake, as noise SFX when noise is set, else with priority.
 */
using UnityEngine;

public class PlaySFXOnAwake : MonoBehaviour
{
	public AudioClip audioClip;
	public bool priority;
	public bool noise;

	void Awake()
	{
		if(noise)
		{
			InputManager.PlayNoiseSFX(audioClip);
		}
		else
		{
			InputManager.PlaySFX(audioClip, priority);
		}
	}
}
