/*
 * Serializable coaster card data that adds one integer range field.
 */
using System;

[Serializable]
public class BYOCoasterData : BaseCoasterData
{
    public int range;
    public BYOCoasterData() { }
}
