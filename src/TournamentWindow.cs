/*
 * Shows the tournament of MachineName. StartTournament sets the machine and refreshes once, and
 * Update refreshes every frame while the window is open. Refresh clears all three texts when there
 * is no tournament. Otherwise it shows the one-based place, the score and the time left. SetText
 * writes and commits a mesh only when its text changes, so refreshing every frame is cheap.
 * UserManager.Instance.User must be loaded before StartTournament or while the window is open.
 */
using System;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The machine's tournament panel: the player's place and score in the machine's tournament and
/// the time left. Open slides the panel in, Close out.
/// </summary>
public class TournamentWindow : MonoBehaviour
{
    public GameObject Window;
    public tk2dTextMesh PlaceText;
    public tk2dTextMesh ScoreText;
    public tk2dTextMesh TimeLeftText;
    public Vector3 OpenPosition;
    public Vector3 ClosedPosition;

    public bool IsOpen { get; private set; }

    public string MachineName { get; private set; }

    /// <summary>
    /// Follows the tournament of the machine; a name with no tournament shows none.
    /// </summary>
    public void StartTournament(string machineName)
    {
        MachineName = machineName;
        Refresh();
    }

    public void OpenWindow(bool animate)
    {
        // IsOpen is set even when Window is null and nothing moves.
        IsOpen = true;
        Move(OpenPosition, animate);
    }

    public void CloseWindow(bool animate)
    {
        IsOpen = false;
        Move(ClosedPosition, animate);
    }

    void Update()
    {
        if (IsOpen)
        {
            Refresh();
        }
    }

    private void Move(Vector3 position, bool animate)
    {
        if (Window == null)
        {
            return;
        }
        if (animate)
        {
            // Slides over half a second; with animate false the window jumps to the position at
            // once.
            HOTween.To(Window.transform, 0.5f, new TweenParms().Prop("localPosition", position));
        }
        else
        {
            Window.transform.localPosition = position;
        }
    }

    private void Refresh()
    {
        User user = UserManager.Instance.User;
        Tournament tournament = MachineName != null ? user.GetTournamentForMachine(MachineName) : null;
        if (tournament == null)
        {
            SetText(PlaceText, string.Empty);
            SetText(ScoreText, string.Empty);
            SetText(TimeLeftText, string.Empty);
            return;
        }
        // The place is zero-based, so place 0 shows "#1".
        SetText(PlaceText, "#" + (user.GetPlaceInTournament(MachineName) + 1));
        SetText(ScoreText, Util.CreditFormat(tournament.UserCurrentScore, false, false, Util.DecimalFormat.NoDecimals));
        // Measured against UtcNow, so StartTime is treated as UTC. For example, a start of 12:00
        // with a one-hour duration leaves 15 minutes at 12:45; at or after 13:00 the text shows
        // "Ended".
        TimeSpan left = tournament.StartTime + tournament.Duration - DateTime.UtcNow;
        SetText(TimeLeftText, left > TimeSpan.Zero ? Util.ConvertTimeToString(left) : "Ended");
    }

    private static void SetText(tk2dTextMesh mesh, string text)
    {
        // Skipping unchanged text avoids a Commit every frame.
        if (mesh != null && mesh.text != text)
        {
            mesh.text = text;
            mesh.Commit();
        }
    }
}
