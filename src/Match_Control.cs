using UnityEngine;

/// <summary>
/// Debug panel that switches control mode, map shape and color count on the engine.
/// </summary>
public class Match_Control : MonoBehaviour
{
    public MatchPuzzle_engine m_engine;

    public UILabel m_colors;

	// Use this for initialization
	void Start ()
    {
        
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Throws if the label text is not an integer, so it must hold a number from the start.
        if (int.Parse(m_colors.text) != m_engine.m_block_color)
        {
            m_colors.text = m_engine.m_block_color.ToString();
        }
	}

    public void Set_Control_SWIPE()
    {
        m_engine.m_control_type = MatchPuzzle_engine.CONTROL_TYPE.SWIPE;
    }

    public void Set_Control_SWIPE_BLAST()
    {
        m_engine.m_control_type = MatchPuzzle_engine.CONTROL_TYPE.SWIPE_BLAST;
    }

    public void Set_Control_BLAST()
    {
        m_engine.m_control_type = MatchPuzzle_engine.CONTROL_TYPE.BLAST;
    }

    public void Set_Control_DRAG()
    {
        m_engine.m_control_type = MatchPuzzle_engine.CONTROL_TYPE.DRAG;
    }

    public void Set_Map_SQUARE()
    {
        m_engine.m_tile_type = MatchPuzzle_engine.MAP_TYPE.SQUARE;
        // Rebuilds the map at once so the new tile shape takes effect; the rebuilt board takes input
        // at once (the ready sequence runs only once a stage).
        m_engine.Map_Init();
        m_engine.Map_Make();
        m_engine.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_READY);
    }

    public void Set_Map_HEXA()
    {
        m_engine.m_tile_type = MatchPuzzle_engine.MAP_TYPE.HEXA;
        m_engine.Map_Init();
        m_engine.Map_Make();
        m_engine.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_READY);
    }

    /// <summary>
    /// Color count is kept between 2 and 8 inclusive.
    /// </summary>
    public void Set_Color_UP()
    {
        if (m_engine.m_block_color >= 8)
        {
            return;
        }

        m_engine.m_block_color++;
    }

    public void Set_Color_DOWN()
    {
        if (m_engine.m_block_color <= 2)
        {
            return;
        }

        m_engine.m_block_color--;
    }
}
