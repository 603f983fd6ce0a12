/*
 * Models one cell of a match-three board: it holds at most one block, links to its neighbour cells
 * by angle, and runs matching, refilling and touch input for that cell. Tile_Make builds the whole
 * board by cloning itself at each angle step and registering every cell in the engine's
 * m_TILE_LIST. MouseEvent receives input and, depending on the control type, swaps blocks with a
 * neighbour and calls Tile_Match, floods same-coloured groups through Tile_Boom, or grows a
 * dragged chain in the engine's m_LINK_TILE. Blocks that finish dying are handled in Update, which
 * may put a newly made boom block in their place. IsSupply refills an empty cell from the cells
 * above it, or spawns a new block at the top edge.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MatchPuzzle_tile : MonoBehaviour
{
	/// <summary>
	/// Grid column and row, worked out from the local position in Tile_Make.
	/// </summary>
	public int x;
	public int y;

	public MatchPuzzle_engine			m_ENGINE;
	public TILE_STATE					m_STATE;
	public MatchPuzzle_block			m_block;
	/// <summary>
	/// Neighbour cells keyed by direction in degrees, measured clockwise from up: 0 is up and 90 is
	/// right, because Tile_Make offsets x by sin and y by cos. Each match walk, refill search and
	/// swipe reads this map.
	/// </summary>
	public Dictionary<int, MatchPuzzle_tile> m_Dic_BoomLink = new Dictionary<int, MatchPuzzle_tile>();
	/// <summary>
	/// Line objects keyed by the same angles. A key that is present blocks refill from that side
	/// and stops swipes in that direction. This class only reads the map.
	/// </summary>
	public Dictionary<int, MatchPuzzle_line> m_Dic_LineLink = new Dictionary<int, MatchPuzzle_line>();
	public MatchPuzzle_root				m_root;
	/// <summary>
	/// Visited flag for the Tile_Boom flood fill. The BLAST input calls m_ENGINE.Map_CHECK_RESET
	/// before each flood.
	/// </summary>
	public bool							m_isChecked;
	/// <summary>
	/// A locked cell ignores input, and a swipe cannot move a block into it.
	/// </summary>
	public bool							m_isLocked;
	/// <summary>
	/// Top object taken from the centre cell of a boom-making match while its block dies. Update
	/// reattaches it to the boom block that replaces that block.
	/// </summary>
	private MatchPuzzle_top				_cacheTop;
	
	public enum TILE_STATE
	{
		CREATED,
		READY,

		BLOCK_REMOVE,
		BLOCK_REMAKE,
	}

	void Start ()
	{
		
	}
	
	void Update()
	{
		// Only BLOCK_REMOVE does anything here. It waits until the block has left the cell, then
		// enters BLOCK_REMAKE, which pops a fresh block.
		switch (m_STATE)
		{
			case TILE_STATE.CREATED:
				break;
			case TILE_STATE.READY:
				break;
			case TILE_STATE.BLOCK_REMOVE:
				if ( m_block == null )
					SetState( TILE_STATE.BLOCK_REMAKE );
				break;
			case TILE_STATE.BLOCK_REMAKE:
				break;
		}

		// When the current block finishes dying, it is sent on its way according to its type.
		// Plain blocks and star obstructs start their move to a point, and booms and other
		// obstructs go back to the engine pools.
		if (m_block != null && m_block.IsEnd_Dying())
		{
			switch (m_block.m_type)
			{
				case MatchPuzzle_block.BLOCK_TYPE.BLOCK:		m_block.Start_GOTO_Point();											break;
				case MatchPuzzle_block.BLOCK_TYPE.BOOM:			m_ENGINE.PushPOOL_BOOM(m_block.GetComponent<MatchPuzzle_boom>());	break;
				case MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT:
					if(m_block.m_color != MatchPuzzle_obstruct.StarBlock)
						m_ENGINE.PushPOOL_OBSTRUCT(m_block.GetComponent<MatchPuzzle_obstruct>());
					else
						m_block.Start_GOTO_Point();
					break;
			}

			// m_makeBoomType is set by Matching. For one of the four boom kinds, a pooled boom
			// block takes over the cell. Otherwise, including NONE for plain matches, the cell is
			// left empty so that refill can fill it.
			switch (m_makeBoomType)
			{
				case SWIPE_BOOM_TYPE.L_LINE:
				case SWIPE_BOOM_TYPE.EDGE:
				case SWIPE_BOOM_TYPE.S_LINE_ROW:
				case SWIPE_BOOM_TYPE.S_LINE_COL:
					m_block = m_ENGINE.PopPOOL_BOOM( m_makeBoomType, this );
					m_block.transform.localPosition = this.transform.localPosition;
					m_makeBoomType = SWIPE_BOOM_TYPE.NONE;
					// The top object cached by Matching moves onto the new boom block, so it
					// survives the match.
					if (_cacheTop != null)
					{ 
						m_block.m_top_obj = _cacheTop;
						m_block.m_top_obj.ChangeBlock(m_block.transform, m_block);
						_cacheTop = null;
					}
					break;
				default:
					m_block = null;
					break;
			}
		}
	}

	/// <summary>
	/// Sets the grid coordinates, inserts this cell into the engine list, then links the neighbours
	/// at each angle, creating any that are missing. Each new clone runs Tile_Make itself, so one
	/// call on the first cell fills the whole board recursively. Because Dictionary.Add is used,
	/// Tile_Make must run only once per cell.
	/// </summary>
	public void Tile_Make(MatchPuzzle_engine _engine, int _angle_start, int _angle_gap, float _w_pixel, float _h_pixel, int _tile_Gap)
	{
		m_ENGINE = _engine;

		// Example with a gap of 100: local x -350 gives (-350-50+400)/100 = 0, and x 350 gives 7.
		// Local y 350 gives |(350+50-400)/100| = 0, and y -350 gives 7, so row 0 is the top row.
		x = ( int ) ( ( this.transform.localPosition.x - _tile_Gap * 0.5f + _tile_Gap * 4 ) / _tile_Gap );
		y = ( int ) ( Mathf.Abs( ( this.transform.localPosition.y + _tile_Gap * 0.5f - _tile_Gap * 4 ) / _tile_Gap ) );

		int _count = 0;
		bool _inserted = false;
		// Keeps m_TILE_LIST in ascending order of y*200+x. The cell goes in front of the first
		// entry with a larger key, or at the end if there is none.
		foreach (var child in m_ENGINE.m_TILE_LIST)
		{
			if (child.transform.localPosition.y * 200 + child.transform.localPosition.x > this.transform.localPosition.y * 200 + this.transform.localPosition.x)
			{
				m_ENGINE.m_TILE_LIST.Insert(_count, this);
				_inserted = true;
				break;
			}
			_count++;
		}
		if (_inserted == false)
		{
			m_ENGINE.m_TILE_LIST.Add(this);
		}

		// Steps around the full circle from _angle_start. For example, a start of 0 and a gap of
		// 90 visits up, right, down and left. The constant converts degrees to radians.
		for (int i = _angle_start; i < 360; i += _angle_gap)
		{
			double _angle_radian = i * (double)0.017453292f;
			Vector3 pos_next = this.transform.localPosition + new Vector3(
				( float ) ( _tile_Gap * System.Math.Sin( _angle_radian ) ),
				( float ) ( _tile_Gap * System.Math.Cos( _angle_radian ) ), 0 );

			// Neighbour spots on or beyond half the board width or height are skipped, so edge
			// cells get no link in that direction.
			if(pos_next.x <= -_w_pixel / 2 || pos_next.x >= _w_pixel / 2 || pos_next.y <= -_h_pixel / 2 || pos_next.y >= _h_pixel / 2)
				continue;

			MatchPuzzle_tile target = null;

			// An existing cell counts as the neighbour if it lies within 1 unit of the computed
			// spot (sqrMagnitude < 1), which absorbs float error.
			foreach (var child in m_ENGINE.m_TILE_LIST)
			{
				if( ( child.transform.localPosition - pos_next).sqrMagnitude < 1) 
				{
					target = child;
					break;
				}
			}

			if (target == null)
			{
				target = Instantiate(this, this.transform.parent);
				target.name = "tile_" + m_ENGINE.m_TILE_LIST.Count;
				target.transform.localPosition = pos_next;
				
				// This link is one-way. The reverse link is added when the neighbour runs its own
				// Tile_Make and finds this cell at the opposite angle.
				m_Dic_BoomLink.Add(i, target);
				target.Tile_Make(_engine, _angle_start, _angle_gap, _w_pixel, _h_pixel, _tile_Gap);
			}
			else
			{
				m_Dic_BoomLink.Add(i, target);
			}

		}
	}

	/// <summary>
	/// Flood fill through every linked neighbour, diagonals included, that holds a plain block of
	/// _color. Each such block is set to _newState. m_isChecked stops revisits and endless
	/// recursion, so it must be cleared between floods. BLAST uses SELECT here for its preview and
	/// the default DIE for the blast itself.
	/// </summary>
	public void Tile_Boom(int _color, MatchPuzzle_block.BLOCK_STATE _newState = MatchPuzzle_block.BLOCK_STATE.DIE)
	{
		if (m_block == null || m_block.m_type != MatchPuzzle_block.BLOCK_TYPE.BLOCK || m_block.m_color != _color)
			return;

		if (m_isChecked)
			return;

		m_isChecked = true;

		if (_newState != m_block.GetState())
			m_block.SetState(_newState);

		foreach (var child in m_Dic_BoomLink.Values)
			child.Tile_Boom(_color, _newState);
	}
	/// <summary>
	/// Checks whether this cell would complete a run of three of _color along the 0/180 or 90/270
	/// axis. The loop bound 360/2-180/2 is 90, so only base angles 0 and 90 are tried. The cell's
	/// own block is never inspected. If a neighbour holds _block, it counts as having the colour
	/// _blockColor, which lets a caller test a block at a spot it is not yet in.
	/// </summary>
	public bool CheckLink(int _color, MatchPuzzle_block _block = null, int _blockColor = 0)
	{
		for (int angle_base = 0; angle_base <= 360 / 2 - 180 / 2; angle_base += 90)
		{
			List<MatchPuzzle_tile> _tilelist = new List<MatchPuzzle_tile>();

			for (int angle_row = 0; angle_row <= 180; angle_row += 180)
			{
				int angle = (angle_base + angle_row) % 360;
				MatchPuzzle_tile tmp_target = this;
				while (tmp_target != null)
				{
					if (tmp_target.m_Dic_BoomLink.ContainsKey(angle) == false)
						break;
					if (_block != null && tmp_target.m_Dic_BoomLink[angle].m_block == _block)
					{
						if (_blockColor != _color)
							break;
					}
					else
					{
						if( 
							tmp_target.m_Dic_BoomLink[angle].m_block == null
							|| tmp_target.m_Dic_BoomLink[angle].m_block.m_type != MatchPuzzle_block.BLOCK_TYPE.BLOCK
							|| tmp_target.m_Dic_BoomLink[angle].m_block.GetState() == MatchPuzzle_block.BLOCK_STATE.DIE
							|| tmp_target.m_Dic_BoomLink[angle].m_block.m_color != _color)
							break;
					}
					tmp_target = tmp_target.m_Dic_BoomLink[angle];
					_tilelist.Add(tmp_target);
				}
			}
			
			// _tilelist leaves this cell out, so 2 means three in a row. Example: two red cells to
			// the left of this cell give a count of 2 and a result of true.
			if (_tilelist.Count >= 2)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Collects this cell plus the run in both directions along _ang of READY plain blocks that
	/// share this block's colour. If the run holds at least _min cells, they are appended to
	/// _listBoomOut and the count is returned; otherwise it returns 0. m_block must be non-null.
	/// Example with _min 3: red, this red, red along 90/270 adds all three and returns 3.
	/// </summary>
	private int CheckLink_Angle(List<MatchPuzzle_tile> _listBoomOut, int _ang, int _min)
	{
		List<MatchPuzzle_tile> _tilelist = new List<MatchPuzzle_tile>();
		
		_tilelist.Add(this);

		for (int angle_row = 0; angle_row <= 180; angle_row += 180)
		{
			int angle = (_ang + angle_row) % 360;
			MatchPuzzle_tile tmp_target = this;
			while (tmp_target != null)
			{
				if (!tmp_target.m_Dic_BoomLink.ContainsKey(angle)
				|| tmp_target.m_Dic_BoomLink[angle].m_IsDrop
				|| tmp_target.m_Dic_BoomLink[angle].m_block == null
				|| tmp_target.m_Dic_BoomLink[angle].m_block.m_type != MatchPuzzle_block.BLOCK_TYPE.BLOCK
				|| tmp_target.m_Dic_BoomLink[angle].m_block.GetState() != MatchPuzzle_block.BLOCK_STATE.READY
				|| tmp_target.m_Dic_BoomLink[angle].m_block.m_color != m_block.m_color)
				{ 
					// Clearing tmp_target has no further effect, because the break that follows
					// ends the walk.
					tmp_target = null;
					break;
				}
				tmp_target = tmp_target.m_Dic_BoomLink[angle];
				_tilelist.Add(tmp_target);
			}
		}

		// Neighbours with m_IsDrop already stop the walk, so this check only rejects the run when
		// this cell itself is dropping.
		for (int i = 0; i < _tilelist.Count; i++)
		{
			if (_tilelist[i].m_IsDrop)
				return 0;
		}

		if (_tilelist.Count >= _min)
		{
			_listBoomOut.AddRange(_tilelist);
			return _tilelist.Count;
		}

		return 0;
	}

	[System.Serializable]
	public enum SWIPE_BOOM_TYPE
	{
		/// <summary>
		/// With NONE at -1, the four boom kinds are 0 to 3. WaitChangeBoomBlock relies on this when
		/// it calls Random.Range(0,4).
		/// </summary>
		NONE = -1,
		L_LINE,
		EDGE,
		S_LINE_ROW,
		S_LINE_COL,
		MATCH,
	}
	private SWIPE_BOOM_TYPE	m_makeBoomType = SWIPE_BOOM_TYPE.NONE;

	/// <summary>
	/// Tests one pattern centred on this cell. On success it calls Matching, plays the break sound,
	/// notifies the tutorial on planet 0, and returns true. In the loops, a key of 180 or more is
	/// skipped when its opposite key exists, so each axis is measured once; CheckLink_Angle already
	/// walks both ways.
	/// </summary>
	public bool				Tile_Match(SWIPE_BOOM_TYPE _type)
	{
		if (m_block == null || m_block.m_type != MatchPuzzle_block.BLOCK_TYPE.BLOCK || m_block.GetState() == MatchPuzzle_block.BLOCK_STATE.DIE)
			return false;

		int minium = m_ENGINE.m_SR_SWIPE_Boom_Minimum;
		
		List<MatchPuzzle_tile>	_listBoomOut = new List<MatchPuzzle_tile>();

		int[] _Link_array = null;

		switch (_type)
		{
			case SWIPE_BOOM_TYPE.L_LINE:
				foreach (var child in m_Dic_BoomLink)
				{
					if (child.Key >= 180 && m_Dic_BoomLink.ContainsKey(child.Key - 180))
						continue;

					// L_LINE first needs one axis of at least 2*min-1 cells (5 when the minimum is
					// 3). It then also gathers the crossing axis (90, or 0 if the first was 0)
					// with min, and that second result may be 0.
					int _num = CheckLink_Angle(_listBoomOut, child.Key, minium * 2 - 1);
					
					if (_num > 0 )
					{
						_Link_array = new int[]
						{
							_num,
							CheckLink_Angle(_listBoomOut, child.Key == 0 ? 90 : 0, minium),
						};
						
						break;
					}
				}
				break;
			case SWIPE_BOOM_TYPE.EDGE:
				// EDGE needs at least two axes that each reach min. A failed axis leaves 0 in its
				// slot, and the next axis overwrites it, so the array can end with a 0. Matching
				// ignores entries below 3.
				int count = 0;
				List<int> _cacheList = new List<int>();
				foreach (var child in m_Dic_BoomLink)
				{
					if (child.Key >= 180 && m_Dic_BoomLink.ContainsKey(child.Key - 180))
						continue;

					if (_cacheList.Count < count + 1)
						_cacheList.Add(0);
					
					_cacheList[count] = CheckLink_Angle(_listBoomOut, child.Key, minium);

					if (_cacheList[count] > 0 )
						count++;
				}
				if (count >= 2)
					_Link_array = _cacheList.ToArray();

				break;
			case SWIPE_BOOM_TYPE.S_LINE_ROW:

				foreach (var child in m_Dic_BoomLink)
				{
					// The row check skips 0 and 180 and measures the 90/270 axis once. Other keys,
					// such as diagonals on other map types, are tried as well. The run must reach
					// min+1.
					if (child.Key == 270 && m_Dic_BoomLink.ContainsKey(90))
						continue;
					if (child.Key == 0 || child.Key == 180)
						continue;

					int _num = CheckLink_Angle(_listBoomOut, child.Key, minium + 1);
					
					if (_num > 0)
					{
						_Link_array = new int[]
						{
							_num,
						};
						
						break;
					}
				}

				break;
			case SWIPE_BOOM_TYPE.S_LINE_COL:

				foreach (var child in m_Dic_BoomLink)
				{
					// The column check mirrors the row check: it skips 90 and 270 and measures the
					// 0/180 axis with min+1.
					if (child.Key == 180 && m_Dic_BoomLink.ContainsKey(0))
						continue;
					if (child.Key == 90 || child.Key == 270)
						continue;

					int _num = CheckLink_Angle(_listBoomOut, child.Key, minium + 1);
					
					if (_num > 0)
					{
						_Link_array = new int[]
						{
							_num,
						};
						
						break;
					}
				}

				break;
			case SWIPE_BOOM_TYPE.MATCH:

				foreach (var child in m_Dic_BoomLink)
				{
					if (child.Key >= 180 && m_Dic_BoomLink.ContainsKey(child.Key - 180))
						continue;

					int _num = CheckLink_Angle(_listBoomOut, child.Key, minium);
					
					if (_num > 0)
					{
						// A plain match makes no special block, so NONE is stored and Update
						// simply empties the cells.
						_type = SWIPE_BOOM_TYPE.NONE;

						_Link_array = new int[]
						{
							_num,
						};
						
						break;
					}
				}
				
				break;
		}

		if( _Link_array != null)
		{
			Matching(_listBoomOut, _type, _Link_array);
			SoundManager.PlayEffectSound("Effect_Break_1");

			if( Global_Manager.m_Select_Stage.m_Planet_Num == 0 )
			{
				Singleton<Tutorial_Manager>.I.Matching();
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Stores the boom kind to make, scores each axis run of 3 or more, and resolves every matched
	/// cell. It then hits obstructs and topped blocks that sit orthogonally next to the match but
	/// are not part of it.
	/// </summary>
	private void Matching(List<MatchPuzzle_tile> _tilelist, SWIPE_BOOM_TYPE _type, int[] _numArray)
	{
		m_makeBoomType = _type;

		foreach (var member in _numArray)
		{
			if (member >= 3)
			{
				Singleton<Match3_Manager>.I.SetScore( member, m_block.m_color, false );
			}
		}

		// L_LINE and EDGE list the centre tile once per axis; each tile is handled once.
		foreach (var child in new HashSet<MatchPuzzle_tile>(_tilelist))
		{
			// A block without a top object dies straight away. A topped block only fires its
			// effect and stays in the cell.
			if (child.m_block.m_top_obj == null)
			{
				child.m_block.SetState(MatchPuzzle_block.BLOCK_STATE.DIE);
				child.m_block.Check_Object(child);
			}
			else
			{
				// The centre cell of a boom-making match also kills its topped block. Its top
				// object is moved into _cacheTop so Update can give it to the new boom.
				if (m_makeBoomType != SWIPE_BOOM_TYPE.MATCH && m_makeBoomType != SWIPE_BOOM_TYPE.NONE && child == this)
				{
					child.m_block.Call_Effect(child, null, 0, true);
					_cacheTop = child.m_block.m_top_obj;
					child.m_block.m_top_obj = null;
					_cacheTop.ChangeBlock(child.transform, null);
					child.m_block.SetState(MatchPuzzle_block.BLOCK_STATE.DIE);
				}
				else
					child.m_block.Call_Effect(child, null, 0, true);
			}
			
			// Only the four orthogonal directions 0, 90, 180 and 270 are checked here.
			for (int angle_row = 0; angle_row <= 270; angle_row += 90)
			{
				if (child.m_Dic_BoomLink.ContainsKey(angle_row) && child.m_Dic_BoomLink[angle_row].m_block != null)
				{
					if (child.m_Dic_BoomLink[angle_row].m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT || child.m_Dic_BoomLink[angle_row].m_block.m_top_obj != null)
					{
						bool _inMatch = false;
						foreach (var __child in _tilelist)
						{
							if (__child == child.m_Dic_BoomLink[angle_row])
							{
								_inMatch = true;
								break;
							}
						}

						// A neighbour that is itself in the match is skipped, because its own pass
						// of the outer loop already handles it.
						if (_inMatch == true)
							continue;

						child.m_Dic_BoomLink[angle_row].m_block.Call_Effect(null, null, 0, false);
					}
				}
			}

		}
	}

	/// <summary>
	/// Shows two pooled effects, tinted with this block's colour texture. After 0.1 s it returns
	/// the block to the block pool and puts a random boom kind from the four in its place. After
	/// another 0.4 s it returns both effects. m_block must be non-null at the start and at the 0.1
	/// s mark.
	/// </summary>
	private IEnumerator WaitChangeBoomBlock()
	{
		var _effect1 = Singleton<Match3_Manager>.I.m_Effect_JamParticle.Get(transform);
		_effect1.GetComponent<Renderer>().material.mainTexture = Singleton<Match3_Manager>.I.m_list_texture[m_block.m_color];

		var _effect2 = Singleton<Match3_Manager>.I.m_Effect_Boom.Get(transform);

		yield return new WaitForSeconds(0.1f);
		m_ENGINE.PushPOOL_BLOCK(m_block);
		m_block = m_ENGINE.PopPOOL_BOOM((SWIPE_BOOM_TYPE)Random.Range(0,4), this);
		m_block.transform.localPosition = transform.localPosition;

		yield return new WaitForSeconds(0.4f);

		Singleton<Match3_Manager>.I.m_Effect_JamParticle.Push(_effect1);
		Singleton<Match3_Manager>.I.m_Effect_Boom.Push(_effect2);
	}

	public void ChangeBoomBlock()
	{
		// StartCoroutine requires this cell's GameObject to be active.
		StartCoroutine(WaitChangeBoomBlock());
	}

	public void Call_Effect()
	{
		// Forwards the effect to the line objects on the four orthogonal sides, where present.
		for (int _angle = 0; _angle < 360; _angle += 90)
		{
			if (m_Dic_LineLink.ContainsKey(_angle))
				m_Dic_LineLink[_angle].Call_Effect();
		}
	}

	/// <summary>
	/// Polled to learn whether this cell has settled. While swiping, each call moves the block
	/// closer; on arrival it clears the swipe and raises m_ENGINE.m_isBoom. Otherwise the cell is
	/// done once the drop has ended and any block is READY.
	/// </summary>
	public bool isEnd_Moving()
	{
		if (m_IsSwiping)
		{
			if (IsEnd_Swiping())
			{
				Stop_Swiping();
				m_ENGINE.m_isBoom = true;
				return true;
			}
		}
		else
		{
			if (IsEnd_PlayDrop())
			{
				if (m_block != null)
				{
					if (m_block.m_STATE != MatchPuzzle_block.BLOCK_STATE.READY)
						return false;
				}
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Ends the drop once the block reports that it has reached this cell. Dead or removed blocks
	/// are left alone. It raises the same m_isBoom flag that a finished swipe raises.
	/// </summary>
	public void IsStop_PlayDrop()
	{
		if (m_block != null && m_IsDrop && m_block.GetState() != MatchPuzzle_block.BLOCK_STATE.DIE && m_block.GetState() != MatchPuzzle_block.BLOCK_STATE.REMOVE
			&& m_block.IsEnd_PlayDrop( this, false ) )
		{
			Stop_PlayDrop();
			m_ENGINE.m_isBoom = true;
		}
	}

	

	////////////////////////////////////////// mouse & drop

	public bool m_Is_MouseDrag = false;

	public bool m_IsSwiping = false, m_IsDrop = false;

	private void Start_Swiping()
	{
		m_IsSwiping = true;
	}
	private void Stop_Swiping()
	{
		m_IsSwiping = false;
	}

	/// <summary>
	/// Moves the block 20% of the remaining distance on each call and snaps it into place within 1
	/// unit. Example: 100 units away becomes 80, then 64, and so on. It returns true at once when
	/// the cell has no block.
	/// </summary>
	public bool IsEnd_Swiping()
	{
		if (m_block != null && this.transform.localPosition == m_block.transform.localPosition)
			return true;

		if (m_block != null && this.transform.localPosition !=  m_block.transform.localPosition)
		{
			m_block.transform.localPosition += (this.transform.localPosition - m_block.transform.localPosition) * 0.2f;

			if ((this.transform.localPosition - m_block.transform.localPosition).sqrMagnitude < 1)
				m_block.transform.localPosition = this.transform.localPosition;
			return false;
		}

		return true;
	}

	/// <summary>
	/// m_block must be non-null. A block in DIE or REMOVE keeps its state, but the cell is still
	/// flagged as dropping.
	/// </summary>
	public void Start_Drop()
	{
		if (m_block.GetState() != MatchPuzzle_block.BLOCK_STATE.DIE && m_block.GetState() != MatchPuzzle_block.BLOCK_STATE.REMOVE)
			m_block.SetState(MatchPuzzle_block.BLOCK_STATE.DROP);
		
		m_IsDrop = true;
	}
	private void Stop_PlayDrop()
	{
		m_block.Stop_PlayDrop( this );
		m_block.SetState(MatchPuzzle_block.BLOCK_STATE.READY);
		m_IsDrop = false;
	}

	/// <summary>
	/// Has a side effect: if the block has not arrived (checked with true), it puts the cell into
	/// the dropping state and returns false.
	/// </summary>
	public bool IsEnd_PlayDrop()
	{
		if (m_block != null)
		{
			if (!m_block.IsEnd_PlayDrop(this, true))
			{
				Start_Drop();
				return false;
			}

			return true;
		}
		return true;
	}

	/// <summary>
	/// IsSupply(true) may pull a block into this cell. A drop starts only if a block actually
	/// arrived.
	/// </summary>
	public bool Check_Supply()
	{
		if (IsSupply(true) && m_block != null)
		{
			Start_Drop();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The "up" directions for the current map type, rebuilt on each IsSupply call.
	/// </summary>
	List<int> m_up_angle = new List<int>();

	/// <summary>
	/// Asks whether an empty cell can be filled. It returns false if the cell already holds a
	/// block. It tries each up direction that has no line object; the first one that yields true
	/// decides the result. With _isFst, a block that is moving down into a neighbour and is READY
	/// or DROP is taken over, and the emptied neighbour then refills itself recursively. A block
	/// still in flight, or in another state, reports true without being taken.
	/// </summary>
	public bool IsSupply(bool _isFst = false)
	{
		if ( m_block != null )
			return false;

		// Random.Range on ints excludes the upper bound, so this is a 50/50 choice. It decides
		// which diagonal is tried first, so refills do not always come from the same side.
		bool _default_rand = Random.Range(0, 2) == 0;
		m_up_angle.Clear();
		switch (m_ENGINE.m_tile_type)
		{
			case MatchPuzzle_engine.MAP_TYPE.SQUARE:
                m_up_angle.Add(0);
                break;
            case MatchPuzzle_engine.MAP_TYPE.SQUARE_R:
				m_up_angle.Add(_default_rand ? 315 : 45);
				m_up_angle.Add(_default_rand ? 45 : 315);
				break;
			case MatchPuzzle_engine.MAP_TYPE.HEXA_R:
				m_up_angle.Add(_default_rand ? 330 : 30);
				m_up_angle.Add(_default_rand ? 30 : 330);
				break;
			default:
				m_up_angle.Add(0);
				m_up_angle.Add(_default_rand ? 300 : 60);
				m_up_angle.Add(_default_rand ? 60 : 300);
				break;
		}

		// Stays true only while no up direction leads to a reachable neighbour, which marks this
		// cell as a top-edge spawner.
		bool _IsFullnull = true;
		foreach (var child in m_up_angle)
		{
			if (m_Dic_LineLink.ContainsKey(child))
				continue;

			if (m_Dic_BoomLink.ContainsKey(child))
			{
				_IsFullnull = false;
				if (m_Dic_BoomLink[child].m_block != null && m_Dic_BoomLink[child].m_block.m_isMoveing)
				{
					if (!m_Dic_BoomLink[child].m_block.IsEnd_PlayDrop(m_Dic_BoomLink[child], false))
						return true;
					
					if (m_Dic_BoomLink[child].m_block.m_STATE != MatchPuzzle_block.BLOCK_STATE.READY
					&& m_Dic_BoomLink[child].m_block.m_STATE != MatchPuzzle_block.BLOCK_STATE.DROP)
						return true;

					if (_isFst)
					{
						m_block = m_Dic_BoomLink[child].m_block;
						m_Dic_BoomLink[child].m_block = null;
						m_block.m_Tile = this;
						m_Dic_BoomLink[child].IsSupply(true);
					}
					return true;
				}
				else if (m_Dic_BoomLink[child].IsSupply() == true)
					return true;
			}
		}

		// On HEXA maps, the cells directly above the left and right neighbours are also possible
		// sources, checked in random order.
		if (m_ENGINE.m_tile_type == MatchPuzzle_engine.MAP_TYPE.HEXA)
		{
			int[] _rightHex = new int[]
			{
				_default_rand ? 270 : 90, 
				_default_rand ? 90 : 270,
			};
			for( int i = 0; i < 2; i++ )
			{
				if (m_Dic_BoomLink.ContainsKey(_rightHex[i]) && m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink.ContainsKey(0) && !m_Dic_BoomLink[_rightHex[i]].m_Dic_LineLink.ContainsKey(0))
				{
					_IsFullnull = false;
					if (m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0].m_block != null && m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0].m_block.m_isMoveing)
					{
						if (!m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0].m_block.IsEnd_PlayDrop(m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0], false))
							return true;

						if (m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0].m_block.m_STATE != MatchPuzzle_block.BLOCK_STATE.READY
							&& m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0].m_block.m_STATE != MatchPuzzle_block.BLOCK_STATE.DROP)
							return true;

						if (_isFst)
						{
							m_block = m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0].m_block;
							m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0].m_block = null;
							m_block.m_Tile = this;
							m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0].IsSupply(true);
						}
						return true;
					}
					else if (m_Dic_BoomLink[_rightHex[i]].m_Dic_BoomLink[0].IsSupply() == true)
						return true;
				}
			}
		}

		// A top cell needs both no reachable up neighbour and no link at 0. A link at 0 that is
		// closed by a line object does not count as the top edge.
		if (_IsFullnull && !m_Dic_BoomLink.ContainsKey(0))
		{
			if( m_ENGINE.m_isNewGen == true )
				SetState(TILE_STATE.BLOCK_REMAKE);
			return true;
		}

		return false;
	}


	/// <summary>
	/// BLOCK_REMOVE marks the block REMOVE, and Update then remakes the cell once the block is
	/// gone. BLOCK_REMAKE picks an obstruct when Random.Range(0,20) returns 0 (1 in 20) and a plain
	/// block otherwise. It places the new block one gap above the cell so it visibly falls in, then
	/// sets READY.
	/// </summary>
	public void SetState(TILE_STATE _state)
	{
		m_STATE = _state;
		switch (m_STATE)
		{
			case TILE_STATE.CREATED:
				break;
			case TILE_STATE.READY:
				break;
			case TILE_STATE.BLOCK_REMOVE:
				if (m_block != null)
					m_block.SetState(MatchPuzzle_block.BLOCK_STATE.REMOVE);
				break;
			case TILE_STATE.BLOCK_REMAKE:
				if (UnityEngine.Random.Range(0, 20) != 0)
				{
					m_block = m_ENGINE.PopPOOL_BLOCK(this);
				}
				else
					m_block = m_ENGINE.PopPOOL_OBSTRUCT( OBSTRUCT_KIND.END, this );
					
				m_block.transform.localPosition = this.transform.localPosition + new Vector3(0, m_ENGINE.m_tile_Gap, 0);
				SetState(TILE_STATE.READY);
				break;
		}
	}

	/// <summary>
	/// Obstructs are kept. Any other block is removed and later replaced.
	/// </summary>
	public void Block_Regen()
	{
		if( m_block != null && m_block.m_type != MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT )
			SetState( TILE_STATE.BLOCK_REMOVE );
	}



	/// <summary>
	/// Receives DOWN, DRAG and UP events for this cell from the engine.
	/// </summary>
	public void MouseEvent(MatchPuzzle_engine.MOUSE_EVENT _key, Vector3 _Pos)
	{
		if (this.enabled == false)
			return;

		if (m_ENGINE.m_ItemHammerClicked == true)
		{
			// The hammer aims while held and strikes on release (engine: Update_ClickObject).
			if (_key == MatchPuzzle_engine.MOUSE_EVENT.UP)
				Singleton<Item_Manager>.I.Create_Hammer( this.transform.localPosition );

			return;
		}
		else if( m_block == null )
			return;
		else if (m_isLocked)
			return;

		// While a block is busy, only UP gets through, so a release is never missed. A block BLAST
		// selected takes the second tap that blasts its group.
		if ((_key != MatchPuzzle_engine.MOUSE_EVENT.UP && m_block.m_STATE != MatchPuzzle_block.BLOCK_STATE.READY
			&& !(m_ENGINE.m_control_type == MatchPuzzle_engine.CONTROL_TYPE.BLAST && m_block.m_STATE == MatchPuzzle_block.BLOCK_STATE.SELECT))
			|| m_ENGINE.GetState() == MatchPuzzle_engine.UI_STATE.MISSION
			|| Singleton<Match3_Manager>.I.CheckMouseClick() || Singleton<Match3_Manager>.I.CheckWaitEffect())
			return;

		switch (m_ENGINE.m_control_type)
		{
			case MatchPuzzle_engine.CONTROL_TYPE.SWIPE:
			case MatchPuzzle_engine.CONTROL_TYPE.SWIPE_BLAST:

				switch (_key)
				{
					case MatchPuzzle_engine.MOUSE_EVENT.DOWN:
						break;
					case MatchPuzzle_engine.MOUSE_EVENT.DRAG:
						if (!m_block.m_isMoveing)
							return;

						_Pos.z = this.transform.position.z;

						float _newAngle = AngleTo(this.transform.position, _Pos);
						// The loop runs to 360+gap because AngleTo returns values in (0,360].
						// Example with start 0 and gap 90: a drag straight up gives 360, which
						// falls in the sector at 360, and that maps to direction 0.
						for (int angle = m_ENGINE.m_angle_start; angle < 360 + m_ENGINE.m_angle_gap; angle += m_ENGINE.m_angle_gap)
						{
							if (_newAngle >= angle - m_ENGINE.m_angle_gap / 2 && _newAngle <= angle + m_ENGINE.m_angle_gap / 2)
							{
								int __angle = angle >= 360 ? angle - 360 : angle;

								if (
									!m_Dic_LineLink.ContainsKey(__angle) &&
									m_Dic_BoomLink.ContainsKey(__angle) &&
									m_Dic_BoomLink[__angle].m_isLocked == false &&
									m_block != null && m_Dic_BoomLink[__angle].m_block != null
									&& m_block.m_STATE == MatchPuzzle_block.BLOCK_STATE.READY
									&& m_Dic_BoomLink[__angle].m_block.m_STATE == MatchPuzzle_block.BLOCK_STATE.READY
									&& m_Dic_BoomLink[__angle].m_block.m_isMoveing)
								{
									Start_Swiping();
									// The block follows the finger only along the swipe axis: x
									// for 90/270 and y for 0/180. For diagonal directions it stays
									// at the cell's position.
									m_block.transform.position = new Vector3((__angle == 90 || __angle == 270) ? _Pos.x : this.transform.position.x, (__angle == 0 || __angle == 180) ? _Pos.y : this.transform.position.y);

									// The swap commits once the block is more than gap/√2 away.
									// Example with a gap of 100: beyond about 70.7 units.
									bool _swiping = (m_block.transform.localPosition - this.transform.localPosition).sqrMagnitude > m_ENGINE.m_tile_Gap * m_ENGINE.m_tile_Gap * 0.5f;

									if (_swiping)
									{
										SoundManager.PlayEffectSound("Effect_Swipe");
										
										// Swaps the two blocks and their back-references to their
										// cells before any match test, so the matches see the new
										// layout.
										MatchPuzzle_block _cache = m_block;
										m_block = m_Dic_BoomLink[__angle].m_block;
										m_Dic_BoomLink[__angle].m_block = _cache;
										m_block.m_Tile = this;
										m_Dic_BoomLink[__angle].m_block.m_Tile = m_Dic_BoomLink[__angle];

										if (m_ENGINE.m_control_type == MatchPuzzle_engine.CONTROL_TYPE.SWIPE)
										{
											// Patterns are tried in order L_LINE, EDGE, row,
											// column, plain, first at this cell and then
											// independently at the neighbour. Only the first
											// success on each cell applies.
											bool _bConditionMake = false;

											if (!_bConditionMake && Tile_Match(SWIPE_BOOM_TYPE.L_LINE))
												_bConditionMake = true;
											else if (!_bConditionMake && Tile_Match(SWIPE_BOOM_TYPE.EDGE))
												_bConditionMake = true;
											else if (!_bConditionMake && Tile_Match(SWIPE_BOOM_TYPE.S_LINE_ROW))
												_bConditionMake = true;
											else if (!_bConditionMake && Tile_Match(SWIPE_BOOM_TYPE.S_LINE_COL))
												_bConditionMake = true;
											else if (!_bConditionMake && Tile_Match(SWIPE_BOOM_TYPE.MATCH))
												_bConditionMake = true;
											if (m_Dic_BoomLink[__angle].Tile_Match(SWIPE_BOOM_TYPE.L_LINE))
												_bConditionMake = true;
											else if (m_Dic_BoomLink[__angle].Tile_Match(SWIPE_BOOM_TYPE.EDGE))
												_bConditionMake = true;
											else if (m_Dic_BoomLink[__angle].Tile_Match(SWIPE_BOOM_TYPE.S_LINE_ROW))
												_bConditionMake = true;
											else if (m_Dic_BoomLink[__angle].Tile_Match(SWIPE_BOOM_TYPE.S_LINE_COL))
												_bConditionMake = true;
											else if (m_Dic_BoomLink[__angle].Tile_Match(SWIPE_BOOM_TYPE.MATCH))
												_bConditionMake = true;

											// Boom combinations. Two coloured booms fire together
											// with modes 2 and 1. A colour-0 boom swapped with a
											// plain block fires with mode 0. Any other READY
											// coloured boom fires on its own.
											if (m_block != null && _cache != null)
											{
												if (m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM && _cache.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM
												&& m_block.m_color != 0 && _cache.m_color != 0)
												{
													_bConditionMake = true;
													m_block.Call_Effect(this, m_Dic_BoomLink[__angle], 2, true);
													_cache.Call_Effect(m_Dic_BoomLink[__angle], this, 1, true);
												}
												else
												{
													if (m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM && m_block.m_color == 0
														&& _cache.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK)
													{
														_bConditionMake = true;
														m_block.Call_Effect(this, m_Dic_BoomLink[__angle], 0, true);
													}
													else if (_cache.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM && _cache.m_color == 0
													&& m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BLOCK)
													{
														_bConditionMake = true;
														_cache.Call_Effect(m_Dic_BoomLink[__angle], this, 0, true);
													}

													if (m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM && m_block.m_STATE == MatchPuzzle_block.BLOCK_STATE.READY && m_block.m_color != 0)
													{
														_bConditionMake = true;
														m_block.Call_Effect(this, m_Dic_BoomLink[__angle], 0, true);
													}
													if (_cache.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM && _cache.m_STATE == MatchPuzzle_block.BLOCK_STATE.READY && _cache.m_color != 0)
													{
														_bConditionMake = true;
														_cache.Call_Effect(m_Dic_BoomLink[__angle], this, 0, true);
													}
												}
											}

											// With no result and the canceler on, the blocks are
											// swapped back and Start_Swiping eases them home.
											if (!_bConditionMake && m_ENGINE.m_SR_SWIPE_Canceler == true)
											{
												Start_Swiping();
												_cache = m_block;
												m_block = m_Dic_BoomLink[__angle].m_block;
												m_Dic_BoomLink[__angle].m_block = _cache;
												m_block.m_Tile = this;
												m_Dic_BoomLink[__angle].m_block.m_Tile = m_Dic_BoomLink[__angle];

												m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);
											}
											else if (_bConditionMake)
											{
												// Both cells ease their blocks into place, and each
												// successful move uses up one switch.
												Start_Swiping();
												m_Dic_BoomLink[__angle].Start_Swiping();

												m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);

												Singleton<Match3_Manager>.I.Subtract_SwichCount();
											}
										}
										else
										{
											// SWIPE_BLAST floods both same-coloured groups at
											// their new places instead of testing patterns.
											m_Dic_BoomLink[__angle].Tile_Boom(m_Dic_BoomLink[__angle].m_block.m_color);
											Tile_Boom(m_block.m_color);
											m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);
										}
										// Clearing the engine's click target stops the same drag
										// from swapping again.
										m_ENGINE.m_clickObj = null;
									}
								}
								else
									m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);
							}
						}

						break;
					case MatchPuzzle_engine.MOUSE_EVENT.UP:
						m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);

						// Releasing on a READY coloured boom fires it. A switch is used up only if
						// that boom's m_isBoom is still false.
						if (m_block != null && m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM && m_block.m_STATE == MatchPuzzle_block.BLOCK_STATE.READY && m_block.m_color != 0)
						{
							if (m_block.GetComponent<MatchPuzzle_boom>().m_isBoom == false)
								Singleton<Match3_Manager>.I.Subtract_SwichCount();

							m_block.Call_Effect(this, null, 0, true);
						}
						break;
				}
				break;
			case MatchPuzzle_engine.CONTROL_TYPE.BLAST:
				// BLAST acts on DOWN only. The first tap clears earlier selections and selects the
				// group; a second tap on a selected block blasts that group.
				if (_key != MatchPuzzle_engine.MOUSE_EVENT.DOWN)
					return;

				switch (m_block.GetState())
				{
					case MatchPuzzle_block.BLOCK_STATE.READY:
						m_ENGINE.Map_CHECK_RESET();
						foreach (var child in m_ENGINE.m_BLOCK_LIST)
							child.SetState(MatchPuzzle_block.BLOCK_STATE.READY);
						Tile_Boom(m_block.m_color, MatchPuzzle_block.BLOCK_STATE.SELECT);
						break;
					case MatchPuzzle_block.BLOCK_STATE.SELECT:
						m_ENGINE.Map_CHECK_RESET();
						Tile_Boom(m_block.m_color);
						m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);
						break;
				}

				break;
			case MatchPuzzle_engine.CONTROL_TYPE.DRAG:

				switch (_key)
				{
					// DOWN starts a new chain, but only from a plain block.
					case MatchPuzzle_engine.MOUSE_EVENT.DOWN:
						m_ENGINE.Init_Drag();
						if (m_block == null || m_block.m_type != MatchPuzzle_block.BLOCK_TYPE.BLOCK)
							break;
						m_ENGINE.m_LINK_TILE.Add(this);
						break;
					case MatchPuzzle_engine.MOUSE_EVENT.DRAG:
						if (m_ENGINE.m_LINK_TILE.Count < 1)
							break;

						// Only cells with the same colour as the chain's first block can join.
						if (m_block.m_color != m_ENGINE.m_LINK_TILE[0].m_block.m_color)
							break;

						if (m_ENGINE.m_LINK_TILE.Contains(this))
						{
							// Dragging back onto an earlier cell trims everything after it.
							// Example: chain A,B,C,D back onto B gives index 2 and removes C and
							// D.
							if (m_ENGINE.m_LINK_TILE[m_ENGINE.m_LINK_TILE.Count - 1] != this)
							{
								int index = m_ENGINE.m_LINK_TILE.IndexOf(this) + 1;

								m_ENGINE.m_LINK_TILE.RemoveRange(index, m_ENGINE.m_LINK_TILE.Count - index);
							}
						}
						else if (Is_Possible_Drag())
						{
							// A maximum below 1 means no cap. Otherwise the chain grows only while
							// it is shorter than the maximum.
							if (m_ENGINE.m_SR_DRAG_Boom_Maximum < 1 || m_ENGINE.m_SR_DRAG_Boom_Maximum > m_ENGINE.m_LINK_TILE.Count)
								m_ENGINE.m_LINK_TILE.Add(this);
						}
						break;
					case MatchPuzzle_engine.MOUSE_EVENT.UP:

						// Releasing with three or more linked cells kills them all. Shorter chains
						// are simply dropped by Init_Drag.
						if (m_ENGINE.m_LINK_TILE.Count >= 3)
						{
							foreach (var child in m_ENGINE.m_LINK_TILE)
								child.m_block.SetState(MatchPuzzle_block.BLOCK_STATE.DIE);
							m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);
						}
						m_ENGINE.Init_Drag();
						break;
				}
				break;
		}
	}

	/// <summary>
	/// Accepts this cell if it is a direct neighbour of the chain's last cell. On square maps with
	/// diagonal linking, it also accepts a cell two links away through two different angles; for
	/// example, 0 then 90 reaches the upper-right diagonal. The chain must not be empty.
	/// </summary>
	public bool Is_Possible_Drag()
	{
		if (m_ENGINE.m_LINK_TILE[m_ENGINE.m_LINK_TILE.Count - 1].m_Dic_BoomLink.ContainsValue(this))
			return true;

		Dictionary<int, MatchPuzzle_tile> _target;

		switch (m_ENGINE.m_tile_type)
		{
			case MatchPuzzle_engine.MAP_TYPE.SQUARE:
			case MatchPuzzle_engine.MAP_TYPE.SQUARE_R:
				if (m_ENGINE.m_SR_SQUARE_Is_Diagonal_link == true)
				{
				_target = m_ENGINE.m_LINK_TILE[m_ENGINE.m_LINK_TILE.Count - 1].m_Dic_BoomLink;
				foreach (var child in _target)
				{
					foreach (var __child in child.Value.m_Dic_BoomLink)
					{
						if( child.Key == __child.Key )
							continue;

						if (__child.Value == this)
							return true;
					}
				}
				}
				break;
		}
		return false;
	}

	/// <summary>
	/// Clockwise angle from up. FromToRotation's z angle is counter-clockwise, so it is subtracted
	/// from 360. Example: a target to the right gives z 270 and a result of 90; straight up gives z
	/// 0 and a result of 360.
	/// </summary>
	public float AngleTo(Vector3 from, Vector3 to)
	{
		return 360 - Quaternion.FromToRotation(Vector3.up, to - from).eulerAngles.z;
	}
}
