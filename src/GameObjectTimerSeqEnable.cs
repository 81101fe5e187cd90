/*
 * Shows a list of objects one at a time, each for its own timer, playing an optional clip as each
 * appears, then destroys its own GameObject after the last.
 */
using UnityEngine;

public class GameObjectTimerSeqEnable : MonoBehaviour
{

    [System.Serializable]
    public class Sequence {
        public GameObject obj;
        public float timer;
        public AudioClip clip;
        public bool priorityAudio;
        
    }
    public Sequence[] sequences;
    int idx = 0;
    // Start is called before the first frame update
    void Start()
    {
        // Only the first entry starts visible.
        for (int i = 0; i < sequences.Length; i++)
        {
            sequences[i].obj.SetActive((i == 0) ? true : false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (idx<sequences.Length) {
            // Timers count down in place, so the configured values are used up.
            sequences[idx].timer -= Time.deltaTime;
            if (sequences[idx].timer < 0)
            {
                idx++;
                for (int i = 0; i < sequences.Length; i++)
                {
                    sequences[i].obj.SetActive((i == idx) ? true : false);
                }
                // Past the last entry, the loop above has hidden every object. Otherwise the newly
                // shown entry's clip plays with its priority flag.
                if (idx >= sequences.Length)
                {
                    Destroy(this.gameObject);
                }else
                if (sequences[idx].clip!=null)
                    InputManager.PlaySFX(sequences[idx].clip, sequences[idx].priorityAudio);
            }
        }
    }
}
