/*
 * Reveals the ghost once the player is farther than distStartEnable along x, then launches it
 * toward the player when they return within that range. Disabling restores the starting state.
 */
using UnityEngine;

public class BoostManGhostEnemy : BoostManEnemy {
	public float distStartEnable = 7.99992f;
	public float distStartSpawn = 7.33326f;
	
	private Vector3 origin;
	public GameObject ghost;
	
	private bool moving;
	private Vector3 vel;
	
	private float timer;
	
	void OnDisable(){
		ghost.SetActive(false);
		transform.position = origin;
		moving = false;
	}
	
	void Awake(){
		origin = transform.position;
		ghost.SetActive(false);
	}
	
	void Update(){
		if(moving){
			// The phase grows by 8 radians per second, so the vertical speed of ±3 bobs about 1.3
			// times a second.
			timer += Time.deltaTime * 8f;
			transform.position += (vel + new Vector3(0, Mathf.Sin(timer) * 3f, 0)) * Time.deltaTime;
		}else{
			if(!ghost.activeSelf){
				if(Mathf.Abs(sys.player.transform.position.x - transform.position.x) > distStartEnable){
					ghost.SetActive(true);
				}
			}else{
				if(Mathf.Abs(sys.player.transform.position.x - transform.position.x) < distStartEnable){
					// It moves at 4 units per second toward the player's side, and the x scale is
					// mirrored to match.
					if(sys.player.transform.position.x < transform.position.x){
						vel = new Vector3(-4, 0, 0);
						transform.localScale = new Vector3(-1, 1, 1);
					}else{
						vel = new Vector3(4, 0, 0);
						transform.localScale = new Vector3(1, 1, 1);
					}
					moving = true;
				}
			}
		}
	}
}
