/*
 * Wraps an Action as a named IInitStep. The delegate runs only when the iterator is first
 * advanced, and then one frame is yielded.
 */
using System;
using System.Collections;

public class InitLambda : IInitStep {
    private string name;
    private IEnumerator routine;
    
    private InitLambda(string name, IEnumerator routine) {
        this.name = name;
        this.routine = routine;
    }
    
    public static IInitStep Action(string name, Action action) {
        if (action == null) {
            throw new System.ArgumentException("action cannot be null");
        }
        return new InitLambda(name, WithAction(action)); 
    }

    private static IEnumerator WithAction(Action action) {
        action();
        yield return null;
    }

    public string GetName()
    {
        return name;
    }

    public IEnumerator Execute()
    {
        // Hands back the single stored iterator, so a second Execute gets one that has already
        // finished.
        return routine;
    }

}
