/*
 * Inspector data naming a machine and how to load it.
 */
using UnityEngine;

public class LoadTarget : MonoBehaviour
{
	public string MachineName;
	public string LoadType;
	public bool IsHighRoller;
	public int Rarity;
}
