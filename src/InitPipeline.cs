/*
 * Runs start-up steps in dependency order. Create lets a caller register each step and what it
 * depends on, and Run starts every step whose dependencies are complete. Each step that finishes
 * triggers another scan, which starts whatever has become ready. Steps run as coroutines on
 * UnityRunner.Instance, so several may be in flight at once, and the started set keeps any step
 * from starting twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The start-up steps as a dependency graph: Run starts every step whose dependencies are done,
/// each as a coroutine, so independent steps run side by side. OnStepCompleted is raised after
/// each step, with the count done so far.
/// </summary>
public class InitPipeline
{
    public class Item
    {
        internal readonly IInitStep Step;

        internal readonly List<IInitStep> Dependencies = new List<IInitStep>();

        internal Item(IInitStep step)
        {
            Step = step;
        }

        public Item DependsOn(params IInitStep[] steps)
        {
            Dependencies.AddRange(steps);
            return this;
        }
    }

    public class Graph
    {
        internal readonly List<Item> Items = new List<Item>();

        public Item AddItem(IInitStep step)
        {
            Item item = new Item(step);
            Items.Add(item);
            return item;
        }
    }

    private readonly Graph graph = new Graph();

    private readonly HashSet<IInitStep> started = new HashSet<IInitStep>();

    private readonly HashSet<IInitStep> completed = new HashSet<IInitStep>();

    public event EventHandler<PipelineStatusArgs> OnStepCompleted;

    private InitPipeline()
    {
    }

    public static InitPipeline Create(Action<Graph> build)
    {
        InitPipeline pipeline = new InitPipeline();
        build(pipeline.graph);
        return pipeline;
    }

    public void Run()
    {
        StartReadySteps();
    }

    private void StartReadySteps()
    {
        foreach (Item item in graph.Items)
        {
            // A step runs only once every listed dependency has completed, so a step that depends
            // on one not in the graph, or on itself through a cycle, never starts.
            if (!started.Contains(item.Step) && item.Dependencies.TrueForAll(completed.Contains))
            {
                started.Add(item.Step);
                UnityRunner.Instance.StartCoroutine(RunStep(item.Step));
            }
        }
    }

    private IEnumerator RunStep(IInitStep step)
    {
        yield return step.Execute();
        // The step is marked complete before the event and the rescan, so the count reported
        // includes it and the steps that depend on it can start.
        completed.Add(step);
        if (OnStepCompleted != null)
        {
            OnStepCompleted(this, new PipelineStatusArgs
            {
                CompletedStepName = step.GetName(),
                CompletedSteps = completed.Count,
                TotalSteps = graph.Items.Count
            });
        }
        StartReadySteps();
    }
}
