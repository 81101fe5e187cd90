/*
 * Flies an enemy straight at the player at 2 units per second on both axes, then pushes it back
 * out of walls.
 */
using UnityEngine;

public class BoostManHeadEnemy : BoostManEnemy {

	void Start(){
	}
	
	void Update(){
		
		if(!IsVisible()) return;
		
		Vector3 dir = sys.player.transform.position - transform.position;
		dir = dir.normalized;
		transform.position += dir * Time.deltaTime * 2f;
		
		
		
		// Moving by a direction times a negative distance shifts the enemy away from that side by
		// that amount, checked on each of the four sides in turn.
		float left = GetColliderDist(new Vector3(-1, 0, 0));
		if(left < 0){
			transform.position += new Vector3(-1, 0, 0) * left;
		}
		
		float right = GetColliderDist(new Vector3(1, 0, 0));
		if(right < 0){
			transform.position += new Vector3(1, 0, 0) * right;
		}
		
		float up = GetColliderDist(new Vector3(0, 1, 0));
		if(up < 0){
			transform.position += new Vector3(0, 1, 0) * up;
		}
		
		float down = GetColliderDist(new Vector3(0, -1, 0));
		if(down < 0){
			transform.position += new Vector3(0, -1, 0) * down;
		}
		
	}
}
