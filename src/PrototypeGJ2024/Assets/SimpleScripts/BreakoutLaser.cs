/*
 * Moves a shot along vel each frame and, through sys.DestroyBlock, breaks any layer-9 block it
 * overlaps. Unless it is unbreakable, it destroys itself on any overlap with layer 6 or 9. Every
 * shot expires after 5 seconds.
 */
using UnityEngine;

public class BreakoutLaser : MonoBehaviour
{
    public Vector3 vel = new Vector3(0, 10, 0);
    float timer = 0;
    public BreakoutSystem sys;
    public bool unbreakable;
    // Update is called once per frame
    void Update()
    {
        transform.position += vel * Time.deltaTime;
        
        var cols = Physics2D.OverlapCircleAll(transform.position, 0.1f, 1<<6 | 1 <<9);
        for(int i = 0; i < cols.Length; ++i)
        {
            if(cols[i].gameObject.layer == 9)
            {
                sys.DestroyBlock(cols[i].gameObject);
                InputManager.PlayNoiseSFX(sys.blockDestroy);
            }
            // An unbreakable shot keeps flying and clears every block along its path.
            if (!unbreakable){
                Destroy(gameObject);
            }
        }
        timer += Time.deltaTime;
        if(timer > 5f)
        {
            Destroy(gameObject);
        }
    }
}
