/*
 * Lazily created single pool of reusable symbol views, plus a shared experience value whose
 * changes are announced through an event. Released views are reset, deactivated and queued.
 * GetSymbolView hands back the oldest queued one, or instantiates the prefab when the queue is
 * empty.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Symbol View Pool singleton class is used to cache game objects to avoid calls to Destroy and Instantiate
/// </summary>
public class SymbolViewPool
{
  private static SymbolViewPool instance;

  private Queue<SymbolView> Available;

  public event Action ExpValueChanged;

  public double ExpValue;

  private SymbolViewPool()
  {
    Available = new Queue<SymbolView>();
  }

  public static SymbolViewPool Instance
  {
    get
    {
      return instance ?? (instance = new SymbolViewPool());
    }
  }

  public SymbolView GetSymbolView(SymbolView symbolViewPrefab)
  {
    // Pooled views are returned whatever prefab is passed; the prefab is only used when nothing is
    // queued.
    if (Available.Count > 0)
    {
      var a = Available.Dequeue();
      // A queued view destroyed elsewhere compares equal to null under Unity's object equality, so
      // it is skipped and the next one is tried.
      if (a == null)
      {
        // In case it doesn't auto clean...
        return GetSymbolView(symbolViewPrefab);
      }
      a.gameObject.SetActive(true);
      return a;
    }
    else
    {
      var tempGO = (GameObject)UnityEngine.Object.Instantiate(symbolViewPrefab.gameObject, Vector3.zero, Quaternion.identity);
      return tempGO != null ? tempGO.GetComponent<SymbolView>() : null;
    }
  }

  public void FlushAvailable()
  {
    if (Available == null)
      return;

    while (Available.Count > 0)
    {
      var symbol = Available.Dequeue();
      if (symbol != null)
        GameObject.Destroy(symbol.gameObject);
    }

    Available.Clear();
  }

  public void ReleaseSymbolView(SymbolView view)
  {
    view.transform.parent = null;
    view.transform.position = Vector3.zero;
    view.transform.rotation = Quaternion.identity;
    view.transform.localPosition = Vector3.zero;
    view.transform.localRotation = Quaternion.identity;
    // -1 marks the view as not on any reel or sticky position.
    view.CurrentReelIndex = -1;
    view.CurrentStickyPos = -1;
    view.gameObject.SetActive(false);
    view.SetParts(0, 0, 0);
    view.SetSwappedParts(0, 0, 0);
    view.SwappedSymbol = null;
    view.Symbol = null;
    view.SymbolBGName = null;
    Available.Enqueue(view);
  }

  public void ChangeExpValue(double value)
  {
    ExpValue = value;
    if (this.ExpValueChanged != null)
      this.ExpValueChanged();
  }
}
