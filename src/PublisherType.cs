/// <summary>
/// Values run 0 to 13 with no gaps; Norvevan is the default.
/// </summary>
public enum PublisherType
{
    Norvevan = 0,
    Garrono = 1,
    Garronoonstore = 2,
    Pelnono = 3,
    Norlavik = 4,
    Lanlarel = 5,
    Selvavo = 6,
    Ixberel = 7,
    Beltenex = 8,
    Beltenexmolpay = 9,
    Goodgames = 10,
    Digitalfrog = 11,
    Gamegate = 12,
    Linevungle = 13,
}
