/*
 * A board block (jam colour, bomb or obstruct) driven by a state machine. Block_Make enters
 * CREATED. Update moves CREATED to READY and DIE to REMOVE once the sprite animation stops, and
 * REMOVE returns the pooled effects. IsEnd_PlayDrop and Stop_PlayDrop move the block onto its
 * tile. Coroutines animate a matched block flying to a score or request target, an item swirl
 * around the board origin, and a hint wobble. Effects, score and pools come from
 * Singleton<Match3_Manager>.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MatchPuzzle_block : MonoBehaviour
{
	[Header("Info")]
	public int 		m_health = 1;

	public enum BLOCK_STATE
	{
		CREATED,
		READY,
		SELECT,
		DROP,
		DIE,
		REMOVE
	};

	public enum BLOCK_TYPE
	{
		BLOCK = 0,
		BOOM,
		OBSTRUCT
	};
	public MatchPuzzle_engine	m_ENGINE;
	public MatchPuzzle_tile		m_Tile;
	

	public BLOCK_TYPE			m_type;
	public BLOCK_STATE			m_STATE;
	public int					m_color;

	public UISprite				m_Sprite;

	protected Animation				m_Ani;
	/// <summary>
	/// Index 0 holds a boom effect and index 1 a jam particle. REMOVE pushes these back to their
	/// pools and destroys any extra entries.
	/// </summary>
	protected List<GameObject>		m_Effect_list;

	public MatchPuzzle_top		m_top_obj;

	public bool					m_isBlocked;

	public bool					m_isMoveing;
	public bool					m_isDying;

	/// <summary>
	/// _MoveSpeed caps the step taken per IsEnd_PlayDrop call. The step is not scaled by deltaTime.
	/// _AddPer multiplies the engine gravity.
	/// </summary>
	protected const float		_MoveSpeed = 800;
	protected const float		_AddPer = 80;
	protected float				_nowSpeed = 0;
	/// <summary>
	/// Set when a step would overshoot the tile, so the next IsEnd_PlayDrop call snaps onto it.
	/// </summary>
	protected bool				_MoveOverFlow = false;

	Coroutine					_hint;

	void Start()
	{
		// Start runs once before the first Update, so any m_type set earlier is replaced with
		// BLOCK. m_STATE is set directly, without SetState's entry actions.
		m_type = BLOCK_TYPE.BLOCK;
		m_STATE = BLOCK_STATE.CREATED;
	}
	void Update()
	{
		switch(m_STATE)
		{
		// CREATED lasts exactly one frame.
		case BLOCK_STATE.CREATED:
			SetState(BLOCK_STATE.READY);
			break;
		case BLOCK_STATE.READY:
			break;
		case BLOCK_STATE.SELECT:
			break;
		case BLOCK_STATE.DROP:
			break;
		case BLOCK_STATE.DIE:
			
			// DIE waits for the die animation started in SetState to finish.
			if(m_Ani.isPlaying == false)
			{
				SetState(BLOCK_STATE.REMOVE);
			}
			break;
		case BLOCK_STATE.REMOVE:

			break;
		}
	}
	public BLOCK_STATE	GetState()
	{
		return m_STATE;
	}

	/// <summary>
	/// Sets the state and runs one-time entry actions; states without a case only record the value.
	/// </summary>
	public void			SetState(BLOCK_STATE _state)
	{
		m_STATE = _state;
		switch(m_STATE)
		{
		case BLOCK_STATE.CREATED:
			m_isMoveing = true;
			m_isDying = true;
			m_Sprite.transform.localScale = Vector3.one;
			m_Ani = m_Sprite.GetComponent<Animation>();
			m_Effect_list = new List<GameObject>();

			// Plain blocks get a random colour. Bombs play "die" in reverse as an appearing
			// animation.
			if(m_type == BLOCK_TYPE.BLOCK)
				ResetColor();

			else if (m_type == BLOCK_TYPE.BOOM)
				Play_Ani("die", true);

			break;
		case BLOCK_STATE.READY:
			break;
		case BLOCK_STATE.SELECT:
			break;
		case BLOCK_STATE.DROP:
			break;
		case BLOCK_STATE.DIE:		
			if(m_Tile != null)
				m_Tile.Call_Effect();

			// A colour-0 bomb plays the L_LINE die animation, matching the case the missile skips.
			if(m_type == BLOCK_TYPE.BOOM && m_color == 0)
				Play_Ani("L_LINE_die");

			else
				Play_Ani("die");

			m_Effect_list.Add(Singleton<Match3_Manager>.I.m_Effect_Boom.Get(transform));

			if(m_type == BLOCK_TYPE.BLOCK)
			{
				m_Effect_list.Add(Singleton<Match3_Manager>.I.m_Effect_JamParticle.Get(transform));
				// Textures are indexed by m_color, so the colour must be a valid index into
				// m_list_texture.
				m_Effect_list[1].GetComponent<Renderer>().material.mainTexture = Singleton<Match3_Manager>.I.m_list_texture[m_color];
			}
			break;
		case BLOCK_STATE.REMOVE:
			// Releases the tile and returns effects by list position, matching the order they were
			// added in DIE.
			m_Tile = null;
			
			for(int i = 0; i < m_Effect_list.Count; ++i)
			{
				switch(i)
				{
				case 0:
					Singleton<Match3_Manager>.I.m_Effect_Boom.Push(m_Effect_list[0]);
					break;
					
				case 1:
					Singleton<Match3_Manager>.I.m_Effect_JamParticle.Push(m_Effect_list[1]);
					break;
					
				default:
					Destroy(m_Effect_list[i]);
					break;
				}
			}
			
			m_Effect_list.Clear();
			
			break;
		}
	}
	public void	ResetColor()
	{
		// Random.Range with ints excludes the upper bound, so colours run from 0 to
		// m_block_color-1. Sprite names are 1-based: colour 2 gives "jam_3".
		m_color = Random.Range(0, m_ENGINE.m_block_color);
		m_Sprite.spriteName = "jam_"+(m_color+1);
	}

	public void			SetColor(int _color)
	{
		m_color = _color;
		m_Sprite.spriteName = "jam_"+(m_color+1);
	}

	public void			Block_Make(MatchPuzzle_engine _engine)
	{
		m_ENGINE = _engine;
		SetState(BLOCK_STATE.CREATED);
	}

	public void 		Stop_PlayDrop(MatchPuzzle_tile _tile)
	{
		// Plays the bounce only when the block arrived with speed.
		if(_nowSpeed != 0)
		{
			Play_Ani("bounce");
		}
		_nowSpeed = 0;
		transform.localPosition = _tile.transform.localPosition;
		_MoveOverFlow = false;
		SetState(BLOCK_STATE.READY);
	}

	public void			Play_Ani(string _name, bool _reverse = false)
	{
		if(m_Ani == null)
			return;
		// Resets the sprite transform so a new clip does not start from another clip's leftover
		// pose.
		m_Sprite.transform.localPosition = Vector3.zero;
		m_Sprite.transform.localScale = Vector3.one;

		if(_reverse == false)
		{
			m_Ani[_name].speed = 1.0f;

			m_Ani.Play(_name);
		}
		else
		{
			// Reverse play starts at the clip's end and runs backwards at 1.5 times speed.
			m_Ani[_name].time = m_Ani[_name].length;
			
			m_Ani[_name].speed = -1.5f;
			
			m_Ani.Play(_name);
		}
	}


	/// <summary>
	/// Returns true when the block is on the tile, or when the previous call flagged an overshoot;
	/// in both cases it snaps the block to the tile. With _isMove false it only checks and never
	/// moves.
	/// </summary>
	public bool			IsEnd_PlayDrop(MatchPuzzle_tile _tile, bool _isMove = true)
	{
		if(m_isMoveing == false)
			return true;

		if(transform.localPosition == _tile.transform.localPosition || (_isMove && _MoveOverFlow == true))
		{
			if(transform.localPosition != _tile.transform.localPosition)
				transform.localPosition = _tile.transform.localPosition;
			_MoveOverFlow = false;
			return true;
		}
		else if(_isMove == true)
		{
			float nextSpeed = _nowSpeed + ( m_ENGINE.m_gravity * _AddPer * Time.deltaTime);
			// The first step from rest is always 1 unit. Later steps add gravity*80*dt. With
			// gravity 1 and dt 0.02 that is 1, then 2.6, then 4.2, capped at 800.
			_nowSpeed = (nextSpeed < _MoveSpeed) ? (_nowSpeed <= 0 ? 1 : nextSpeed) : _MoveSpeed;		

			Vector3 speed_to_tile = Vector3.Normalize(_tile.transform.localPosition - transform.localPosition) * _nowSpeed;
			transform.localPosition += speed_to_tile;

			// Compares the step with the distance still left; if the step is longer, the next call
			// snaps.
			if( speed_to_tile.sqrMagnitude > (_tile.transform.localPosition - transform.localPosition).sqrMagnitude  )
			{
				_MoveOverFlow = true;
				return false;
			}
		}

		return false;
	}

	/// <summary>
	/// A tile root or a top object takes the hit; the result is true if either exists.
	/// </summary>
	public bool 		Check_Object(MatchPuzzle_tile _tile)
	{
		bool isCheck = false;

		if(_tile.m_root != null)
		{
			_tile.m_root.Call_Effect(_tile);
			
			isCheck = true;
		}
		
		if(m_top_obj != null)
		{
			m_top_obj.Call_Effect();

			isCheck = true;
		}

		return isCheck;
	}

	public virtual void	Call_Effect(MatchPuzzle_tile _tile, MatchPuzzle_tile _sTile = null, int _isMix = 0, bool _isDirect = true)
	{
		// When a root or top object absorbed the effect, the block itself survives. A call with
		// _isDirect false does nothing.
		if(_isDirect == false || Check_Object(_tile))
			return;

		// Switches the engine to PLAYING_MOVEING unless it is showing the result.
		if(m_ENGINE.GetState() != MatchPuzzle_engine.UI_STATE.RESULT)
			m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING); 

		SetState(BLOCK_STATE.DIE);

		Singleton<Match3_Manager>.I.SetScore(1, m_color, true);
	}

	public void			Start_GOTO_Point()
	{
		StartCoroutine(GOTO_Point());
	}
	/// <summary>
	/// Flies a cleared block to its target along a curve, applies the reward, plays die, then
	/// returns the block to the pool and layer.
	/// </summary>
	IEnumerator			GOTO_Point()
	{
		bool _isRequest = false;

		if(m_type == BLOCK_TYPE.BLOCK)
			_isRequest = m_color == Singleton<Match3_Manager>.I.GetRequestColor();

		m_Sprite.transform.localScale = Vector3.one * 0.8f;
		// The collider stays off during the flight so the flying sprite cannot be hit.
		m_Sprite.GetComponent<CircleCollider2D>().enabled = false;

		transform.parent = Singleton<Match3_Manager>.I.m_Layer_Product;
		m_Sprite.ParentHasChanged();


		GameObject _trail = null;
		Vector3 target;
		// Star obstructs go to the star counter, request colours go to a fixed point, and
		// everything else goes to the score bar thumb at x -325.
		if(m_type == BLOCK_TYPE.OBSTRUCT && m_color == MatchPuzzle_obstruct.StarBlock)
		{
			target = new Vector3(Singleton<Match3_Manager>.I.m_Sprite_Star_Count.localPosition.x, 110);
		}
		else if(_isRequest)
		{
			target = new Vector3(0, 220);
		}
		else
		{
			Vector3 pos =  Singleton<Match3_Manager>.I.transform.TransformPoint(Singleton<Match3_Manager>.I.m_ProgressBar_Score.thumb.localPosition);
			target = Singleton<Match3_Manager>.I.m_engine.transform.InverseTransformPoint(pos);
			target = new Vector3(-325, target.y, target.z);
		}
		

		if(_isRequest == true || (m_type == BLOCK_TYPE.OBSTRUCT && m_color == MatchPuzzle_obstruct.StarBlock))
		{
			_trail = Singleton<Match3_Manager>.I.m_Effect_Trail.Get(transform);
		}
		else
			m_Sprite.spriteName = "grow point";

		float _t = 0;
		float _speed = Random.Range(0.8f, 1.5f);
		Vector3 myPos = transform.localPosition;

		int _sign = (Random.Range(0, 2) == 0) ? 1 : -1;

		// Control point for a quadratic Bezier built from nested Lerps. A speed of 0.8 to 1.5
		// makes the flight last about 1.25 to 0.67 s.
		Vector3 point = new Vector3(300*_sign, Random.Range(-300, 300));

		Vector3 p1 = new Vector3();
		Vector3 p2 = new Vector3();


		while(_t < 1)
		{
			_t += _speed*Time.deltaTime;

			p1 = Vector3.Lerp(myPos, point, _t);
			p2 = Vector3.Lerp(point, target, _t);
			transform.localPosition = Vector3.Lerp(p1, p2, _t);

			yield return null;
		}

		if(m_type == BLOCK_TYPE.OBSTRUCT && m_color == MatchPuzzle_obstruct.StarBlock)
		{
			Singleton<Match3_Manager>.I.PlusStarCount();
		}
		else if(_isRequest == true)
		{
			Singleton<Match3_Manager>.I.MinusRequestCount(m_color);

			Singleton<Match3_Manager>.I.PlaySkeletonAni();
			Singleton<Match3_Manager>.I.CreateParticleSystem(Singleton<Match3_Manager>.I.m_Effect_Star);
			Singleton<Match3_Manager>.I.CreateParticleSystem(Singleton<Match3_Manager>.I.m_Effect_Sparkle);
		}

		Play_Ani("die");

		// Holds the block at the target while the die animation plays.
		while(m_Ani.isPlaying == true)
		{
			transform.localPosition = target;

			yield return null;
		}


		if(_isRequest == true || (m_type == BLOCK_TYPE.OBSTRUCT && m_color == MatchPuzzle_obstruct.StarBlock))
		{
			Singleton<Match3_Manager>.I.m_Effect_Trail.Push(_trail);
		}


		// Only plain blocks go back to the engine pool; every block is reparented and its collider
		// re-enabled.
		if(m_type == BLOCK_TYPE.BLOCK)
		{
			m_ENGINE.PushPOOL_BLOCK(this);
		}

		transform.parent = m_ENGINE.m_block_layer;
		m_Sprite.ParentHasChanged();
		m_Sprite.GetComponent<CircleCollider2D>().enabled = true;

	}


	public void 		Start_GOTO_Circle(Vector3 _startPos)
	{
		StartCoroutine(GOTO_Circle(_startPos));
	}

	/// <summary>
	/// After a random delay of up to 0.5 s, the block spirals around the local origin. It then
	/// waits at the centre for the mix to end, returns to its start, and triggers its effect.
	/// </summary>
	IEnumerator			GOTO_Circle(Vector3 _startPos)
	{
		yield return new WaitForSeconds(Random.Range(0.0f, 0.5f));

		float timer = 0;

		Vector3 _Position_pos = _startPos;
		Vector3 _Tile_pos = _startPos;

		float _ang = 0.1f;
		float _rad = _ang/180.0f*Mathf.PI;

		float _in = 0;

		while(timer < 1)
		{
			// The rotation per frame drifts from 0.1 toward -7 degrees, so the spin speeds up
			// clockwise.
			_ang = _ang-10*Time.deltaTime > -7 ? _ang-10*Time.deltaTime : -7;

			if(_ang > -7)
				_rad = _ang/180.0f*Mathf.PI;

			float _Rx = Mathf.Cos(_rad)*_Position_pos.x - Mathf.Sin(_rad)*_Position_pos.y;
			float _Ry = Mathf.Sin(_rad)*_Position_pos.x + Mathf.Cos(_rad)*_Position_pos.y;

			// The radius shrinks by 0.2% per frame for the first half second, then by 10% per
			// frame.
			if(timer < 0.5f)
				_in = 0.002f;
			else
				_in = 0.1f;

			Vector3 _Rotate_pos = Vector3.Lerp(Vector3.zero, new Vector3(_Rx, _Ry), 1f-_in);
			transform.localPosition = _Rotate_pos;
			
			_Position_pos = _Rotate_pos;

			timer += Time.deltaTime;
			
			yield return null;
		}


		// Recolours while the block sits hidden at the centre.
		if(m_type == BLOCK_TYPE.BLOCK)
			ResetColor();

		timer = 0;
		while(Singleton<Item_Manager>.I.m_isMixEnd == false)
		{
			transform.localPosition = Vector3.zero;
			timer += Time.deltaTime;
			yield return null;
		}

		timer = 0;
		Vector3 _current = transform.localPosition;

		while(timer < 0.5f)
		{
			// Moves 20 units per frame. It stops on overshoot or after 0.5 s, and the line after
			// the loop snaps the block exactly onto the start.
			Vector3 _moveVec3 = Vector3.Normalize(_Tile_pos-_current)*20f;
			_current += _moveVec3;

			transform.localPosition = _current;

			if(_moveVec3.sqrMagnitude > (_Tile_pos-_current).sqrMagnitude)
				break;

			timer += Time.deltaTime;
			
			yield return null;
		}

		transform.localPosition = _Tile_pos;

		// Calls Call_Effect only when something other than the plain block will react. Plain
		// blocks then play particles for 0.5 s.
		if(m_Tile.m_root != null || m_top_obj != null || m_type == BLOCK_TYPE.OBSTRUCT)
			Call_Effect(m_Tile);

		if(m_type == BLOCK_TYPE.BLOCK)
		{
			GameObject _effect1 = Singleton<Match3_Manager>.I.m_Effect_JamParticle.Get(transform);
			_effect1.GetComponent<Renderer>().material.mainTexture = Singleton<Match3_Manager>.I.m_list_texture[m_color];

			GameObject _effect2 = Singleton<Match3_Manager>.I.m_Effect_Boom.Get(transform);

			yield return new WaitForSeconds(0.5f);
			Singleton<Match3_Manager>.I.m_Effect_JamParticle.Push(_effect1);
			Singleton<Match3_Manager>.I.m_Effect_Boom.Push(_effect2);
		}
	}


	public void			Start_Hint(int _angle)
	{
		// The handle is kept so Stop_Hint can cancel the wobble.
		_hint = StartCoroutine(Hint(_angle));
	}

	public void			Stop_Hint()
	{
		if(_hint != null)
		{
			StopCoroutine(_hint);
			// Restores position and scale from the tile and clears rotation.
			transform.localPosition = m_Tile.transform.localPosition;
			transform.localEulerAngles = new Vector3();
			transform.localScale = m_Tile.transform.localScale;
		}
	}
	/// <summary>
	/// Wobbles the block 0→10→-10 degrees at speed 20 (0.05 s per swing), then -10→3→-3→0 at speed
	/// 10. The fifth segment's end hits the default case, which sets _t to 1 and ends the loop.
	/// </summary>
	IEnumerator		Hint(int _angle)
	{
		int _count = 0;

		float _startang = 0;
		float _ang = 10;
		float _t = 0;
		float _speed = 20;
		while(_t < 1)
		{
			_t += _speed*Time.deltaTime;
			transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(_startang, _ang, _t));

			if(_t >= 1)
			{
				_t = 0;
				 _startang = _ang;
				switch(_count)
				{
				case 0:
					_ang = -10;
					break;
				case 1:
					_speed = 10;
					_ang = 3;
					break;
				case 2:
					_ang = -3;
					break;
				case 3:
					_ang = 0;
					break;

				default:
					_t = 1;
					break;
				}

				_count++;
			}

			yield return null;
		}

		// Resets the transform through the same path used for external cancellation.
		Stop_Hint();
	}

	public bool			IsEnd_Dying()
	{
		// True only once the block has reached REMOVE.
		return BLOCK_STATE.REMOVE == m_STATE;
	}

}
