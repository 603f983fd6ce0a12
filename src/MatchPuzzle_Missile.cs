/*
 * Drives a short-lived trigger that clears board blocks. It has two kinds: ONCE hits a single live
 * block, and MISSILE flies in one of four directions, clearing blocks until it reaches the board
 * edge or a blocked obstruct. Init adds a kinematic 2D trigger body, works out the velocity and
 * starts a line effect, then starts Coroutine_Update. That coroutine moves the missile and
 * stretches the effect until m_isDie is set or one second passes. OnTriggerEnter2D checks tiles
 * only for missiles that did not hit a live block.
 */
using UnityEngine;
using System.Collections;

public class MatchPuzzle_Missile : MonoBehaviour
{
	public enum Collider_Kind
	{
		ONCE,
		MISSILE
	};

	Collider_Kind		m_kind;

	public bool			m_isWait;
	public bool			m_isDie;

	int					m_angle;
	Vector3				m_forward;

	Effect_L_LINE		effect;


	public MatchPuzzle_Missile	Init(Collider_Kind _kind, int _angle = 0)
	{
		m_kind = _kind;
		m_isDie = false;

		BoxCollider2D collider = gameObject.AddComponent<BoxCollider2D>();
		collider.isTrigger = true;
		collider.size = new Vector2(38.25f, 38.25f);

		Rigidbody2D rigidbody = gameObject.AddComponent<Rigidbody2D>();
		rigidbody.isKinematic = true;
		rigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;


		switch(m_kind)
		{
		case Collider_Kind.ONCE:
			break;

		case Collider_Kind.MISSILE:

			m_angle = _angle;

			// Only 0, 90, 180 and 270 set a direction. Any other angle leaves m_forward as it was,
			// which is zero on a fresh component.
			if(m_angle == 0)
			{
				m_forward = new Vector3(0.0f, 1.0f);
			}
			else if(m_angle == 90)
			{
				m_forward = new Vector3(1.0f, 0.0f);
			}
			else if(m_angle == 180)
			{
				m_forward = new Vector3(0.0f, -1.0f);
			}
			else if(m_angle == 270)
			{
				m_forward = new Vector3(-1.0f, 0.0f);
			}

			m_forward *= Singleton<Match3_Manager>.I.m_MissleSpeed;

			effect = (Singleton<Match3_Manager>.I.m_Effect_LINE.Get(transform.parent)).GetComponent<Effect_L_LINE>();
			effect.Init(m_angle);
			// Both ends of the line start at the missile; the update loop then drags forward_pos
			// along with it.
			effect.back_pos = effect.forward_pos = transform.localPosition;

			break;
		}

		StartCoroutine(Coroutine_Update());
		return this;
	}

	IEnumerator Coroutine_Update()
	{
		switch(m_kind)
		{
		case Collider_Kind.ONCE:
			// ONCE stays alive for 0.1 s so trigger contacts can register, and is then destroyed
			// below.
			yield return new WaitForSeconds(0.1f);
			break;

		case Collider_Kind.MISSILE:

			float timer = 0.0f;

			while(!m_isDie)
			{
				timer += Time.deltaTime;

				// On timeout the effect is removed without an end position, unlike a stop in
				// Check_Tile.
				if(timer > 1.0f)
				{
					Destroy(gameObject);
					effect.RemoveEffect();
					break;
				}

				transform.Translate(m_forward*Time.deltaTime);
				effect.forward_pos = transform.localPosition;

				yield return null;
			}

			break;
		}

		Destroy(gameObject);
	}

	void OnTriggerEnter2D(Collider2D _target)
	{
		// After a ONCE trigger has hit one live block, it ignores any more contacts.
		if(m_kind == Collider_Kind.ONCE && m_isDie)
			return;

		if(!Check_Block(_target.gameObject))
			if(m_kind == Collider_Kind.MISSILE)
				Check_Tile(_target.gameObject);
	}

	bool Check_Block(GameObject _target)
	{
		// Returns true only for a block that is not DIE or REMOVE, so tile checks run only when no
		// live block was hit.
		MatchPuzzle_block block = _target.transform.parent.GetComponent<MatchPuzzle_block>();

		if(block != null)
			if(block.GetState() != MatchPuzzle_block.BLOCK_STATE.DIE && block.GetState() != MatchPuzzle_block.BLOCK_STATE.REMOVE)
			{
				if(m_kind == Collider_Kind.ONCE)
					m_isDie = true;

				// A colour-0 bomb with no top object is left untouched. Both other branches make
				// the same call.
				if(block.m_top_obj == null && block.m_type == MatchPuzzle_block.BLOCK_TYPE.BOOM && block.m_color == 0)
				{
				}
				else
				{
					if(block.m_top_obj == null)
					{
						block.Call_Effect(block.m_Tile);
					}
					else
					{
						block.Call_Effect(block.m_Tile);
					}
				}

				return true;
			}

		return false;
	}

	void Check_Tile(GameObject _target)
	{
		MatchPuzzle_tile tile = _target.gameObject.GetComponent<MatchPuzzle_tile>();

		if(tile != null)
		{
			// Stops at an edge (no link in this direction) or when the linked block is an obstruct
			// with m_isBlocked set.
			if(!tile.m_Dic_BoomLink.ContainsKey(m_angle)
				|| (tile.m_Dic_BoomLink[m_angle].m_block != null
					&& tile.m_Dic_BoomLink[m_angle].m_block.m_type == MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT
					&& tile.m_Dic_BoomLink[m_angle].m_block.m_isBlocked))
			{
				m_isDie = true;

				Vector3 pos = tile.transform.localPosition;

				// The effect's end point is moved 42.5 units past the tile in the direction of
				// travel.
				if(m_angle == 0)
					pos.y += 42.5f;
				else if(m_angle == 90)
					pos.x += 42.5f;
				else if(m_angle == 180)
					pos.y -= 42.5f;
				else if(m_angle == 270)
					pos.x -= 42.5f;

				effect.RemoveEffect(pos);
			}
		}
	}
}
