/*
 * Awards this pickup's score through the InputManager singleton, plays its own clip or else the
 * shared coin clip, and sends an optional message to the collector. Collect also destroys the
 * pickup; CollectNoDestroy leaves it in the scene.
 */
using UnityEngine;

public class Collectable : MonoBehaviour
{
	public int collectScore;
	public AudioClip collectAudio;
	public bool priorityAudio;
	
	/// <summary>
	/// When non-empty, this is the method name invoked on the collecting character through
	/// SendMessage.
	/// </summary>
	public string message; // message
    
    public bool spawnScore;

    public virtual void Collect(GameObject character)
	{
        InputManager.Instance.AddScore(gameObject, collectScore, spawnScore, isBlackColorScore);
        // Unity defers Destroy until after the current frame's update, so the audio and message
        // steps below still run.
        Destroy(gameObject);
		
		if(collectAudio != null)
		{
			InputManager.PlaySFX(collectAudio, priorityAudio);
		}
		else
		{
			InputManager.PlaySFX(InputManager.Instance.coinClip, priorityAudio);
		}

		if(!string.IsNullOrEmpty(message))
		{
			character.SendMessage(message);
		}
	}

    public void CollectNoDestroy(GameObject character)
    {
        InputManager.Instance.AddScore(gameObject, collectScore, spawnScore, isBlackColorScore);

        if (collectAudio != null)
        {
            InputManager.PlaySFX(collectAudio, priorityAudio);
        }
        else
        {
            InputManager.PlaySFX(InputManager.Instance.coinClip, priorityAudio);
        }

        if (!string.IsNullOrEmpty(message))
        {
            character.SendMessage(message);
        }
    }

    public bool isBlackColorScore { get; set; }
}
