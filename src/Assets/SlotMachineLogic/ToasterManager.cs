/*
 * Shows toaster popups one at a time from a first-in, first-out queue of configs. Queue starts one
 * when none is current. Update, called each frame by its owner, retires the current one after its
 * Duration, and DismissToaster retires or unqueues a given config. Each switch goes through
 * PopNext in two passes: the first slides the visible toaster back and clears Current, then the
 * tween's completion destroys it and calls PopNext again to show the next config.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Holoville.HOTween;

namespace Assets.SlotMachineLogic
{
  public class ToasterConfig
  {
    /// <summary>
    /// Seconds the manager's slide-in and slide-out tweens take. The AnimateIn, StayOn and Out
    /// times below drive the separate sequence in ToasterView instead.
    /// </summary>
    public float AnimationTime = 0.5F;

    public string Title { get; set; }

    public string Description { get; set; }

    public string Image { get; set; }

    public int Count { get; set; }

    public int EndCount { get; set; }

    public TimeSpan Duration { get; set; }

    public Vector3 StartPosition { get; set; }

    public Vector3 EndPosition { get; set; }

    /// <summary>
    /// When true, Update never retires this toaster, so it stays until DismissToaster is called for
    /// it. With false and the default zero Duration, it is retired on the first Update after it
    /// appears.
    /// </summary>
    public bool IgnoreDuration { get; set; }

    public ToasterView ToasterPrefabOverride { get; set; }

    public Action<ToasterView> OnInit { get; set; }

    public ToasterConfig()
    {
      IgnoreDuration = false;
    }

    public float AnimateInTimeInSec { get; set; }

    public float AnimateStayOnTimeInSec { get; set; }

    public float AnimateOutTimeInSec { get; set; }
  }

  public class ToasterManager
  {
    public ToasterManager(ToasterView toasterPrefab)
    {
      ToasterPrefab = toasterPrefab;
      ConfigQueue = new List<ToasterConfig>();
    }

    private ToasterView ToasterPrefab { get; set; }

    private List<ToasterConfig> ConfigQueue { get; set; }

    /// <summary>
    /// Config of the toaster on screen. It is null both when idle and while the previous toaster is
    /// sliding out, which makes Queue wait for that slide to finish.
    /// </summary>
    private ToasterConfig Current { get; set; }

    private DateTime StartTime { get; set; }

    private ToasterView LastToaster { get; set; }

    public void Queue(ToasterConfig config)
    {
      ConfigQueue.Add(config);
      if (Current == null)
      {
        PopNext();
      }
    }

    public void Update()
    {
      if (Current == null)
      {
        return;
      }

      if (DateTime.UtcNow - StartTime >= Current.Duration && !Current.IgnoreDuration)
      {
        PopNext();
      }
    }

    public void DismissToaster(ToasterConfig toaster)
    {
      if (Current == toaster)
      {
        PopNext();
      }
      else if (ConfigQueue.Contains(toaster))
      {
        ConfigQueue.RemoveAt(ConfigQueue.IndexOf(toaster));
      }
    }

    private void PopNext()
    {
      if (LastToaster != null)
      {
        if (Current != null)
        {
          HOTween.To(LastToaster.transform, LastToaster.Config.AnimationTime, new TweenParms().Prop("position", LastToaster.StartPosition).Ease(EaseType.EaseInSine)
            .OnComplete((t) =>
            {
              if (LastToaster != null)
              {
                LastToaster.Close();
                GameObject.Destroy(LastToaster.gameObject);
                LastToaster = null;
                PopNext();
              }
            }));
        }

        Current = null;
        return;
      }

      if (ConfigQueue.Count == 0)
      {
        return;
      }
      StartTime = DateTime.UtcNow;
      Current = ConfigQueue[0];
      ConfigQueue.RemoveAt(0);

      ToasterView toaster = null;
      if (Current.ToasterPrefabOverride != null)
      {
        toaster = (ToasterView)UnityEngine.Object.Instantiate(Current.ToasterPrefabOverride);
      }
      else
      {
        toaster = (ToasterView)UnityEngine.Object.Instantiate(ToasterPrefab);
      }

      toaster.Populate(Current);

      if (Current.OnInit != null)
      {
        Current.OnInit(toaster);
      }

      toaster.transform.position = Current.StartPosition;
      HOTween.To(toaster.transform, toaster.Config.AnimationTime, new TweenParms().Prop("position", Current.EndPosition));
      LastToaster = toaster;
    }
  }
}
