/// <summary>
/// Subclass to handle MatchX Basic Bonus Features - Custom Generic Component
/// </summary>
public class MatchXBasicBonusFeatureDialogView : BasicBonusFeatureDialogView
{
    public MatchXBonusFeatureView View;

    public void CreateView(Engine.MatchXPickFeature feature, SimpleMachineRoot root)
    {
        View.Init(feature, root);
        // The bet amount passed to OnEnd is ignored; the view always calls it with 0.
        View.OnEnd = OnEndBonusGame;
    }

    public void Spin(double betAmount)
    {
        View.DoSpin(betAmount);
    }

    // InitBasicBonusFeature is only for showing VFX now,
    // Primary Game Setup is done on "Spin" when you are initialized and Spun
    public override void InitBasicBonusFeature()
    {
        StartCoroutine(ShowPreInitVFX());
    }

    public void OnEndBonusGame(double betAmount)
    {
        Close();
    }
}
