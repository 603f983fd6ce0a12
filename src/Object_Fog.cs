/*
 * Makes a fog object wander: it drifts toward a random point near its starting position, picks a
 * new point on arrival, and repeats. Destroy starts its timed coroutine at most once per Init.
 */
using UnityEngine;
using System.Collections;

public class Object_Fog : MonoBehaviour
{
    protected bool isDestory;
    public Vector2 orignalPos = Vector2.zero;
    public float circleHalfWidth = 5;
    public float moveSpeed = 2;
    protected Vector2 targetMovePosition = Vector2.zero;

    public void Init(Vector2 pos)
    {
        // Setting the target to the start makes the first Update pick a random target straight
        // away.
        transform.localPosition = targetMovePosition = orignalPos = pos;
        isDestory = false;
    }

    void Update()
    {
        if (Vector2.Distance(transform.localPosition, targetMovePosition) < 0.001f)
            targetMovePosition = orignalPos + Random.insideUnitCircle * circleHalfWidth;
        else
            transform.localPosition = Vector2.MoveTowards(transform.localPosition, targetMovePosition, moveSpeed * Time.deltaTime);
    }

    public void Destroy(float time)
    {
        if (isDestory)
            return;
        isDestory = true;

        StartCoroutine(DestroyCloud(time));
    }

    IEnumerator DestroyCloud(float time)
    {
        float nowTime = 0f;

        while (nowTime < time)
        {
            nowTime += Time.deltaTime;
            yield return null;
        }
    }
}
