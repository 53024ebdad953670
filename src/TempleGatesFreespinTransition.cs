/*
 * Pick screen for a free-spin transition. The player chooses one option button, which reveals the
 * picked value and, after three seconds, tells the dialog data it is complete. Init must run
 * before a click, and it resets the buttons for reuse.
 */
using UnityEngine;

public class TempleGatesFreespinTransition : MonoBehaviour
{
  public tk2dUIItem[] OptionButtons;
  private System.Collections.Generic.List<GameObject> TempAssets;
  private bool done; 
  private PickRewardTransitionDialog Data;

  private void Start()
  {
    foreach (tk2dUIItem button in OptionButtons)
    {
      // Copying the loop variable gives each handler its own button in compilers where the foreach
      // variable is shared across iterations.
      var curButton = button;
      button.OnClick += () =>
      {
        this.Clicked(curButton);
      };
    }

  }

  public void Init(PickRewardTransitionDialog data)
  {
    this.Data = data;
    this.done = false;
    this.TempAssets = new System.Collections.Generic.List<GameObject>();

    //reset options
    foreach (tk2dUIItem button in OptionButtons)
    {
      button.GetComponentInChildren<tk2dSprite>().color = new Color(1f,1f,1,1);
      button.transform.GetChild(0).gameObject.SetActive(false);
    }
  }
  private void Clicked(tk2dUIItem button)
  {
    if (done)
    {
      return;
    }
    foreach (tk2dUIItem unselected in OptionButtons)
    {
      unselected.GetComponentInChildren<tk2dSprite>().color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }
    button.GetComponentInChildren<tk2dSprite>().color = new Color(1f, 1f, 1f, 1f);
    button.transform.GetChild(0).gameObject.SetActive(true);
    button.GetComponentInChildren<tk2dTextMesh>().text = this.Data.PickedValue;
    button.GetComponentInChildren<tk2dTextMesh>().Commit();
    // Invoke finds the method by its name, so renaming RaiseComplete breaks this call.
    this.Invoke("RaiseComplete", 3.0f);
    this.done = true;
  }
  private void RaiseComplete()
  {
    this.Data.RaiseComplete();
  }
}
