// Stand-in for the UnbiasedTime plug-in: the device clock plus an offset a test can set to move days forward.
using System;

public class UnbiasedTime
{
    private static UnbiasedTime instance;

    // Added to the device clock; a test may set it, e.g. TimeSpan.FromDays(1).
    public static TimeSpan offset = TimeSpan.Zero;

    public static UnbiasedTime Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new UnbiasedTime();
            }
            return instance;
        }
    }

    public DateTime Now()
    {
        return DateTime.Now + offset;
    }
}
