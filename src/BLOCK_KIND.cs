/// <summary>
/// The kind of a map tile's block. The values are stored in the map files.
/// </summary>
public enum BLOCK_KIND
{
    NONE = 0,
    OBSTRUCT = 1,
    NORMAL = 2,
    SPECIAL = 3,
}
