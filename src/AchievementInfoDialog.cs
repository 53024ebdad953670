using System;
using Engine;

/// <summary>
/// The details of one trial of a high roller machine; closing it runs OnClose.
/// </summary>
public class AchievementInfoDialog : DialogView
{
    public tk2dUIItem CloseButton;

    public event Action OnClose;

    public Engine.Config.Achievement Achievement { get; private set; }

    void Start()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += Close;
        }
    }

    public void Build(Engine.Config.Achievement achievement, User user)
    {
        Achievement = achievement;
    }

    public override void Close()
    {
        base.Close();
        if (OnClose != null)
        {
            OnClose();
        }
    }
}
