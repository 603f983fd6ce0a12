using System;

/// <summary>
/// Tools for the AF sprite animations. Resource_Clear frees what a finished scene left behind.
/// </summary>
public class AF_STM
{
    public static readonly AF_STM I = new AF_STM();

    public void Resource_Clear() { GC.Collect(); }
}
