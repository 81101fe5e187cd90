/*
 * Walks an enemy sideways at xvel, first heading toward the x of sys. It turns around when
 * GetColliderDist ahead goes negative or the downward ray from 0.1 units ahead returns more than
 * 0.5. It moves only while IsVisible holds.
 */
using UnityEngine;

public class BoostManCrawlEnemy : BoostManEnemy {
	public float xvel = 2f;
	
	private Vector3 origin;
	private Vector3[] v = new Vector3[1];
	
	private Vector3 vel;
	
	/// <summary>
	/// Awake runs before the first OnEnable, so origin is already stored when re-enabling puts the
	/// enemy back at its start.
	/// </summary>
	void OnEnable(){
		transform.position = origin;
		Check();
	}
	
	void Awake(){
		origin = transform.position;
		Check();
	}
	
	void Check(){
		if(transform.position.x < sys.transform.position.x){
			vel = new Vector3(xvel, 0, 0);
		}else{
			vel = new Vector3(-xvel, 0, 0);
		}
	}
	
	void Update(){
		if(!IsVisible()) return;
		transform.position += vel * Time.deltaTime;
		if(vel.x > 0){
			if(GetColliderDist(new Vector3(1, 0, 0)) < 0){
				vel.x = -xvel;
			}
			v[0] = transform.position + new Vector3(0.1f, 0, 0);
			if(Utils.GetRaycast(v, new Vector3(0, -1, 0), 64) > 0.5f){
				vel.x = -xvel;
			}
			
		}else if(vel.x < 0){
			if(GetColliderDist(new Vector3(-1, 0, 0)) < 0){
				vel.x = xvel;
			}
			v[0] = transform.position - new Vector3(0.1f, 0, 0);
			if(Utils.GetRaycast(v, new Vector3(0, -1, 0), 64) > 0.5f){
				vel.x = xvel;
			}
		}
	}
}
