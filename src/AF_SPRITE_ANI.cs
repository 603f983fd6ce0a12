using UnityEngine;

/// <summary>
/// Plays one sprite animation at a time and tints the widget on this object with m_Color. With no
/// frames in the build each animation lasts ClipLength seconds; a finished one-shot animation sets
/// m_isPause.
/// </summary>
public class AF_SPRITE_ANI : MonoBehaviour
{
    private const float ClipLength = 0.5f;

    public Color m_Color = Color.white;
    public bool m_isLoop;
    public bool m_isAutoUpdate = true;
    public bool m_isPause;

    private float m_time;

    public void SetAnimation(int _aniId)
    {
        m_time = 0f;
        m_isPause = false;
    }

    void Update()
    {
        UIWidget _widget = GetComponent<UIWidget>();
        if (_widget != null) _widget.color = m_Color;

        if (m_isPause || !m_isAutoUpdate) return;

        m_time += Time.deltaTime;
        if (m_time < ClipLength) return;

        if (m_isLoop) m_time -= ClipLength;
        else m_isPause = true;
    }
}
