/*
 * Serializable FTUE step: a key with its list of items.
 */
using System.Collections.Generic;

[System.Serializable]
public class FTUEStepModel
{
    public string Key;
    public List<FTUEItemModel> Items;
}
