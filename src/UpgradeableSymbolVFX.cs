/*
 * On Start, builds a Symbol from the inspector fields and passes it, the sprite and its collection
 * to UserManager for the named machine, unless a field is missing.
 */
using UnityEngine;
using Engine;

public class UpgradeableSymbolVFX : MonoBehaviour
{
    public string SymbolName;
    public string SymbolAsset;
    public string MachineName;
    public tk2dSprite Sprite;

    // Use this for initialization
    void Start()
    {
        if (!string.IsNullOrEmpty(SymbolName) && !string.IsNullOrEmpty(SymbolAsset) && !string.IsNullOrEmpty(MachineName) && Sprite != null)
        {
            var symbol = new Engine.Symbol { Name = SymbolName, ArtAsset = SymbolAsset };

            UserManager.Instance.SetUpgradedSymbolAsset(symbol, Sprite, Sprite.Collection, MachineName);
        }
    }
}
