using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;


    /// <summary>
    /// Machine view for pick volatility bonus rounds.
    /// </summary>
    public class SimplePickVolatilityMachineView : SimpleMachineFeature
    {
        // Use this for initialization
	    void Start () {
		
	    }
	
	    // Update is called once per frame
	    void Update () {
		
        }
    }
