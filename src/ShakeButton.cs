using UnityEngine;

/// <summary>
/// Replays scale and rotation tweens every waitTime seconds after an initial delayTime. This pauses
/// while the target button is disabled.
/// </summary>
public class ShakeButton : MonoBehaviour 
{
	public TweenScale tweenScale;
	public TweenRotation tweenRot;
	public UIButton tweenTargetBtn;

	/// <summary>
	/// 다시 실행 대기시간
	/// </summary>
	public float waitTime;

	/// <summary>
	/// 떨림 실행 전 대기시간
	/// </summary>
	public float delayTime;

	/// <summary>
	/// 현재 대기시간
	/// </summary>
	protected float nowWaitTime;

	
	// Use this for initialization
	void Start () 
	{
		if( null == tweenScale )
		{
			tweenScale = GetComponent<TweenScale>();
		}
		if( null == tweenRot )
		{
			tweenRot = GetComponent<TweenRotation>();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (null != tweenTargetBtn && !tweenTargetBtn.enabled)
			return;

		// delayTime counts down only once. After it reaches zero, only nowWaitTime gates each
		// shake.
		if( delayTime > 0.0f )
		{
			delayTime -= Time.deltaTime;
			return;
		}

		if( nowWaitTime > 0.0f )
		{
			nowWaitTime -= Time.deltaTime;
			return;
		}

		if( null != tweenScale )
		{
			tweenScale.ResetToBeginning();
			tweenScale.PlayForward();
		}
		
		if( null != tweenRot )
		{
			tweenRot.ResetToBeginning();
			tweenRot.PlayForward();
		}

		nowWaitTime = waitTime;
	}

	/// <summary>
	/// Disabling the component stops Update. ShopItemButton re-enables it when a free item becomes
	/// available.
	/// </summary>
	public void Stop()
	{
		nowWaitTime = 0.0f;
		enabled = false;
	}
}
