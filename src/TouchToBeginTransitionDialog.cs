/// <summary>
/// Subclass that adds no members to TransitionDialog, so only its type sets it apart.
/// </summary>
public class TouchToBeginTransitionDialog : TransitionDialog
{
}
