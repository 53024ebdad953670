/*
 * Tracks mega-symbol effect objects together with their grid points in two parallel lists, so
 * index i of one list belongs to index i of the other. FadeAllVFX greys every effect and resets
 * its animation. HighlightVFX restores full color on entries whose point matches a symbol's reel
 * and row. CleanUp destroys them all, and also runs on destroy. Start creates the lists, so AddVFX
 * needs Start to have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class MegaSymbolFeatureView : MonoBehaviour
{
    public List<GameObject> MegaSymbolVFXInstances { get; set; } // instances of the megaSymbol spine objects
    public List<Point> MegaSymbolVFXPoints { get; set; }

	void Start ()
	{
	    MegaSymbolVFXInstances = new List<GameObject>();
        MegaSymbolVFXPoints = new List<Point>();
	}

    /// <summary>
    /// Adds to both lists together to keep their indexes aligned.
    /// </summary>
    public void AddVFX(GameObject vfx, Point point)
    {
        MegaSymbolVFXInstances.Add(vfx);
        MegaSymbolVFXPoints.Add(point);
    }

    public void FadeAllVFX()
    {
        foreach(GameObject vfxInstance in MegaSymbolVFXInstances)
        {
            SymbolAnimation symbolAnimation = vfxInstance.GetComponent<SymbolAnimation>();
            if(symbolAnimation != null)
            {
                symbolAnimation.MakeStatic(false, false);
                
                // With the experiment value at 0 the animation restarts on its idle state; any
                // other value leaves it static.
                if (UserManager.Instance.GetExperiment("ForceStaticSymbols") == 0) {
                    symbolAnimation.Rewind();
                    symbolAnimation.Play(new SymbolAnimation.PaylineAnimationState()); //this is now the idle animation, all idles start paused..
                }
                
                if (symbolAnimation._featureWinOverlay != null) {
                    symbolAnimation._featureWinOverlay.SetActive(false);
                }
            }


            tk2dSprite[] sprites = vfxInstance.GetComponentsInChildren<tk2dSprite>();

            foreach(tk2dSprite spr in sprites)
            {
                // Dims each sprite to 30% brightness at full opacity; HighlightVFXAt sets it back
                // to white.
                spr.color = new Color(0.3f, 0.3f, 0.3f, 1.0f);
            }
        }
    }

    public void HighlightVFX(SimpleSymbol simpleSymbol, Transform transform, MegaSymbolDisplayMechanic displayMech)
    {
        if (displayMech != null)
        {
            for (int i = 0; i < MegaSymbolVFXPoints.Count; i++)
            {
                // Point X is matched to the reel index and Y to the visible row; every matching
                // entry is highlighted, and nothing happens when displayMech is null.
                if (MegaSymbolVFXPoints[i].X == simpleSymbol.ReelIndex)
                {
                    if (MegaSymbolVFXPoints[i].Y == simpleSymbol.VisibleIndex)
                    {
                        HighlightVFXAt(i);
                    }
                }
            }
        }
    }

    private void HighlightVFXAt(int index)
    {
        if (MegaSymbolVFXInstances != null && MegaSymbolVFXInstances.Count > index)
        {
            GameObject instance = MegaSymbolVFXInstances[index];
            foreach (tk2dSprite spr in instance.GetComponentsInChildren<tk2dSprite>())
            {
                spr.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }

            SymbolAnimation symAnim = instance.GetComponent<SymbolAnimation>();
            if (symAnim != null && symAnim._featureWinOverlay != null )
            {
                symAnim._featureWinOverlay.SetActive(true);
            }     
            
            // A positive experiment value keeps the symbol static; otherwise the animated version
            // is shown in place of the static one.
            if (UserManager.Instance.GetExperiment("ForceStaticSymbols") > 0) {
                if (symAnim != null) {
                    symAnim.MakeStatic(true, true);
                }
            }              
            else if (symAnim != null) {                
                symAnim.ShowAnimAndHideStatic();
            }
        }
    }

    public void CleanUp()
    {
        if (MegaSymbolVFXInstances != null)
        {
            foreach (GameObject megaSymbolVFXInstance in MegaSymbolVFXInstances)
            {
                UnityEngine.Object.Destroy(megaSymbolVFXInstance);
            }
            MegaSymbolVFXInstances.Clear();
        }

        if (MegaSymbolVFXPoints != null)
        {
            MegaSymbolVFXPoints.Clear();
        }
    }

    void OnDestroy()
    {
        CleanUp();
    }
}
