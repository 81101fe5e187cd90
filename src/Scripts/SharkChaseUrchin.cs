/*
 * Circles the object around its start position at radius 0.6666, beginning at a random angle.
 */
using UnityEngine;

public class SharkChaseUrchin : MonoBehaviour
{
	public SharkAttackSystem sys;
	Vector3 pos;
	float timer;

	void Start()
	{
		pos = transform.position;
		timer = sys.game.GetRandFloat(0, 6.28f, sys.randIdx++);
	}

	void Update()
	{
		// At three radians per second, one lap takes about 2.1 seconds.
		timer += Time.deltaTime*3f;
		transform.position = pos + new Vector3(Mathf.Sin(timer), Mathf.Cos(timer)) * 0.6666f;
	}
}
