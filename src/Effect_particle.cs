/*
 * Plays a short burst of sprite particles that fly outward and fall, shaped by a template picked
 * by kind. OnStart finds the template for the kind in Match3_Manager's particle list. It copies
 * each template sprite's local position, rotation and sprite name onto the matching entry of
 * m_List_Particle, then starts one Falling coroutine per sprite. Falling moves its particle along
 * a quadratic Bézier curve for half a second while spinning and fading it. It then pushes this
 * effect object back to the manager's pool and hides the particle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Effect_particle : MonoBehaviour
{
    public enum PARTICLE_KIND : int
    {
        VINE_1              = 0,
        VINE_2              = 1,
        VINE_3              = 2,
        VINE_4              = 3,
        STONE_1             = 4,
        STONE_2             = 5,
        STONE_3             = 6,
        CHAIN_1             = 7,
        CHAIN_2             = 8,
        BUBBLE_1            = 9,
        BUBBLE_2            = 10
    }

    public List<Transform> m_List_Particle;

    public void OnStart( PARTICLE_KIND _kind )
    {
        // BUBBLE_1 has no template of its own here and reuses BUBBLE_2's.
        if ( _kind == PARTICLE_KIND.BUBBLE_1 )
            _kind = PARTICLE_KIND.BUBBLE_2;

        UISprite[] _list_particle = Singleton<Match3_Manager>.I.m_List_Particle[ (int) _kind ].GetComponentsInChildren<UISprite>();

        // The loop runs over the template's sprites, so m_List_Particle needs at least that many
        // entries.
        for ( int i = 0; i < _list_particle.Length; i++ )
        {
            m_List_Particle[ i ].localPosition   = _list_particle[ i ].transform.localPosition;
            m_List_Particle[ i ].localRotation   = _list_particle[ i ].transform.localRotation;
            m_List_Particle[ i ].GetComponent<UISprite>().spriteName
                                                    = _list_particle[ i ].spriteName;
            StartCoroutine( Falling( m_List_Particle[ i ] ) );
        }
    }

    IEnumerator Falling( Transform _particle )
    {
        _particle.gameObject.SetActive( true );

        float timer = 0.0f;

        UISprite _sprite    = _particle.GetComponent<UISprite>();
        _sprite.alpha       = 1.0f;
        // _LR is +1 or -1 (Mathf.Sign gives +1 for 0). It mirrors the end point to the particle's
        // side and sets which way it spins.
        float _LR           = Mathf.Sign( _particle.localPosition.x );

        Vector3 _startPos   = _particle.localPosition;
        Vector3 _endPos     = new Vector3( Random.Range ( _startPos.x + 20, 80 ) * _LR, Random.Range( _startPos.y - 100, -200 ) );
        Vector3 _middlePos  = new Vector3( Random.Range ( _startPos.x, _endPos.x ), Random.Range( _startPos.y - 20, 80 ) ); 
        
        float _x = 0.0f,
              _t = 0.0f;

        while ( timer < 0.5f )
        {
            // These are de Casteljau steps: two lerps along the control legs, then a lerp between
            // them, give the quadratic Bézier point at _t.
            Vector3 _p1 = Vector3.Lerp( _startPos, _middlePos, _t );
            Vector3 _p2 = Vector3.Lerp( _middlePos, _endPos, _t );
            Vector3 _p3 = Vector3.Lerp( _p1, _p2, _t );

            _particle.localPosition = _p3;

            _x += 2.0f * Time.deltaTime;
            // _x grows by 2 per second, so _t = _x² reaches 1 at 0.5 s and the motion starts slow
            // and speeds up. The new _t is applied on the next frame.
            _t = Mathf.Pow( _x, 2.0f );
            // Rotates 1 degree per frame away from the side the particle started on.
            _particle.localEulerAngles = new Vector3( 0,0, _particle.localEulerAngles.z - _LR );

            // After 0.3 s the sprite fades at 5 per second, so the remaining 0.2 s takes alpha
            // from 1 to about 0.
            if ( timer > 0.3f )
                _sprite.alpha   -= 5.0f * Time.deltaTime;

            timer += Time.deltaTime;
            yield return null;
        }

        // Runs at the end of each particle's coroutine and hands the whole effect object to the
        // manager's pool.
        Singleton<Match3_Manager>.I.m_Effect_Particle.Push( gameObject );
        _particle.gameObject.SetActive( false );
    }
}
