/*
 * Animates an object along a curved path from one point to another over a given time, then hides
 * its sprite and shows its first child. The coroutine ends half a second after arrival, so a
 * caller yielding on it also waits.
 */
using System.Collections;
using UnityEngine;

public class Object_FlyingHeart : MonoBehaviour
{
    public IEnumerator FlyHeart(Vector2 from, Vector2 to, float sec)
    {
        // The control point is the midpoint of from-to pushed 200 units perpendicular to it,
        // bending the path into an arc.
        Vector2 center = (from + to) * 0.5f;
        center += (Vector2)transform.TransformPoint(Quaternion.Euler(0f, 0, -90 + Mathf.Atan2(from.y - to.y, from.x - to.x) * Mathf.Rad2Deg) * (Vector3.right * 200));

        float nowTime = 0;
        while (nowTime < sec)
        {
            nowTime += Time.deltaTime;

            transform.position = BezierCurve(nowTime / sec, from, center, to);
            yield return null;
        }

        transform.position = to;
        GetComponent<UISprite>().enabled = false;
        transform.GetChild(0).gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);
    }

    protected Vector3 BezierCurve(float t, Vector2 p0, Vector2 p1)
    {
        return (1 - t) * p0 + t * p1;
    }

    /// <summary>
    /// A quadratic Bezier built from two linear blends; at t 0.5 it is a quarter of each end plus
    /// half the control point.
    /// </summary>
    protected Vector3 BezierCurve(float t, Vector2 p0, Vector2 p1, Vector2 p2)
    {
        var A = BezierCurve(t, p0, p1);
        var B = BezierCurve(t, p1, p2);
        return BezierCurve(t, A, B);
    }
}
