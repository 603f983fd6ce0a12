/*
 * Once init_fly is called, moves m_sprite in a straight line from start to end over FlyTime
 * seconds of scaled time, then runs the optional finish delegate and destroys its game object.
 */
using UnityEngine;

/// <summary>
/// Flies an item sprite from one world position to another, then runs the finish delegate and removes
/// itself.
/// </summary>
public class ScriptFlyItem : MonoBehaviour
{
    private const float FlyTime = 0.5f;

    public UISprite m_sprite;

    private Vector3 m_pos_start;
    private Vector3 m_pos_end;
    private EventDelegate m_end_ED;
    /// <summary>
    /// Negative means idle, so Update does nothing until init_fly sets it to 0.
    /// </summary>
    private float m_time = -1f;

    public void init_fly(MonoBehaviour _sender, Vector3 _pos_start, Vector3 _pos_end, string _spriteName, EventDelegate _end_ED)
    {
        m_pos_start = _pos_start;
        m_pos_end = _pos_end;
        m_end_ED = _end_ED;
        m_sprite.spriteName = _spriteName;
        m_sprite.transform.position = _pos_start;
        m_time = 0f;
    }

    void Update()
    {
        if (m_time < 0f) return;

        m_time += Time.deltaTime;
        // Clamped so the sprite stops on the end: at 0.25 s the factor is 0.5, at 0.6 s it stays
        // 1.
        m_sprite.transform.position = Vector3.Lerp(m_pos_start, m_pos_end, Mathf.Clamp(m_time / FlyTime, 0f, 1f));
        if (m_time < FlyTime) return;

        m_time = -1f;
        if (m_end_ED != null) m_end_ED.Execute();
        Destroy(gameObject);
    }
}
