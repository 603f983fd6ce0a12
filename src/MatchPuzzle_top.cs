/*
 * A chain or bubble overlay on a puzzle block. Init sets its health, sprite and particle kind from
 * its kind, and chains lock the block's movement. LateUpdate keeps it on its block. Each
 * Call_Effect plays a particle, lowers health by one and updates the sprite. At zero health it
 * frees the block and destroys the overlay. ChangeBlock moves it to another block and sets that
 * block's movement flag.
 */
using UnityEngine;

public class MatchPuzzle_top : MonoBehaviour
{
    [SerializeField]
    public TOP_KIND m_type;
    public UISprite m_Sprite;

    [HideInInspector]
    public int m_health;

    Effect_particle.PARTICLE_KIND m_particle_kind;

    public Transform m_block;
    /// <summary>
    /// The base sprite name. Damaged sprites are this name plus "_" and the remaining health.
    /// </summary>
    string _spriteName;

    public MatchPuzzle_top Init(TOP_KIND _type, MatchPuzzle_block _block)
    {
        m_type = _type;
        m_block = _block.transform;

        switch(m_type)
        {
            case TOP_KIND.CHAIN_2:
                m_health = 2;
                m_Sprite.spriteName = _spriteName = "jam_interruption_3";
                m_particle_kind = Effect_particle.PARTICLE_KIND.CHAIN_2;

                _block.m_isMoveing = false;
                break;
            case TOP_KIND.CHAIN_1:
                m_health = 1;
                _spriteName = "jam_interruption_3";
                // A one-health overlay starts on its "_1" damaged sprite but keeps the base name
                // for later updates.
                m_Sprite.spriteName = "jam_interruption_3_1";
                m_particle_kind = Effect_particle.PARTICLE_KIND.CHAIN_1;

                _block.m_isMoveing = false;
                break;
            case TOP_KIND.BUBBLE_2:
                m_health = 2;
                m_Sprite.spriteName = _spriteName = "jam_interruption_4";
                m_particle_kind = Effect_particle.PARTICLE_KIND.BUBBLE_2;
                break;
            case TOP_KIND.BUBBLE_1:
                m_health = 1;
                _spriteName = "jam_interruption_4";
                m_Sprite.spriteName = "jam_interruption_4_1";
                m_particle_kind = Effect_particle.PARTICLE_KIND.BUBBLE_1;
                break;
        }
        m_Sprite.MakePixelPerfect();

        return this;
    }

    /// <summary>
    /// Runs after every Update, so the overlay follows any move its block made this frame.
    /// </summary>
    void LateUpdate()
    {
        if (m_block != null)
        {
            transform.localPosition = m_block.localPosition;
        }
    }

    public void Call_Effect()
    {
        GameObject effect = Match3_Manager.I.m_Effect_Particle.Get(Match3_Manager.I.m_engine.m_ui_layer);

        effect.transform.localPosition = transform.localPosition;
        effect.GetComponent<Effect_particle>().OnStart(m_particle_kind);

        // Steps the particle kind down one enum value for the next hit, floored at the enum's zero
        // value.
        m_particle_kind = m_particle_kind - 1 > 0 ? m_particle_kind - 1 : 0;
        m_health = m_health - 1 > 0 ? m_health - 1 : 0;

        if (m_health != 0)
        {
            // For example, CHAIN_2 hit once has health 1 and shows "jam_interruption_3_1".
            m_Sprite.spriteName = _spriteName + "_" + m_health;
        }

        if (m_health <= 0)
        {
            // Lets the block move again before the overlay is destroyed.
            m_block.GetComponent<MatchPuzzle_block>().m_isMoveing = true;

            Destroy(gameObject);
        }

    }

    public void ChangeBlock(Transform _blockTransform, MatchPuzzle_block _block = null)
    {
        m_block = _blockTransform;

        if (_block != null)
        {
            // Chains keep the new block fixed, and bubbles let it move.
            _block.m_isMoveing = m_type == TOP_KIND.CHAIN_1 || m_type == TOP_KIND.CHAIN_2 ? false : true;
        }
    }
}
