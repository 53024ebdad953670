/*
 * Holds inspector references to a banner image and its in and out animation objects.
 */
using UnityEngine;

public class Banner : MonoBehaviour 
{
    public GameObject BannerImage;
    public GameObject AnimationIn;
    public GameObject AnimationOut;
}
