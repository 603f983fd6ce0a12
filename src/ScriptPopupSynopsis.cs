/*
 * Plays a timed intro sequence of fades, moving and scaling images and narration lines, then fades
 * out and destroys itself. Update waits for the fade tween started in Start to reach full value
 * before it launches PlaySynopsis, then sets READY_TOUCH so a back press can end the sequence
 * early. Close is reached either way. It fades the tween in, hides the content, fades the tween
 * out and calls Closed, which destroys the object and invokes the callback. The state field keeps
 * Close from running twice.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

public class ScriptPopupSynopsis : MonoBehaviour 
{
	public enum UI_STATE
	{
		CREATED = 0,
		READY_TOUCH = 1,
		CLOSE_ANI = 2,
		CLOSED = 3,
	}
	public UI_STATE m_UI_SATATE;

	public TweenAlpha padeObj;
	
	public GameObject objParent;

	public UISprite sight;
	public UISprite synopsisNormalImg;
	public UISprite synopsisGrayImg;
	public UILabel narrationText;

	public Action callback;

	private void Start()
	{
		// Paired with the SetViewStateRef(true) call in OnDestroy, so this change is undone
		// whenever the object is destroyed.
		G.Ads.BannerAd.SetViewStateRef(false, BannerAdPositionType.Default);

		objParent.SetActive(false);
		// Playing forward and then resetting restarts the tween from its beginning. Update waits
		// for its value to pass 0.99 before the sequence begins.
		padeObj.PlayForward();
		padeObj.ResetToBeginning();

	}

	IEnumerator PlaySynopsis()
	{
		objParent.SetActive(true);

		// Reversing drives the value back toward 0. The loop below waits for it to fall under 0.01
		// before the first narration line.
		padeObj.PlayReverse();
		padeObj.ResetToBeginning();

		SoundManager.PlayBGM (new System.Collections.Generic.List<string>(){ "bgm_intro"} );


		// A sec of -1 makes a helper finish on its first frame. nowTime exceeds -1 at once and is
		// clamped to -1, and -1 / -1 gives t = 1, so the end value is set immediately.
		StartCoroutine(ObjectResizeSmooth(sight, Vector2.zero, new Vector2(720, 1280), -1f));

		StartCoroutine(ObjectMoveSmooth(synopsisNormalImg.transform, new Vector2(130,-95), new Vector2(110,-95), 5f));
		StartCoroutine(ObjectScaleSmooth(synopsisNormalImg.transform, Vector2.zero, Vector2.one * 1.25f, -1f));

		StartCoroutine(ObjectMoveSmooth(synopsisGrayImg.transform, new Vector2(130,-95), new Vector2(110,-95), 5f));
		StartCoroutine(ObjectScaleSmooth(synopsisGrayImg.transform, Vector2.zero, Vector2.one * 1.25f, -1f));

		StartCoroutine(SetTextSmooth(string.Empty, false, -1f));

		while( padeObj.value > 0.01f )
		{
			yield return null;
		}

		yield return new WaitForSeconds(1f);

		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("평화롭고 아름다운 행성들의 나라\r\n'플래닛 코스모스'"), true, 2f));
		yield return new WaitForSeconds(3f);
		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("평화롭고 아름다운 행성들의 나라\r\n'플래닛 코스모스'"), false, 2f));
		yield return new WaitForSeconds(2f);

		// Not awaited, so the five-second fade to the gray image overlaps the next narration line.
		StartCoroutine(SpriteGrayScaleSmooth(true, 5f));

		// A 999-second duration keeps these shakes running until the StopCoroutine calls below.
		// Each shake jitters around the position saved when it started.
		Coroutine shake1 = StartCoroutine(ObjectShake(synopsisNormalImg.transform, 2f, 999f));
		Coroutine shake2 = StartCoroutine(ObjectShake(synopsisGrayImg.transform, 2f, 999f));

		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("그러던 어느 날 갑자기 어둠이 찾아왔고\r\n메마른 땅이 되고 말았지요"), true, 2f));
		yield return new WaitForSeconds(3f);
		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("그러던 어느 날 갑자기 어둠이 찾아왔고\r\n메마른 땅이 되고 말았지요"), false, 2f));
		yield return new WaitForSeconds(1f);

		yield return StartCoroutine(ObjectResizeSmooth(sight, new Vector2(720, 1280), Vector2.zero, 3f));

		yield return new WaitForSeconds(1.5f);

		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("그리고 오랜 시간이 지나 …"), true, 2f));
		yield return new WaitForSeconds(3f);
		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("그리고 오랜 시간이 지나 …"), false, 2f));
		yield return new WaitForSeconds(2f);

		StopCoroutine(shake1);
		StopCoroutine(shake2);

		StartCoroutine(ObjectMoveSmooth(synopsisNormalImg.transform, Vector2.zero, new Vector2(0, -20f), -1f));
		StartCoroutine(ObjectScaleSmooth(synopsisNormalImg.transform, Vector2.one, Vector2.one * 0.95f, -1f));

		StartCoroutine(ObjectMoveSmooth(synopsisGrayImg.transform, Vector2.zero, new Vector2(0, -20f), -1f));
		StartCoroutine(ObjectScaleSmooth(synopsisGrayImg.transform, Vector2.one, Vector2.one * 0.95f, -1f));

		yield return StartCoroutine(ObjectResizeSmooth(sight, Vector2.zero, new Vector2(720, 1280), 3.5f));

		yield return new WaitForSeconds(2f);

		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("한 소녀가 '플래닛 코스모스'를 방문하고"), true, 2f));
		yield return new WaitForSeconds(3f);
		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("한 소녀가 '플래닛 코스모스'를 방문하고"), false, 2f));
		yield return new WaitForSeconds(1f);


		StartCoroutine(ObjectMoveSmooth(synopsisNormalImg.transform, new Vector2(0, -20f), new Vector2(-40,0), 2.5f));
		StartCoroutine(ObjectScaleSmooth(synopsisNormalImg.transform, Vector2.one * 0.95f, Vector2.one * 1.1f, 2.5f));

		StartCoroutine(ObjectMoveSmooth(synopsisGrayImg.transform, new Vector2(0, -20f), new Vector2(-40,0), 2.5f));
		StartCoroutine(ObjectScaleSmooth(synopsisGrayImg.transform, Vector2.one * 0.95f, Vector2.one * 1.1f, 2.5f));

		yield return new WaitForSeconds(3f);

		yield return StartCoroutine(SpriteGrayScaleSmooth(false, 3f));

		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("어둠이 걷히기 시작했습니다."), true, 2f));
		yield return new WaitForSeconds(3f);
		yield return StartCoroutine(SetTextSmooth(STM.I.Trans("어둠이 걷히기 시작했습니다."), false, 2f));
		yield return new WaitForSeconds(1f);

		// Does nothing if a back press already closed the popup, because Close only proceeds from
		// READY_TOUCH.
		Close();
	}

	/// <summary>
	/// Sets the text first, then fades the label alpha over sec seconds: from 0 to 1 when isShow is
	/// true, otherwise from 1 to 0. With sec 2, a frame at nowTime 0.5 gives alpha 0.25 when
	/// showing.
	/// </summary>
	IEnumerator SetTextSmooth(string str, bool isShow, float sec)
	{
		narrationText.text = str;
		
		float nowTime = 0f;
		bool loopBreak = false;
		
		while (!loopBreak) 
		{
			nowTime += Time.deltaTime;
			if (nowTime > sec) 
			{
				nowTime = sec;
				loopBreak = true;
			}

			narrationText.alpha = ( isShow ? Mathf.Lerp(0, 1, nowTime / sec) : Mathf.Lerp(1, 0, nowTime / sec) );
			
			yield return null;
		}
	}

	IEnumerator ObjectResizeSmooth(UIWidget targetObj, Vector2 from, Vector2 to, float sec)
	{
		float nowTime = 0f;
		bool loopBreak = false;
		
		while (!loopBreak) 
		{
			nowTime += Time.deltaTime;
			if (nowTime > sec) 
			{
				nowTime = sec;
				loopBreak = true;
			}

			Vector2 lerpVal = Vector2.Lerp(from, to, nowTime / sec);
			targetObj.width = (int)lerpVal.x;
			targetObj.height = (int)lerpVal.y;

			yield return null;
		}

	}

	IEnumerator ObjectShake(Transform targetObj, float force, float sec)
	{
		// Each frame sets a random offset from this saved position rather than adding to the last
		// one, so the shake does not drift. z becomes 0 through the Vector2 conversion.
		Vector3 currentPosition = targetObj.localPosition;

		float nowTime = 0f;
		bool loopBreak = false;
		while (!loopBreak) 
		{
			nowTime += Time.deltaTime;
			if (nowTime > sec) 
			{
				nowTime = sec;
				loopBreak = true;
			}

			targetObj.localPosition = (Vector2)currentPosition +  UnityEngine.Random.insideUnitCircle * force;
			
			yield return null;
		}
	}

	IEnumerator ObjectMoveSmooth(Transform targetObj, Vector2 from, Vector2 to, float sec)
	{
		float nowTime = 0f;
		bool loopBreak = false;
		
		while (!loopBreak) 
		{
			nowTime += Time.deltaTime;
			if (nowTime > sec) 
			{
				nowTime = sec;
				loopBreak = true;
			}

			targetObj.localPosition = Vector2.Lerp(from, to, nowTime / sec);
			
			yield return null;
		}
	}

	IEnumerator ObjectScaleSmooth(Transform targetObj, Vector2 from, Vector2 to, float sec)
	{
		float nowTime = 0f;
		bool loopBreak = false;
		
		while (!loopBreak) 
		{
			nowTime += Time.deltaTime;
			if (nowTime > sec) 
			{
				nowTime = sec;
				loopBreak = true;
			}
			
			targetObj.localScale = Vector2.Lerp(from, to, nowTime / sec);
			
			yield return null;
		}
	}

	IEnumerator SpriteGrayScaleSmooth(bool isToGray, float sec)
	{
		// Both images are activated so the gray one shows through while the normal image's alpha
		// changes. Only that alpha is animated.
		synopsisNormalImg.gameObject.SetActive (true);
		synopsisGrayImg.gameObject.SetActive (true);

		float nowTime = 0f;
		bool loopBreak = false;
		
		while (!loopBreak) 
		{
			nowTime += Time.deltaTime;
			if (nowTime > sec) 
			{
				nowTime = sec;
				loopBreak = true;
			}
			
			synopsisNormalImg.alpha = ( isToGray ? Mathf.Lerp(1, 0, nowTime / sec) : Mathf.Lerp(0, 1, nowTime / sec) );
			
			yield return null;
		}

		// Afterwards only the image that ends fully visible stays active.
		if (isToGray) synopsisNormalImg.gameObject.SetActive (false);
		else synopsisGrayImg.gameObject.SetActive (false);
	}


	void Update()
	{
		if( m_UI_SATATE == UI_STATE.CREATED )
		{
			// Runs once, because the state change below stops this check from starting
			// PlaySynopsis again.
			if( padeObj.value > 0.99f )
			{
				StartCoroutine( PlaySynopsis() );
				m_UI_SATATE = UI_STATE.READY_TOUCH;
			}
		}

		if (UI_STATE.READY_TOUCH == m_UI_SATATE)
		{
			// Back is only honoured in READY_TOUCH, so it has no effect before the sequence starts
			// or during closing.
			if (STM.I.Is_PRESS_BACK(this))
			{
				Close();
			}
		}
	}

	public void Close()
	{
		if( m_UI_SATATE != UI_STATE.READY_TOUCH )
		{
			return;
		}
		
		m_UI_SATATE = UI_STATE.CLOSE_ANI;
		if (SoundManager.IsPlayingSound ("bgm_intro")) {
			StartCoroutine(SoundManager.SmoothStopBGM(new System.Collections.Generic.List<string>(){ "bgm_intro"} ));
		}

		StartCoroutine(CloseTween());
	}

	/// <summary>
	/// Fades the tween up to cover the content, hides objParent while it is covered, then fades
	/// back down before calling Closed. PlaySynopsis may still be running during this, and it ends
	/// when the object is destroyed.
	/// </summary>
	IEnumerator CloseTween()
	{
		padeObj.PlayForward();
		padeObj.ResetToBeginning();
		
		while( padeObj.value < 0.99f )
		{
			yield return null;
		}

		objParent.SetActive(false);
		
		padeObj.PlayReverse();
		padeObj.ResetToBeginning();

		while( padeObj.value > 0.01f )
		{
			yield return null;
		}

		Closed();
	}
	
	public void Closed()
	{
		m_UI_SATATE = UI_STATE.CLOSED;
		// Destroy takes effect at the end of the frame, so the callback below still runs while the
		// object exists.
		Destroy(gameObject);

		if (callback != null) {
			callback.Invoke();
		}
	}

	void OnDestroy()
	{
		G.Ads.BannerAd.SetViewStateRef(true, BannerAdPositionType.Default);
	}
}
