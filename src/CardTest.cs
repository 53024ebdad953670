/*
 * Test harness for a PlayingCard. Start calls FlipTo to turn the card face down, and an on-screen
 * button, a tenth of the screen height square, flips it to the opposite face.
 */
using UnityEngine;

public class CardTest : MonoBehaviour
{
    public PlayingCard Card;

    void Start()
    {
        Card.FlipTo(false, () => { }, true, 0.5f);
    }

    void OnGUI()
    {
        if (GUILayout.Button("Flip", GUILayout.Height(Screen.height/10), GUILayout.Width(Screen.height / 10)))
        {
            if (Card.FaceUp)
            {
                Card.FlipTo(false, () => {}, false, 5.0f);
            }
            else
            {
                Card.FlipTo(true, () => { }, false, 5.0f);
            }
        }
    }
}
