/*
 * Moves a group of horizontal-shooter enemies leftward and drops a collectable once the whole
 * group is shot. The first instance to appear on screen clones itself numEnemies times to its
 * right, gives every member one shared bubbleEnemies list, and sets a common xTarget at the
 * camera's x. Update then runs a state machine: fly left, swerve vertically while drifting right,
 * then fly left again.
 */
using System.Collections.Generic;
using UnityEngine;

public class HShooterBubbleEnemy : HShooterEnemy
{
	private bool doNotSpawn;
	public float xTarget { get; set; }
	private Game game;
	public float speed = 3f;
	public bool midScreenMove = true;

	float yTarget;
	int state = 0;

	int idx;
	float timer = 0f;
	public int numEnemies = 7;

	public List<HShooterBubbleEnemy> bubbleEnemies { get; set; }

	private void Start()
	{
		game = GetComponentInParent<Game>();
	}

	/// <summary>
	/// Called on each clone right after Instantiate; doNotSpawn stops clones from cloning again,
	/// and state 1 skips the on-screen wait.
	/// </summary>
	public void WasSpawned(int idxV, float target)
	{
		doNotSpawn = true;
		idx = idxV;
		state = 1;
		xTarget = target;
	}

	private void Update()
	{
		// Capping dt at 0.1 s keeps one slow frame from carrying the enemy far past its targets.
		float dt = Mathf.Min(0.1f, Time.deltaTime);
		Vector3 pos = transform.position;

		switch (state)
		{
			case 0:
				if (!Utils.IsOutofScreen(game.cam, transform))
				{
					xTarget = pos.x;
					state = 1;

					if (!doNotSpawn)
					{
						List<HShooterBubbleEnemy> newEnems = new List<HShooterBubbleEnemy>();
						newEnems.Add(this);
						xTarget = game.cam.transform.position.x;
						for (int i = 0; i < numEnemies; i++)
						{
							GameObject obj = Instantiate(gameObject, transform.position + new Vector3(i+1, 0, 0),
							transform.rotation, transform.parent);

							obj.GetComponent<HShooterBubbleEnemy>().WasSpawned(i + 1, xTarget);
							obj.GetComponent<HShooterBubbleEnemy>().xTarget = xTarget;
							newEnems.Add(obj.GetComponent<HShooterBubbleEnemy>());
						}

						for (int i = 0; i < newEnems.Count; i++)
						{
							newEnems[i].bubbleEnemies = newEnems;
						}

					}
				}
				break;
			case 1:
				pos.x -= speed * dt;

				if (midScreenMove)
				{
					if (pos.x < xTarget + 4f)
					{
						state = 2;

						// An even idx moves the enemy 2 units down and an odd idx 2 units up. An
						// enemy more than 1 unit below or above the camera's centre is always sent
						// back toward it.
						int mult = (idx % 2 == 0) ? -1 : 1;
						if (pos.y < -1f + game.cam.transform.position.y)
							mult = 1;
						if (pos.y > 1f + game.cam.transform.position.y)
							mult = -1;

						yTarget = (mult * 2) + transform.position.y;
					}
				}

				break;
			case 2:
				pos.x += speed * dt * 0.7f;
				pos.y = Mathf.MoveTowards(pos.y, yTarget, dt * speed * 0.7f);
				if (Mathf.Abs(pos.y - yTarget) < 0.001f)
					state = 3;

				break;
			case 3:
				pos.x -= speed * dt;
				break;
		}

		transform.position = pos;
	}

	public override void GotShot()
	{
		base.GotShot();

		if (bubbleEnemies != null)
		{
			bool bubbleDone = true;
			for (int i = 0; i < bubbleEnemies.Count; i++)
			{
				// Destroyed members compare equal to null in Unity, so the group is done when no
				// member other than this one remains.
				if (bubbleEnemies[i] != null && bubbleEnemies[i] != this)
				{
					bubbleDone = false;
				}
			}

			if (bubbleDone)
			{
				//Spawn a powerup
				bool canSpawn = false;
				int val = 0;

				// Redraws while the value is 1 or 2 and the player already holds the matching
				// powerup.
				do
				{
					canSpawn = true;
					HShooterPlayer play = game.player.GetComponent<HShooterPlayer>();
					val = game.GetRandInt(0, 3, -1);

					if (play.HasLongrangePowerup && val == 1)
						canSpawn = false;

					if (play.HasMultishotPowerup && val == 2)
						canSpawn = false;

				}
				while (!canSpawn);

				Utils.Spawn(game.collectables[val], gameObject);
			}
		}

	}
}
