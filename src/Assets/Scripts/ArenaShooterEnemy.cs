using UnityEngine;
/// <summary>
/// Enemy class
/// </summary>
public class ArenaShooterEnemy : MonoBehaviour
{
    //GotShot - Enemy was hit and potentially killed
    public virtual void GotShot()
    { }
}
