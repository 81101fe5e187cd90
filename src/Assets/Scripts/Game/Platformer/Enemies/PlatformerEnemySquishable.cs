using UnityEngine;

public class PlatformerEnemySquishable : PlatformerEnemy
{
	// Props
	public SpriteAnimation anim1;
	public SpriteAnimation anim2;

	// Internal
	private Game game;

	void Start()
	{
		game = GetComponentInParent<Game>();
	}

	new void Update()
	{
		// Never update if too far away
		if(Mathf.Abs(game.cam.transform.position.x - transform.position.x) < 7.5f)
		{
			EnemyUpdate();
		}
	}
}
