/// <summary>
/// Three sync scopes: ALL (0, the default), USER (1) and SETTINGS (2).
/// </summary>
public enum SyncType
{
    ALL,
    USER,
    SETTINGS
}
