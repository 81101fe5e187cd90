/*
 * Slides a door up when the player comes near and back down when they leave, playing a sound only
 * if the player is in the door's room.
 */
using UnityEngine;

public class BoostManDoor : MonoBehaviour {
	public BoostManSystem sys;
	public Transform door;
	
	bool playerClose;
	float openTimer;
	
	void Update(){
		if(playerClose){
			// It closes beyond 2.5 but opens under 2, so the state cannot flip every frame at one
			// edge.
			if((transform.position - sys.player.transform.position).magnitude > 2.5f){
				playerClose = false;
				if(sys.GetRoomPosition(transform.position) == sys.GetRoomPosition(sys.player.transform.position)){
					InputManager.PlaySFX(sys.doorClose);
				}		
			}
			
			openTimer = Mathf.Clamp01(openTimer + Time.deltaTime * 8);
		}else{
			if((transform.position - sys.player.transform.position).magnitude < 2f){
				playerClose = true;
				if(sys.GetRoomPosition(transform.position) == sys.GetRoomPosition(sys.player.transform.position)){
					InputManager.PlaySFX(sys.doorOpen);
				}	
			}
			openTimer = Mathf.Clamp01(openTimer - Time.deltaTime * 8);
		}
		// openTimer runs from 0 to 1 in 1/8 second, and fully open lifts the door about 2 units.
		door.transform.localPosition = new Vector3(0, (openTimer * 0.6666666f) * 3, 0);
	}
}
