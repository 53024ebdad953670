/*
 * Serializable list of starting credit amounts, null until a deserializer sets it.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class StartingCreditConfig
{   
    public StartingCreditConfig() { }
    public List<double> CreditAmount { get; set; }
}
