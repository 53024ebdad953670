/*
 * Hooks into a machine view's spin start and stop events: a spin start destroys any effect object
 * held in SpawnedVFX, and a spin stop looks up the result's first SpawnSymbolVFXDisplayMechanic.
 */
using Engine;
using System.Linq;
using UnityEngine;

public class SpawnSymbolVFX : MonoBehaviour
{
    public SimpleMachineView AttachedMachine;
    public GameObject SymbolVFX;
    private GameObject SpawnedVFX;

    public void Awake()
    {
        // AttachedMachine must be assigned in the inspector before this object wakes, or these
        // subscriptions throw.
        AttachedMachine.OnSpinStoppedReceiver += OnSpinStopped;
        AttachedMachine.OnSpinStartReceiver += OnSpinStarted;
    }

    public void OnSpinStopped(Spin spin)
    {
        // FirstOrDefault gives null when no mechanic matches, and the as cast then yields null
        // instead of throwing.
        SpawnSymbolVFXDisplayMechanic SpawnSymbolMech = spin.Result.DisplayMechanics.FirstOrDefault(mech => mech is SpawnSymbolVFXDisplayMechanic) as SpawnSymbolVFXDisplayMechanic;
    }

    public void OnSpinStarted(Spin spin)
    {
        // Unity's overloaded comparison also treats an already destroyed object as null, so
        // Destroy is not called on it twice.
        if(SpawnedVFX != null)
        {
            Destroy(SpawnedVFX);
        }
    }
}
