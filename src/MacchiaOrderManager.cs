/// <summary>
/// Sorting order shared by both players' stains; each new stain takes the current value and
/// increments it.
/// </summary>
public static class MacchiaOrderManager
{
    public static int ordineCorrente = 0;
}
