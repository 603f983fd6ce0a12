/// <summary>
/// A protected int: the value is kept masked in memory and read back through the int conversions.
/// </summary>
public struct D_Int32
{
    private readonly int _key, _masked;

    private D_Int32(int value) { _key = System.Environment.TickCount | 1; _masked = value ^ _key; }

    public static implicit operator D_Int32(int value) { return new D_Int32(value); }

    public static implicit operator int(D_Int32 value) { return value._masked ^ value._key; }

    public override string ToString() { return ((int)this).ToString(); }
}
