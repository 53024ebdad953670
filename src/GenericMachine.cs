using UnityEngine;

/// <summary>
/// A machine view built from generic data; SymbolWinAnimation plays on the winning symbols that
/// have no win animation of their own.
/// </summary>
public class GenericMachine : SimpleMachineView
{
    public GameObject SymbolWinAnimation;
}
