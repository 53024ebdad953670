/*
 * Groups sprites under a level name, which MachineMasteryUIWidget matches to show or hide them.
 */
using System.Collections.Generic;
using UnityEngine;

public class MasteryLevelIconContainer : MonoBehaviour
{
    public List<tk2dSprite> Icons;
    public string LevelName;
}
