/*
 * Swims an enemy left and right, gaining 1.5 units per second of speed each second. On hitting a
 * wall it reverses at the base xvel, and the x scale faces the sprite.
 */
using UnityEngine;

public class BoostManFishEnemy : BoostManEnemy {
	public float xvel = 2;
	
	private Vector3 origin;
	
	private Vector3 vel;
	
	/// <summary>
	/// Disabling puts it back at origin heading right, so it restarts from its spawn state.
	/// </summary>
	void OnDisable(){
		transform.position = origin;
		vel = new Vector3(xvel, 0, 0);
	}
	
	void Awake(){
		origin = transform.position;
		vel = new Vector3(xvel, 0, 0);
	}
	
	void Update(){
		if(!IsVisible()) return;
		
		transform.position += vel * Time.deltaTime;
		if(vel.x > 0){
			vel.x += Time.deltaTime * 1.5f;
			if(GetColliderDist(new Vector3(1, 0, 0)) < 0){
				vel = new Vector3(-xvel, 0, 0);
			}
			transform.localScale = new Vector3(1, 1, 1);
			
		}else{
			vel.x -= Time.deltaTime * 1.5f;
			if(GetColliderDist(new Vector3(-1, 0, 0)) < 0){
				vel = new Vector3(xvel, 0, 0);
			}
			transform.localScale = new Vector3(-1, 1, 1);
		}
	}
}
