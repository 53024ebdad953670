using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The chains of the breaking-chains feature: a chain breaks over its symbol with
/// ChainBreakPrefab, which shows the symbol that was under it.
/// </summary>
public class ChainsMachineFeatureView : MonoBehaviour
{
    public GameObject ChainBreakPrefab;
    public AudioClip BreakChainAudio;
    public float BreakTime = 1f;

    public void PlayBreakChainAudio()
    {
        if (BreakChainAudio != null)
        {
            SlotsAudioManager.Instance.Play(BreakChainAudio);
        }
    }

    /// <summary>
    /// Breaks the chain at reel x, row y over the symbol symbolId of the machine's config; calls
    /// onBroken once the break has played.
    /// </summary>
    public void BreakChain(int x, int y, int symbolId, Action onBroken)
    {
        StartCoroutine(Break(x, y, symbolId, onBroken));
    }

    private IEnumerator Break(int x, int y, int symbolId, Action onBroken)
    {
        SimpleMachineView view = GetComponent<SimpleMachineView>();
        SimpleSymbol symbol = view.Reels[x].GetSymbolAtIndex(y);
        GameObject chainBreak = null;
        if (ChainBreakPrefab != null && symbol != null)
        {
            chainBreak = ChainBreakPrefab.InstantiateOnParent(symbol.transform.parent);
            chainBreak.transform.localPosition = symbol.transform.localPosition;
            tk2dSprite art = chainBreak.GetComponentInChildren<tk2dSprite>();
            if (art != null && symbolId >= 0 && symbolId < view.Machine.Config.Symbols.Count)
            {
                art.SetSprite(view.Reels[x].SymbolArtSet, view.Machine.Config.Symbols[symbolId].ArtAsset);
            }
        }
        yield return new WaitForSeconds(BreakTime);
        if (chainBreak != null)
        {
            Destroy(chainBreak);
        }
        onBroken();
    }
}
