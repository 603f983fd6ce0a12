/*
 * Puts a root obstacle over one tile, locking the tile and linking itself through m_root.
 * Call_Effect plays a bubble particle, clears the link and lock, and destroys the root.
 */
using UnityEngine;
using UnityEngine.UI;
public class MatchPuzzle_root : MonoBehaviour
{
	
	public ROOT_KIND m_type;
	public UISprite m_sprite;
	public MatchPuzzle_root(){}

	public void Init(ROOT_KIND _type,  MatchPuzzle_tile _tile) {
		m_type = _type;
		transform.localPosition = _tile.transform.localPosition;
		_tile.m_isLocked = true;
		_tile.m_root = this;
		m_sprite.spriteName = "jam_interruption_7";
	}

	public void Call_Effect(MatchPuzzle_tile _tile) {
		GameObject eff = Singleton<Match3_Manager>.I.m_Effect_Particle.Get (Singleton<Match3_Manager>.I.m_engine.m_ui_layer);
		eff.transform.localPosition = transform.localPosition;
		eff.GetComponent<Effect_particle> ().OnStart(Effect_particle.PARTICLE_KIND.BUBBLE_2);
		// The tile's link and lock are cleared before the root object is destroyed.
		_tile.m_root = null;
		_tile.m_isLocked = false;
		Destroy (gameObject);
	}
}
