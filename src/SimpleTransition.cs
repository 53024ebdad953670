using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An animated transition of a machine, found by its GameObject's name: Trigger shows it and plays
/// its steps one after another, each spawning one of its prefabs for its duration; then the
/// transition hides again and OnComplete runs. Code may swap what a swappable step spawns
/// (PrefabToSpawn); Trigger(false) plays the step's own prefabs instead.
/// </summary>
public class SimpleTransition : MonoBehaviour
{
    [Serializable]
    public class TransitionStep
    {
        public GameObject[] Prefabs;

        public Transform Parent;

        public float DurationSeconds;

        public bool Swappable;

        private GameObject[] swapped;

        public event Action<TransitionStep> OnExecute;

        public GameObject[] PrefabToSpawn
        {
            get { return swapped ?? Prefabs; }
            set { swapped = value; }
        }

        /// <summary>
        /// The prefab copy the running step shows.
        /// </summary>
        public GameObject SpawnedInstance { get; internal set; }

        /// <summary>
        /// Raised once: the operation that swaps the step's prefab subscribes before each trigger,
        /// so its handler is let go once it has run.
        /// </summary>
        internal void RaiseExecute()
        {
            Action<TransitionStep> execute = OnExecute;
            OnExecute = null;
            if (execute != null)
            {
                execute(this);
            }
        }
    }

    /// <summary>
    /// One step at play; skipping it (or a press on a SetActiveOnPress it spawned) ends it early.
    /// </summary>
    public class TransitionStepOperation : MachineOperation
    {
        private readonly SimpleTransition transition;

        private readonly TransitionStep step;

        private readonly bool useSwapAsset;

        public TransitionStepOperation(SimpleTransition transition, TransitionStep step, bool useSwapAsset)
        {
            this.transition = transition;
            this.step = step;
            this.useSwapAsset = useSwapAsset;
            Skippable = true;
        }

        protected override IEnumerator Process()
        {
            GameObject[] prefabs = useSwapAsset || !step.Swappable ? step.PrefabToSpawn : step.Prefabs;
            if (prefabs != null && prefabs.Length > 0)
            {
                GameObject prefab = prefabs[UnityEngine.Random.Range(0, prefabs.Length)];
                if (prefab != null)
                {
                    step.SpawnedInstance = Util.InstantiateOnParent(prefab, step.Parent != null ? step.Parent : transition.transform);
                    foreach (SetActiveOnPress press in step.SpawnedInstance.GetComponentsInChildren<SetActiveOnPress>(true))
                    {
                        press.SimpleTransition = this;
                    }
                }
            }
            step.RaiseExecute();
            if (step.DurationSeconds > 0f)
            {
                yield return new WaitForSeconds(step.DurationSeconds);
            }
        }

        protected override void OnSkippedOrCompleted()
        {
            if (step.SpawnedInstance != null)
            {
                UnityEngine.Object.Destroy(step.SpawnedInstance);
                step.SpawnedInstance = null;
            }
        }
    }

    public List<TransitionStep> Steps = new List<TransitionStep>();

    /// <summary>
    /// Runs when the last step has ended.
    /// </summary>
    public Action OnComplete;

    private MachineOperationQueue queue;

    public string GetName()
    {
        return gameObject.name;
    }

    public void Trigger(bool useSwapAsset = true)
    {
        gameObject.SetActive(true);
        queue = new MachineOperationQueue();
        foreach (TransitionStep step in Steps)
        {
            queue.Push(new TransitionStepOperation(this, step, useSwapAsset));
        }
        if (queue.IsEmpty())
        {
            Completed();
            return;
        }
        queue.OnQueueEmpty = Completed;
        queue.Execute();
    }

    /// <summary>
    /// Ends the running step; the next one then plays.
    /// </summary>
    public void Skip()
    {
        if (queue != null)
        {
            queue.Skip();
        }
    }

    public bool IsQueueEmpty()
    {
        return queue == null || queue.IsEmpty();
    }

    private void Completed()
    {
        gameObject.SetActive(false);
        if (OnComplete != null)
        {
            OnComplete();
        }
    }
}
