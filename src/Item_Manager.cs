/*
 * Runs the two in-stage items, shuffle ("mix") and hammer, for a match-3 board. On planet 0, which
 * the comments mark as the tutorial, each count starts at 1; elsewhere counts are read from
 * Net_ST's inventory every frame. Each click first needs the engine in PLAYING_READY with no mix
 * running; with no stock it opens the shop popup instead. A mix spends one item, dims the board
 * behind the raised item, sends blocks circling for 1.5 s, then restores depths and sets the
 * engine moving. A hammer runs as Enable_Hammer, then Move/MoveOut_Hammer_Effect while the target
 * is chosen, then Create_Hammer, which ends in Disable_Hammer.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Spine.Unity;

public class Item_Manager : Singleton<Item_Manager>
{
	#region Variable
	[Header("Count")]	
	public UILabel m_Label_Mix_Count;
	public UILabel m_Label_Hammer_Count;

	[Header("아이템 효과")]
    public UIPanel   m_Panel_engine;
	public UITweener m_Tween_item_back;
	public UISprite  m_Sprite_Mix,
					 m_Sprite_Hammer;
	public UIPlayTween m_Effect_Mix;
	public SkeletonAnimation   m_Hammer;
	public Transform m_Texture_Hammer_Effect;
	public ParticleSystem m_Effect_Explosion;
	public MatchPuzzle_tile m_Hammer_tile;

	public bool	m_isMixEnd;
	
	D_Int32 m_mix_count;
	D_Int32 m_hammer_count;
	#endregion

	#region Unity_Member
	void Start ()
	{
		// Tutorial stages get one of each item, independent of the player's inventory.
		if (Global_Manager.m_Select_Stage.m_Planet_Num == 0)
		{
			m_mix_count = 1;
			m_hammer_count = 1;
		}
		else
		{
			m_mix_count = Net_ST.I.INVEN_MIX;
			m_hammer_count = Net_ST.I.INVEN_HAMMER;
		}
	}
	/// <summary>
	/// Outside the tutorial the counts and labels follow Net_ST's inventory values every frame.
	/// </summary>
	void Update ()
	{
		if (Global_Manager.m_Select_Stage.m_Planet_Num != 0) // 즉, 튜토리얼이 아니었을 때
		{
			m_mix_count = Net_ST.I.INVEN_MIX;
			m_hammer_count = Net_ST.I.INVEN_HAMMER;
		}
		m_Label_Mix_Count.text = m_mix_count.ToString();
		m_Label_Hammer_Count.text = m_hammer_count.ToString();
	}
	#endregion

	#region Method
	/// <summary>
	/// Returns whether there was stock and lowers the count by one, never below 0. For example, 1
	/// gives 0 and true, while 0 stays 0 and gives false.
	/// </summary>
	bool UseItem( ref UILabel _label,
					  ref D_Int32 _count )
	{
		bool _isUsed = _count > 0;
		_count = (int)_count - 1 > 0 ? (int)_count - 1 : 0;
		_label.text = _count.ToString();
		return _isUsed;
	}
	#endregion

	#region UI_Method
	public void Clicked_Item_Mix()
	{
		// Ignored unless the board is waiting for input and no shuffle is in progress.
		if ( Singleton<Match3_Manager>.I.m_engine.GetState() != MatchPuzzle_engine.UI_STATE.PLAYING_READY ||
			 Singleton<Match3_Manager>.I.m_engine.m_ItemMixClicked )
			return;

		if ( m_mix_count <= 0 )
        {
            GameObject _popup = Make_Popup(Singleton<Match3_Manager>.I.m_Panel_POPUP,
				Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupShopLite"));
            // Opens the shop popup on its second tab.
            _popup.GetComponent<ScriptPopupShopLite>().TabClicked(_popup.GetComponent<ScriptPopupShopLite>().m_tabButtonList[1]);
			
            Singleton<Match3_Manager>.I.SetPOPUP("shop", _popup);
            return;
        }

		UseItem( ref m_Label_Mix_Count,
				 ref m_mix_count );

		// Outside the tutorial the new count is saved as "item_shuffle". In the tutorial the
		// tutorial script is advanced instead.
		if (Global_Manager.m_Select_Stage.m_Planet_Num != 0) // 즉, 튜토리얼이 아니었을 때
		{
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("item_shuffle", m_mix_count.ToString());
			StartCoroutine(Net_ST.I.OFF_Save(param, null, false));
		}
		else
		{
			Singleton<Tutorial_Manager>.I.Matching();
		}

		SoundManager.PlayEffectSound( "Effect_Item_Shffle" );
		StartCoroutine( Wait_Mix() );
	}

	IEnumerator Wait_Mix()
	{
		// Raises the engine panel to 5 and the mix icon and label to 12 and 13 above the dimming
		// backdrop. The values 3, 0 and 2 restore them afterwards.
		m_Panel_engine.depth         = 5;
		m_Tween_item_back.PlayForward();
		m_Tween_item_back.ResetToBeginning();
		m_Tween_item_back.enabled = true;
		m_Sprite_Mix.depth           = 12;
		m_Label_Mix_Count.depth      = 13;
		m_Effect_Mix.gameObject.SetActive(true);
		m_Effect_Mix.Play(true);
		m_Effect_Mix.enabled = true;

		MatchPuzzle_engine _engine = Singleton<Match3_Manager>.I.m_engine;
		m_isMixEnd = false;
		// While this flag is set, both item buttons are ignored. It is cleared when the shuffle
		// finishes.
		_engine.m_ItemMixClicked = true;
		
		for( int i = 0; i < _engine.m_TILE_LIST.Count; i++ )
		{
			if ( _engine.m_TILE_LIST[ i ].m_block != null )
				_engine.m_TILE_LIST[ i ].m_block.Start_GOTO_Circle( _engine.m_TILE_LIST[ i ].transform.localPosition );
		}
		
		// The circling animation gets a fixed 1.5 s before the board resumes.
		yield return new WaitForSeconds( 1.5f );

		if (Global_Manager.m_Select_Stage.m_Planet_Num == 0)
			Singleton<Match3_Manager>.I.m_engine.SetNotMatching();
		m_Panel_engine.depth = 3;
		m_Tween_item_back.PlayReverse();
		m_Tween_item_back.ResetToBeginning();
		m_Tween_item_back.enabled = true;
		m_Sprite_Mix.depth = 0;
		m_Label_Mix_Count.depth = 2;
		m_Effect_Mix.gameObject.SetActive(false);
		
		m_isMixEnd = true;
		for ( int i = 0; i < _engine.m_TILE_LIST.Count; i++ )
		{
			_engine.m_TILE_LIST[ i ].Call_Effect();
		}
		// Hands control back to the engine in its moving state, with m_isBoom set for the board to
		// resolve.
		_engine.SetState( MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING );
		_engine.m_ItemMixClicked = false;
		_engine.m_isBoom = true;
	}

	public void Clicked_Item_Hammer()
	{
		if ( Singleton<Match3_Manager>.I.m_engine.GetState() != MatchPuzzle_engine.UI_STATE.PLAYING_READY ||
			 Singleton<Match3_Manager>.I.m_engine.m_ItemMixClicked )
			return;

		if ( m_hammer_count <= 0 )
        {
			GameObject _popup = Make_Popup(Singleton<Match3_Manager>.I.m_Panel_POPUP,
				Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupShopLite"));
			_popup.GetComponent<ScriptPopupShopLite>().TabClicked(_popup.GetComponent<ScriptPopupShopLite>().m_tabButtonList[1]);
			
            Singleton<Match3_Manager>.I.SetPOPUP("shop", _popup);
            return;
        }
		Enable_Hammer();
	}

	public void Create_Hammer( Vector3 _tilePos )
	{
		SoundManager.PlayEffectSound( "Effect_Item_Hammer" );
		StartCoroutine( Wait_Hammer( _tilePos ) );
	}

	/// <summary>
	/// Places the hammer and explosion at the marker, plays the Spine animation at double speed,
	/// fires the explosion, spends one hammer, then hits a 3x3 area.
	/// </summary>
	IEnumerator Wait_Hammer( Vector3 _tilePos )
	{
		if (Global_Manager.m_Select_Stage.m_Planet_Num ==0)
			Singleton<Tutorial_Manager>.I.Matching();

		var _hammer = m_Hammer.transform;
		
		{
			Vector3 _pos = m_Texture_Hammer_Effect.localPosition;
			m_Effect_Explosion.transform.localPosition
					= _pos;
			_hammer.localPosition
					= _pos;
		}
		
		m_Hammer.timeScale = 2;
		m_Hammer.gameObject.SetActive( true );
        m_Hammer.Initialize(true);
        // AnimationEnd is in animation time. At timeScale 2, waiting AnimationEnd × 0.5 seconds
        // lasts until the animation ends.
        yield return new WaitForSeconds( m_Hammer.state.Tracks.Items[0].AnimationEnd * 0.5f );
		
		m_Effect_Explosion.Play();
        
		// The count drops only at impact, not when the hammer is armed.
		UseItem( ref m_Label_Hammer_Count,
				 ref m_hammer_count );
		if (Global_Manager.m_Select_Stage.m_Planet_Num != 0) // 즉, 튜토리얼이 아니었을 때
		{
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add("item_hammer", m_hammer_count.ToString());
			StartCoroutine(Net_ST.I.OFF_Save(param, null, false));
		}
		// TILE_SIZE is one tile step: nine colliders cover the 3x3 area centred on the hit tile.
		float _x = _tilePos.x - Global_Manager.TILE_SIZE,
			  _y = _tilePos.y + Global_Manager.TILE_SIZE;

		// Row i goes downward from the top and column t goes rightward. With TILE_SIZE s and a hit
		// at (0,0), colliders run from (-s, s) to (s, -s).
		for( int i = 0; i < 3; i++ )
		{
			for( int t = 0; t < 3; t++ )
			{
				Create_Tile( new Vector3( _x + t * Global_Manager.TILE_SIZE, _y - i * Global_Manager.TILE_SIZE ) );
			}
		}
		Disable_Hammer();
	}

	/// <summary>
	/// Spawns an empty object on the effect layer carrying a one-shot MatchPuzzle_Missile collider
	/// at the given board position.
	/// </summary>
	void Create_Tile( Vector3 _targetPos )
	{
		GameObject _obj = new GameObject( "boom_collider" );
		_obj.transform.parent        = Singleton<Match3_Manager>.I.m_Layer_Effect;
		_obj.transform.localPosition = _targetPos;
		_obj.transform.localScale    = Vector3.one;		
		_obj.AddComponent<MatchPuzzle_Missile>().Init( MatchPuzzle_Missile.Collider_Kind.ONCE , 0);		
		
	}

	/// <summary>
	/// The engine flag marks the hammer as armed. The tutorial skips the dimming and depth changes.
	/// </summary>
	public void Enable_Hammer()
	{
		Singleton<Match3_Manager>.I.m_engine.m_ItemHammerClicked = true;
		if (Global_Manager.m_Select_Stage.m_Planet_Num == 0)
		{
			m_Texture_Hammer_Effect.gameObject.SetActive( false );
			return;
		}
		m_Panel_engine.depth         = 5;
		m_Texture_Hammer_Effect.gameObject.SetActive( false );
		m_Tween_item_back.PlayForward();
		m_Tween_item_back.ResetToBeginning();
		m_Tween_item_back.enabled = true;
		m_Sprite_Hammer.depth           = 12;
		m_Label_Hammer_Count.depth      = 13;
		
	}
	
	public void Disable_Hammer()
	{
		Singleton<Match3_Manager>.I.m_engine.m_ItemHammerClicked = false;
		if(Global_Manager.m_Select_Stage.m_Planet_Num == 0)
		{
			m_Texture_Hammer_Effect.gameObject.SetActive(false);
			m_Hammer.gameObject.SetActive(false);
			m_Hammer_tile = null;

			return;
		}
		m_Panel_engine.depth = 3;
		m_Hammer.gameObject.SetActive( false );
		m_Texture_Hammer_Effect.gameObject.SetActive( false );
		m_Tween_item_back.PlayReverse();
		m_Tween_item_back.ResetToBeginning();
		m_Tween_item_back.enabled = true;
		m_Sprite_Hammer.depth           = 0;
		m_Label_Hammer_Count.depth      = 2;
		m_Hammer_tile = null;
	}

	/// <summary>
	/// Records the hovered tile and moves the hammer and the marker to the same local position.
	/// </summary>
	public void Move_Hammer_Effect( MatchPuzzle_tile _tile, Vector3 _localPos )
	{
		m_Hammer_tile = _tile;
		m_Texture_Hammer_Effect.gameObject.SetActive( true );
		m_Hammer.transform.localPosition 
			= m_Texture_Hammer_Effect.localPosition 
			= _localPos;

	}

	public void MoveOut_Hammer_Effect()
	{
		m_Hammer_tile = null;
		m_Texture_Hammer_Effect.gameObject.SetActive( false );
	}
	
	/// <summary>
	/// Uses world positions. A squared distance above 0.1 means farther than about 0.32 units.
	/// </summary>
	public bool IsMoveOut_Hammer_Effect( Vector3 _mousePos )
	{
		Vector3 _diff = m_Hammer.transform.position - _mousePos;
		return _diff.sqrMagnitude > 0.1f;
	}
	
	private GameObject Make_Popup( Transform popupParent, GameObject popupPrefab )
    {
        // Each existing child adds 10 to the depth, so newer popups draw above older ones. For
        // example, 2 children give depth 120.
        int popupDepth = 100 + popupParent.childCount * 10;
        GameObject popup = GameObject.Instantiate(popupPrefab);
        popup.SetActive(true);
        popup.transform.parent = popupParent.transform;
        popup.transform.localScale = popupParent.transform.localScale;
        popup.GetComponent<UIPanel>().depth = popupDepth;

        return popup;
    }
	#endregion
}
