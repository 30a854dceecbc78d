/// <summary>
/// Three store kinds: Coin is 0 and the default, and Free is 2.
/// </summary>
public enum StoreTypes
{
    Coin,
    Ticket,
    Free
}
