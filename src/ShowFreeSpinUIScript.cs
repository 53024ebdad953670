/*
 * After an optional delay, finds a SimpleMachineRoot in the scene. It reads the bet resource of
 * the previous machine from the last spin, and when that resource is not "Credits" it sets each
 * secondary SimpleMachineView's root button state to "freespin" and shows the remaining count.
 * Without a root it does nothing.
 */
using UnityEngine;
using System.Collections;
using Engine;

public class ShowFreeSpinUIScript : MonoBehaviour 
{
	public bool Visible;
    public float DelaySeconds;

	IEnumerator Start () 
	{
        if (DelaySeconds > 0)
            yield return new WaitForSeconds(DelaySeconds);
            var Root = FindObjectOfType<SimpleMachineRoot>();
			
			if (Root == null)
				yield break;
				
				//If free games are active, force free games UI
				string FreeSpinResourceName = Root.LastSpinResult.PreviousMachine.GetBetResourceName();
	           
				foreach (SimpleMachineRoot.SecondaryMachine m in Root.SecondaryMachines) 
				{
					var View = m.View;
					if (View is SimpleMachineView) 
					{
						// A bet paid in the resource named "Credits" leaves the UI unchanged.
						if (UserManager.Instance.User.GetResource(FreeSpinResourceName).Name != "Credits"){
							View.Root.ButtonStateOverride = "freespin";
							// The cast truncates, so a count of 3.9 shows as 3.
							int FreeSpinsRemaining =(int)UserManager.Instance.User.GetResource(FreeSpinResourceName).Count;
							(View as SimpleMachineView).UpdateFreespinCount(FreeSpinsRemaining);
						}
					}
				}
	}
}
