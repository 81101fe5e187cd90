/*
 * Base for the BoostMan enemies: it holds score, sys and the collider, and gives the wall-distance
 * and on-screen checks the subclasses call each Update, while Hurt ends the enemy.
 */
using UnityEngine;

public class BoostManEnemy : MonoBehaviour {
	public int score = 200;
	
	public BoostManSystem sys;
	
	public BoxCollider2D enemyColl;
	
	public Sprite particle;
	
	public float GetColliderDist(Vector3 dir){
		return Utils.GetDist(dir, transform, enemyColl, 64, 2);
	}
	
	public bool IsVisible(){
		// Visible unless Utils finds it outside the camera with margins 9 and 6; subclasses skip
		// their Update while it is false.
		return !Utils.IsOutofScreen(sys.game.cam, transform, 9f, 6f);
	}
	
	public void Hurt(){
		
		InputManager.PlayNoiseSFX(sys.enemyDestroy);
		// Spawns four falling sprite particles with random sideways and upward speed that last 2
		// seconds, then adds score and destroys this object.
		for(int i=0; i<4; i++){
			GameObject particle = new GameObject("Partilcle"){
				transform = {
						parent = transform.parent, 
						position = transform.position
					}
			};
			SpriteRenderer rend = particle.AddComponent<SpriteRenderer>();
			rend.sprite = this.particle;
			rend.sortingOrder = 10;
			Floater floater = particle.AddComponent<Floater>();
			floater.ren = rend;
			floater.acceleration = new Vector3(0, -18, 0);
			floater.velocity = new Vector3(Random.Range(-4f, 4f), Random.Range(-2f, 6f), 0);
			floater.lifetime = 2;
		}
		InputManager.Instance.AddScore(gameObject, score, true, false);
		Destroy(gameObject);
	}
}
