/*
 * Returns a particle effect to its pool once the particle system and its children stop being
 * alive, checking every half second from the moment the object is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Effect_AutoDestruct : MonoBehaviour
{
    public Pool_Manager m_Pool;

    private void OnEnable()
    {
        StartCoroutine(CheckisAlive());
    }

    IEnumerator CheckisAlive()
    {
        ParticleSystem _ps = GetComponent<ParticleSystem>();

        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            if (!_ps.IsAlive(true))
            {
                m_Pool.Push(gameObject);
            }
        }
    }
}
