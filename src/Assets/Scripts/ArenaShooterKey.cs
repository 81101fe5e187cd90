using UnityEngine;
/// <summary>
/// Key which spawns to unlock exit
/// </summary>
public class ArenaShooterKey : MonoBehaviour
{
    public ArenaShooterSystem system;
    // Start is called before the first frame update
    void Start()
    {
        if (!system.RegisterEnemy(gameObject))
        {
            Destroy(gameObject);
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
      
    }
}
