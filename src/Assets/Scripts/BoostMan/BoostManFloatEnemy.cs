/*
 * Circles an enemy around its start point with radius 0.7 at 2.5 radians per second while visible;
 * timer is kept across disable, so only position resets.
 */
using UnityEngine;

public class BoostManFloatEnemy : BoostManEnemy {
	
	private Vector3 origin;
	
	private float timer;
	
	void OnDisable(){
		transform.position = origin;
	}
	
	void Awake(){
		origin = transform.position;
	}
	
	void Update(){
		if(!IsVisible()) return;
		
		timer += Time.deltaTime * 2.5f;
		transform.position = origin + new Vector3(Mathf.Sin(timer) * 0.7f, Mathf.Cos(timer) * 0.7f, 0);
	}
}
