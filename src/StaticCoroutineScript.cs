/*
 * Runs a given coroutine to the end on its own object, then destroys that object immediately.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StaticCoroutineScript : MonoBehaviour
{
    public IEnumerator DestroyStaticCoroutine(IEnumerator _coroutine)
    {
        yield return StartCoroutine(_coroutine);
        DestroyImmediate(gameObject);
    }
}
