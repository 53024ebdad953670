/*
 * Shows only the level number for an experience value; setting Exp recomputes the level and
 * redraws it.
 */
using UnityEngine;
using Engine;

public class LobbyLevelUI : MonoBehaviour
{
	public tk2dTextMesh Numbers;
	double exp;
	
	public double Exp
	{
		get { return exp;}
		set 
		{
			this.exp = value;
			Engine.LevelWithPercentage level = Engine.GameConfig.Instance.CalculateLevelForExp(value);
			this.Numbers.text = level.Level.LevelNum.ToString();
			this.Numbers.Commit();
		}
	}
}
