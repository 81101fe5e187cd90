/*
 * Defines a component whose Start and Update bodies are empty.
 */
using UnityEngine;

public class Boss2Platformer : MonoBehaviour
{


    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
