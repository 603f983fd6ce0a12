/*
 * Implements a special bomb block whose colour value picks its effect when triggered. Call_Effect
 * is the entry point. It lets the block fire once, switches the engine into its moving state and
 * plays a sound. It then starts WAIT_MOVEING for a single bomb or MIX_WAIT_MOVEING for a swapped
 * pair, or just marks the block dead. Both coroutines wait for the swipe glide to end, then spawn
 * MatchPuzzle_Missile collider objects or run L_LINE_Effect, which marks every live block of one
 * colour and later triggers each one. Block_Make must run before triggering, since it sets the
 * engine reference and clears the one-shot flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MatchPuzzle_boom : MatchPuzzle_block
{
    /// <summary>
    /// One-shot guard. The first accepted Call_Effect sets it, so later calls return at once; only
    /// Block_Make clears it.
    /// </summary>
    public bool m_isBoom;

    // Use this for initialization
    void Start()
    {
        // Type and state are assigned directly here, without SetState; Block_Make sets the state
        // again through SetState.
        m_type = BLOCK_TYPE.BOOM;
        m_STATE = BLOCK_STATE.CREATED;
    }

    public void Block_Make(MatchPuzzle_engine _engine)
    {
        // Clears the one-shot flag so the next Call_Effect is accepted, and stores the engine that
        // the effect code reads and switches.
        m_isBoom = false;
        m_ENGINE = _engine;
        SetState(BLOCK_STATE.CREATED);

        // The colour picks the sprite; a colour outside 0 to 3 leaves the sprite unchanged.
        switch (m_color)
        {
            case 0:
                m_Sprite.spriteName = "special_2";
                break;
            case 1:
                m_Sprite.spriteName = "special_1";
                break;
            case 2:
                m_Sprite.spriteName = "special_4";
                break;
            case 3:
                m_Sprite.spriteName = "special_3";
                break;
        }
    }

    public override void Call_Effect(MatchPuzzle_tile _tile, MatchPuzzle_tile _sTile = null, int _isMix = 0, bool _isDirect = true)
    {
        // Returns with no effect if the bomb has already fired, if the call is not direct, or if
        // Check_Object reports true for the tile; the flag is set only after these checks pass.
        if (m_isBoom || !_isDirect || Check_Object(_tile)) return;
        m_isBoom = true;//폭탄이 터지는 조건으로 들어온 아이템이 여러번 터지는걸 방지
        // The engine enters its moving state unless it is already in RESULT, so a late trigger
        // does not move it out of RESULT; the same check is repeated after each glide.
        if (m_ENGINE.GetState() != MatchPuzzle_engine.UI_STATE.RESULT) m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);


        // Colours 2 and 3 share one sound, and any colour outside 0 to 3 plays none.
        switch (m_color)
        {
            case 0:
                SoundManager.PlayEffectSound("Effect_Specialblock_3");
                break;
            case 1:
                SoundManager.PlayEffectSound("Effect_Specialblock_2");
                break;
            case 2:
            case 3:
                SoundManager.PlayEffectSound("Effect_Specialblock_1");
                break;
        }

        // A _isMix value other than 0, 1 or 2 starts nothing, yet the flag stays set and the
        // tutorial call below still runs.
        switch (_isMix)
        {
            case 0://단일 효과
                StartCoroutine(WAIT_MOVEING(_tile, _sTile));
                break;
            case 1://혼합 효과
                StartCoroutine(MIX_WAIT_MOVEING(_tile, _sTile));
                break;
            case 2://폭발물에 맞아 사라지는 효과
                SetState(BLOCK_STATE.DIE);
                break;
        }

        // Tutorial progress is reported whenever the selected stage is on planet 0, whichever
        // branch ran.
        if (Global_Manager.m_Select_Stage.m_Planet_Num == 0)
        {
            Singleton<Tutorial_Manager>.I.Matching();
        }
    }

    private IEnumerator WAIT_MOVEING(MatchPuzzle_tile _tile, MatchPuzzle_tile _sTile)
    {
        // Waits frame by frame until the triggering tile stops swiping and any partner tile has
        // also finished, so the position read next is where the block settled.
        while (_tile.m_IsSwiping || (_sTile != null && !_sTile.IsEnd_Swiping()))
        {
            yield return null;
        }

        Vector3 _pos = _tile.transform.localPosition;
        // The block is marked DIE before its effect launches; the effect coroutines still run on
        // this component afterwards.
        SetState(BLOCK_STATE.DIE);
        if (m_ENGINE.GetState() != MatchPuzzle_engine.UI_STATE.RESULT) m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);

        switch (m_color)
        {
            case 0:
                // Colour 0 clears one colour. It uses the partner block's colour after a swap,
                // otherwise a random colour from 0 to m_KIND_COUNT minus 1, since the integer
                // Random.Range excludes its upper bound.
                StartCoroutine(_sTile == null ? L_LINE_Effect(Random.Range(0, Global_Manager.m_Select_Stage.m_KIND_COUNT)) : L_LINE_Effect(_sTile.m_block.m_color));
                break;
            case 1:
                // Colour 1 covers a 3 by 3 square. It starts one block left and one block up; row
                // i moves down and column j moves right. With a block size of 100 at (0,0), the
                // nine colliders run from (-100,100) to (100,-100).
                float _x = _pos.x - MatchPuzzle_engine.m_Block_Size;
                float _y = _pos.y + MatchPuzzle_engine.m_Block_Size;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        Create_Tile(new Vector3(_x + j * MatchPuzzle_engine.m_Block_Size, _y - i * MatchPuzzle_engine.m_Block_Size));
                    }
                }

                // A pooled bomb particle plays at the centre, and its auto-destruct component is
                // given that same pool.
                GameObject _boomEffObj = Singleton<Match3_Manager>.I.m_Effect_Bomb.Get(transform.parent);
                _boomEffObj.transform.localPosition = _pos;
                _boomEffObj.GetComponent<ParticleSystem>().Play();
                var _autoDestruct = _boomEffObj.GetComponent<Effect_AutoDestruct>();
                _autoDestruct.m_Pool = Singleton<Match3_Manager>.I.m_Effect_Bomb;
                break;
            case 2://미사일 기준 위 아래 라인
                Create_Missile(_pos, 90);
                Create_Missile(_pos, 270);
                break;
            case 3://미사일 기준 좌 우 라인
                Create_Missile(_pos, 0);
                Create_Missile(_pos, 180);
                break;
        }
    }

    private void Create_Tile(Vector3 _targetPos)
    {
        // Creates an empty collider object under the effect layer at a board position; the scale
        // is reset to one after parenting.
        GameObject _missileObj = new GameObject("boom_collider");
        _missileObj.transform.parent = Singleton<Match3_Manager>.I.m_Layer_Effect;
        _missileObj.transform.localPosition = _targetPos;
        _missileObj.transform.localScale = Vector3.one;

        // ONCE colliders get angle 0. Angle matters only for MISSILE colliders, where 0/180 run
        // vertically and 90/270 horizontally.
        _missileObj.AddComponent<MatchPuzzle_Missile>().Init(MatchPuzzle_Missile.Collider_Kind.ONCE, 0);
    }

    private void Create_Missile(Vector3 _targetPos, int _angle)
    {
        // Same setup as Create_Tile, but a MISSILE collider that carries the given angle.
        GameObject _missileObj = new GameObject("missile_collider");
        _missileObj.transform.parent = Singleton<Match3_Manager>.I.m_Layer_Effect;
        _missileObj.transform.localPosition = _targetPos;
        _missileObj.transform.localScale = Vector3.one;

        _missileObj.AddComponent<MatchPuzzle_Missile>().Init(MatchPuzzle_Missile.Collider_Kind.MISSILE, _angle);
    }

    private IEnumerator L_LINE_Effect(int _color)
    {
        // Lifts the bomb to depth 12 and its targets to depth 9, and darkens the frame. Each
        // target's depth returns to 5 when it dies or fires.
        m_Sprite.depth = 12;
        Singleton<Match3_Manager>.I.SetFrameDark(true);
        List<MatchPuzzle_block> _block_list = new List<MatchPuzzle_block>();
        List<GameObject> _circle_list = new List<GameObject>();
        List<Effect_L_LINE> _effect_list = new List<Effect_L_LINE>();

        GameObject _charge_effect = Singleton<Match3_Manager>.I.m_Effect_Charging.Get(transform);

        foreach (var t in m_ENGINE.m_TILE_LIST)
        {
            // Only ordinary blocks of the chosen colour that are not already DIE or REMOVE become
            // targets, each with a target circle on it.
            if (t.m_block != null && t.m_block.m_type == BLOCK_TYPE.BLOCK && t.m_block.m_color == _color && t.m_block.m_STATE != BLOCK_STATE.DIE && t.m_block.m_STATE != BLOCK_STATE.REMOVE)
            {
                t.m_block.m_Sprite.depth = 9;
                _block_list.Add(t.m_block);
                GameObject _circle_effect = Singleton<Match3_Manager>.I.m_Effect_Target.Get(Singleton<Match3_Manager>.I.m_Layer_Effect);
                _circle_effect.transform.localPosition = t.m_block.transform.localPosition;
                _circle_list.Add(_circle_effect);
            }
        }

        float _timer = 0;
        // Charges for about one second of accumulated frame time, dropping targets that die
        // meanwhile.
        while (_timer < 1)
        {
            // Iterates backwards so RemoveAt does not skip entries still to be checked. The block,
            // circle and later effect lists are removed at the same index and so stay aligned.
            for (int i = _block_list.Count - 1; i >= 0; i--)
            {
                if (_block_list[i].m_STATE == BLOCK_STATE.DIE)
                {
                    _block_list[i].m_Sprite.depth = 5;
                    Singleton<Match3_Manager>.I.m_Effect_Target.Push(_circle_list[i]);

                    _circle_list.RemoveAt(i);
                    _block_list.RemoveAt(i);
                }
            }
            // Circles are moved each frame so they stay on their blocks, which may be moving.
            for (int j = 0; j < _block_list.Count; j++) _circle_list[j].transform.localPosition = _block_list[j].transform.localPosition;
            _timer += Time.deltaTime;
            yield return null;
        }

        Singleton<Match3_Manager>.I.m_Effect_Charging.Push(_charge_effect);

        for (int i = 0; i < _block_list.Count; i++)
        {
            // One line effect is made for each surviving target, from the bomb's position to that
            // block.
            _effect_list.Add(Create_L_LINE(_block_list[i].transform));
        }

        // The same pruning continues, also releasing each dead block's line effect, until the
        // bomb's animation stops playing.
        while (m_Ani.isPlaying)
        {
            for (int i = _block_list.Count - 1; i >= 0; i--)
            {
                if (_block_list[i].m_STATE == BLOCK_STATE.DIE)
                {
                    _block_list[i].m_Sprite.depth = 5;
                    Singleton<Match3_Manager>.I.m_Effect_Target.Push(_circle_list[i]);
                    _effect_list[i].RemoveEffect();
                    _effect_list.RemoveAt(i);
                    _circle_list.RemoveAt(i);
                    _block_list.RemoveAt(i);
                }
            }
            for (int j = 0; j < _block_list.Count; j++) _circle_list[j].transform.localPosition = _block_list[j].transform.localPosition;
            yield return null;
        }

        // Each block still alive is triggered through its own Call_Effect with its tile; then its
        // line effect and circle are released and its depth restored.
        for (int i = 0; i < _block_list.Count; i++)
        {
            _block_list[i].Call_Effect(_block_list[i].m_Tile);
            _effect_list[i].RemoveEffect();
            _block_list[i].m_Sprite.depth = 5;
            Singleton<Match3_Manager>.I.m_Effect_Target.Push(_circle_list[i]);
        }
        m_Sprite.depth = 5;
    }

    private Effect_L_LINE Create_L_LINE(Transform _target)
    {
        Effect_L_LINE _effect = Singleton<Match3_Manager>.I.m_Effect_L_LINE.Get(Singleton<Match3_Manager>.I.m_Layer_Effect).GetComponent<Effect_L_LINE>();
        // Init receives the target block's transform and this bomb's local position.
        _effect.Init(0, true, _target, transform.localPosition);
        return _effect;
    }

    private IEnumerator MIX_WAIT_MOVEING(MatchPuzzle_tile _tile, MatchPuzzle_tile _sTile)
    {
        // The state is set directly, not through SetState, while the block waits for the glide.
        m_STATE = BLOCK_STATE.SELECT;
        // _sTile is dereferenced here without a null check, so the mixed path expects a partner
        // tile. The partner block's colour decides which combination fires below; it is read
        // before the wait, as the partner bomb is already dying and may be gone after the glide.
        int s_color = _sTile.m_block.m_color;
        while (_tile.m_IsSwiping || (_sTile != null && !_sTile.IsEnd_Swiping()))
        {
            yield return null;
        }

        // As in WAIT_MOVEING, the position is read only after the glide.
        Vector3 _pos = _tile.transform.localPosition;
        if (m_ENGINE.GetState() != MatchPuzzle_engine.UI_STATE.RESULT) m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);

        //색깔만 가져오면 문제없이 그대로 사용가능함
        if ((m_color == 2 || m_color == 3) && (s_color == 2 || s_color == 3))
        {
            // Two bombs of colour 2 or 3, in any pairing, fire four missiles, at angles 0, 90, 180
            // and 270.
            for (int i = 0; i <= 270; i += 90)
            {
                Create_Missile(_pos, i);
            }
        }
        else if (m_color == 1 && m_color == s_color)
        {
            // Two colour 1 bombs cover 5 by 5, starting two blocks left and two up. With a block
            // size of 100 at (0,0), the 25 colliders run from (-200,200) to (200,-200).
            float _x = _pos.x - MatchPuzzle_engine.m_Block_Size * 2;
            float _y = _pos.y + MatchPuzzle_engine.m_Block_Size * 2;
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    Create_Tile(new Vector3(_x + j * MatchPuzzle_engine.m_Block_Size, _y - i * MatchPuzzle_engine.m_Block_Size));
                }
            }
            GameObject _boomEffObj = Singleton<Match3_Manager>.I.m_Effect_Bomb.Get(transform.parent);
            _boomEffObj.transform.localPosition = _pos;
            _boomEffObj.GetComponent<ParticleSystem>().Play();
            var _autoDestruct = _boomEffObj.GetComponent<Effect_AutoDestruct>();
            _autoDestruct.m_Pool = Singleton<Match3_Manager>.I.m_Effect_Bomb;
        }
        else if ((m_color == 3 && s_color == 1) || (s_color == 3 && m_color == 1))
        {
            float _x = _pos.x;
            float _y = _pos.y;

            // Three vertical missiles in each direction (0 up, 180 down), from one block left, the
            // centre and one block right, so three columns are cleared.
            Create_Missile(new Vector3(_x - MatchPuzzle_engine.m_Block_Size, _y), 0);
            Create_Missile(new Vector3(_x, _y), 0);
            Create_Missile(new Vector3(_x + MatchPuzzle_engine.m_Block_Size, _y), 0);
            Create_Missile(new Vector3(_x - MatchPuzzle_engine.m_Block_Size, _y), 180);
            Create_Missile(new Vector3(_x, _y), 180);
            Create_Missile(new Vector3(_x + MatchPuzzle_engine.m_Block_Size, _y), 180);
        }
        else if ((m_color == 2 && s_color == 1) || (m_color == 1 && s_color == 2))
        {
            // Colours 2 and 1 fire missiles at 90 and 270 from the centre and from one block above
            // and below, six in all.
            float _x = _pos.x;
            float _y = _pos.y;
            //위쪽
            Create_Missile(new Vector3(_x, _y + MatchPuzzle_engine.m_Block_Size), 90);
            Create_Missile(new Vector3(_x, _y), 90);
            Create_Missile(new Vector3(_x, _y - MatchPuzzle_engine.m_Block_Size), 90);
            //아래쪽
            Create_Missile(new Vector3(_x, _y + MatchPuzzle_engine.m_Block_Size), 270);
            Create_Missile(new Vector3(_x, _y), 270);
            Create_Missile(new Vector3(_x, _y - MatchPuzzle_engine.m_Block_Size), 270);
        }

        // Any other pairing, such as one with colour 0, spawns nothing here; in every case the
        // block is then set to DIE.
        SetState(BLOCK_STATE.DIE);
    }
}
