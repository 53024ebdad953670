using UnityEngine;

public class StopMusicWhenEnabled : MonoBehaviour
{
    public SimpleMachineView DesiredMachine;

	// Use this for initialization
	void Start ()
    {
        // Runs once on Start, not on later enables, and needs DesiredMachine assigned.
        DesiredMachine.Root.StartFadeMusic();
	}
}
