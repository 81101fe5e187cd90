/*
 * An empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class MonsterAttackPlane : MonoBehaviour
{
}
