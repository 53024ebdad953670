using UnityEngine;

public class VisibilityToggle : MonoBehaviour
{
	public GameObject[] Toggles;
	public int InitialState;

	int CurrentState;
	bool StateChanged;
	
	public int State
	{ set {
			CurrentState = value;
			StateChanged = true;
			// An index beyond the toggles only logs a warning and leaves visibility unchanged. A
			// negative value hides every toggle.
			if (CurrentState < Toggles.Length) {
				for (int i = 0;i < Toggles.Length;i++) {
					Toggles[i].SetActive(i == CurrentState);
				}
			}
			else
				Debug.LogWarning("Visibility Toggle on "+gameObject.name+" exceeded definitions");
		}
	}

	void Start()
	{
		// InitialState is applied only if no other script set State before Start.
		if (!StateChanged)
			State = InitialState; //call the setter method to update the display, after first checking if State had been changed by another script before Start() has been called
	}
}
