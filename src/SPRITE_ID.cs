/// <summary>
/// Animations of the scene-change overlay's AF_SPRITE_ANI.
/// </summary>
public enum SPRITE_ID
{
    IN_OUT_ATTACK_IN,
    IN_OUT_ATTACK_OUT,
    IN_OUT_STAR_IN,
    IN_OUT_STAR_OUT,
}
