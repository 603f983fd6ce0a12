/*
 * Runs one obstacle block on the match board, and m_color picks its kind: one-time or
 * semi-permanent lock, vine with 4 to 1 layers, rock with 3 to 1 hits, moss, or star block.
 * SetState(CREATED) sets that kind's flags, health and sprite, then moves straight to READY.
 * Call_Effect lowers health and swaps in the damaged sprite; at zero health it enters DIE, which
 * plays the die animation. Update then moves the block to REMOVE, where it goes back to the
 * engine's pool unless it is the star block.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchPuzzle_obstruct : MatchPuzzle_block
{
	/// <summary>
	/// The m_color value that marks the star block; that block shows a pickup effect when it dies
	/// and is never pooled.
	/// </summary>
	public const int StarBlock = 11;
	Effect_particle.PARTICLE_KIND m_particle_kind;
	/// <summary>
	/// The base sprite name; Call_Effect appends "_" and the remaining health to it to choose the
	/// damaged sprite.
	/// </summary>
	string _spriteName;
	public MatchPuzzle_obstruct (){}

	void Start ()
	{
		// Start writes m_STATE directly without running the CREATED setup, and Update then
		// advances the block to READY.
		m_type = MatchPuzzle_block.BLOCK_TYPE.OBSTRUCT;
		m_STATE = MatchPuzzle_block.BLOCK_STATE.CREATED;
	}

	void Update() {
		switch (m_STATE) {
		case BLOCK_STATE.CREATED:
			SetState (MatchPuzzle_block.BLOCK_STATE.READY);
			break;
		case BLOCK_STATE.READY:
			break;
		case BLOCK_STATE.SELECT:
			break;
		case BLOCK_STATE.DROP:
			break;
		case BLOCK_STATE.DIE:
			// The block leaves DIE only after the die animation started by SetState has stopped
			// playing.
			if (!m_Ani.isPlaying) {
				SetState(MatchPuzzle_block.BLOCK_STATE.REMOVE);
			}
			break;
		case BLOCK_STATE.REMOVE:
			break;
		}
	}

	/// <summary>
	/// Must run before the block takes any hit, because Call_Effect and SetState(REMOVE) both use
	/// m_ENGINE.
	/// </summary>
	public void Block_Make (MatchPuzzle_engine _engine) {
		m_ENGINE = _engine;
		SetState (MatchPuzzle_block.BLOCK_STATE.CREATED);
	}
	/// <summary>
	/// Sets the STATE.
	/// </summary>
	public void SetState (MatchPuzzle_block.BLOCK_STATE _state) {
		// The state is stored before the switch, so the nested SetState(READY) at the end of
		// CREATED leaves the block in READY.
		m_STATE = _state;
		switch (m_STATE) {
		case BLOCK_STATE.CREATED:
			m_isBlocked = false;
			m_isDying = false;
			m_isMoveing = false;
			m_Ani = m_Sprite.GetComponent<Animation>();
			// Kinds starting below full health use the damaged sprite for that health; case 5
			// shows jam_interruption_8_3, the same sprite a four-layer vine shows after one hit.
			switch (m_color) {
			case 1: // 잠금 1회용
				m_Sprite.spriteName = _spriteName = "jam_interruption_1";
				break;
			case 2: // 잠금 반영구
				m_isBlocked = true;
				m_Sprite.spriteName = _spriteName = "jam_interruption_2";
				break;
			case 6: // 덩굴 4겹
				m_health = 4;
				m_isDying = true;
				m_Sprite.spriteName = _spriteName = "jam_interruption_8";
				m_particle_kind = Effect_particle.PARTICLE_KIND.VINE_4;
				break;
			case 5: // 덩굴 3겹
				m_health = 3;
				m_isDying = true;
				_spriteName = "jam_interruption_8";
				m_Sprite.spriteName = "jam_interruption_8_3";
				m_particle_kind = Effect_particle.PARTICLE_KIND.VINE_3;
				break;
			case 4: // 덩굴 2겹
				m_health = 2;
				m_isDying = true;
				_spriteName = "jam_interruption_8";
				m_Sprite.spriteName = "jam_interruption_8_2";
				m_particle_kind = Effect_particle.PARTICLE_KIND.VINE_2;
				break;
			case 3: // 덩굴 1겹
				m_health = 1;
				m_isDying = true;
				_spriteName = "jam_interruption_8";
				m_Sprite.spriteName = "jam_interruption_8_1";
				m_particle_kind = Effect_particle.PARTICLE_KIND.VINE_1;
				break;
			case 9: // 암석 3회
				m_health = 3;
				m_isMoveing = true;
				m_isDying = true;
				m_Sprite.spriteName = _spriteName = "jam_interruption_9";
				m_particle_kind = Effect_particle.PARTICLE_KIND.STONE_3;
				break;
			case 8: // 암석 2회
				m_health = 2;
				m_isMoveing = true;
				m_isDying = true;
				_spriteName = "jam_interruption_9";
				m_Sprite.spriteName = "jam_interruption_9_2";
				m_particle_kind = Effect_particle.PARTICLE_KIND.STONE_2;
				break;
			case 7: // 암석 1회
				m_health = 1;
				m_isMoveing = true;
				m_isDying = true;
				_spriteName = "jam_interruption_9";
				m_Sprite.spriteName = "jam_interruption_9_1";
				m_particle_kind = Effect_particle.PARTICLE_KIND.STONE_1;
				break;
			case 10: // 이끼
				m_Sprite.spriteName = _spriteName = "jam_interruption_10";
				break;
			case 11: // 스타블럭
				m_health = 1;
				m_isMoveing = true;
				m_isDying = true;
				m_Sprite.spriteName = _spriteName = "jam_star";
				break;
			}
			m_Sprite.MakePixelPerfect ();
			SetState (BLOCK_STATE.READY);
			break;
		case BLOCK_STATE.READY:
			break;
		case BLOCK_STATE.SELECT:
			break;
		case BLOCK_STATE.DROP:
			break;
		case BLOCK_STATE.DIE:
			if(m_color == StarBlock) {
				// The pickup effect is taken from a pool and placed on the block, and it receives
				// that pool so it can hand itself back.
				GameObject eff = Singleton<Match3_Manager>.I.m_Effect_PickupStar.Get(transform.parent);
				eff.transform.localPosition = transform.localPosition;
				eff.GetComponent<Effect_AutoDestruct>().m_Pool = Singleton<Match3_Manager>.I.m_Effect_PickupStar;
			}
			Play_Ani ("die", false);
			break;
		case BLOCK_STATE.REMOVE:
			if(m_color == StarBlock) {
				// The star block stays in place showing a star icon instead of returning to the
				// engine's pool.
				m_Sprite.spriteName = "icon_star";
			} else {
				m_ENGINE.PushPOOL_OBSTRUCT(this);
			}
			break;
		}
	}

	public override void Call_Effect(MatchPuzzle_tile _tile, MatchPuzzle_tile _sTile=null, int _isMix=0, bool _isDirect=true) {
		// 방해블럭 바로 블럭정지, 이펙트재생
		if(_isDirect) {
			// On a direct hit, Check_Object can cancel the hit before anything changes.
			if(Check_Object(_tile)) return;
		}

		if(m_ENGINE.GetState() != MatchPuzzle_engine.UI_STATE.RESULT) {
			m_ENGINE.SetState(MatchPuzzle_engine.UI_STATE.PLAYING_MOVEING);
		}

		if (m_isDying) {
			if(m_color != StarBlock) {
				GameObject eff = Singleton<Match3_Manager>.I.m_Effect_Particle.Get (m_ENGINE.m_ui_layer);
				eff.transform.localPosition = transform.localPosition;
				eff.GetComponent<Effect_particle> ().OnStart (m_particle_kind);
				// The particle kind steps down one enum value per hit and is floored at 0.
				m_particle_kind = (Effect_particle.PARTICLE_KIND)(((int)m_particle_kind-1) > 0 ? ((int)m_particle_kind-1) : 0);
			}

			// Health is floored at 0; for example, a four-layer vine hit once goes from 4 to 3 and
			// shows jam_interruption_8_3, while at 0 the sprite is not renamed and the block dies
			// below.
			m_health = (m_health-1) > 0 ? (m_health-1) : 0;
			if(m_health != 0) {
				m_Sprite.spriteName = _spriteName + "_" + m_health;
			}
		}
		// Kinds that don't set m_isDying (the locks and moss) keep their health here, so whether
		// they die depends on the m_health they already hold.
		if (m_health <= 0) {
			if(m_color != StarBlock) {
				// Clearing the sprite hides the block at once; the star block keeps its sprite.
				m_Sprite.spriteName = null;
			}
			SetState(MatchPuzzle_block.BLOCK_STATE.DIE);
		}

		if(m_color == 10) {
			// Every hit on moss (kind 10) reports to the manager's score, whether or not the block
			// dies.
			Singleton<Match3_Manager>.I.SetScore(10, -1, true);
		}
	}
}
