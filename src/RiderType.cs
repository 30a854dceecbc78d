/// <summary>
/// Six rider kinds, numbered from Biker at 0 up to Urbanman at 5.
/// </summary>
public enum RiderType
{
    Biker = 0,
    Bobber,
    Racer,
    Rider1,
    Rider2,
    Urbanman
}
