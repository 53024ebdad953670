using System;

/// <summary>
/// Announces the bonus wheel spins a level granted; its wheel button takes the player to the wheel
/// (raising OnGotoWheel), OK just closes it.
/// </summary>
public class LevelUpSpinDialog : DialogView
{
    public tk2dTextMesh LevelText;
    public tk2dTextMesh SpinsText;
    public tk2dUIItem GotoWheelButton;
    public tk2dUIItem OKButton;

    public event Action OnGotoWheel;

    void Start()
    {
        if (GotoWheelButton != null)
        {
            GotoWheelButton.OnClick += GotoWheelButton_OnClick;
        }
        if (OKButton != null)
        {
            OKButton.OnClick += Close;
        }
    }

    public void Init(int level, int spinsGranted)
    {
        if (LevelText != null)
        {
            LevelText.text = "Level " + level;
            LevelText.Commit();
        }
        if (SpinsText != null)
        {
            SpinsText.text = spinsGranted + (spinsGranted == 1 ? " Spin" : " Spins");
            SpinsText.Commit();
        }
    }

    private void GotoWheelButton_OnClick()
    {
        Close();
        if (OnGotoWheel != null)
        {
            OnGotoWheel();
        }
    }
}
