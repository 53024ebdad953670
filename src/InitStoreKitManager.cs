/*
 * Init step whose Execute calls ApplyStoreKitHack synchronously and then yields a single frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


public class InitStoreKitManager : IInitStep{
    public InitStoreKitManager() {

    }

    public string GetName() {
        return "InitStoreKitManager";
    }

    public IEnumerator Execute() {
        ApplyStoreKitHack();
        yield return null;
    }
    void ApplyStoreKitHack() {        
    }
}
