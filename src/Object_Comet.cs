/*
 * Holds a Spine animation, a countdown field and a 20-second default wait.
 */
using Spine.Unity;
using UnityEngine;

public class Object_Comet : MonoBehaviour
{
    protected SkeletonAnimation cometSpine;
    protected float timeLeft;

    public float waitTime = 20f;
}
