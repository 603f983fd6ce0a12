/*
 * Plays a transition overlay. Init picks an in or out sprite animation by publisher type and runs
 * the centre widget's scale and alpha tweens forward for out and in reverse for in. Each Update
 * copies the widget's alpha into the Spine skeleton. Once the sprite animation reports paused,
 * Update either loads m_moveScene after the native ad has stopped loading, or destroys the object
 * if endDestroy is set. Start calls BannerAd.SetViewStateRef with false, and OnDestroy calls it
 * with true.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScriptPopupEyeCatch : MonoBehaviour
{
    public GameObject m_sprite;
    public GameObject m_frame_back;
    private string m_moveScene;

    public UIWidget m_centerWidget;

    public Spine.Unity.SkeletonAnimation runSpine;

    protected bool isPause;

    // startgame 에서만 쓰임
    protected bool endDestroy = true;

    void OnDestroy()
    {
		G.Ads.BannerAd.SetViewStateRef (true);
    }

    private void Start()
    {
		G.Ads.BannerAd.SetViewStateRef (false);
        GetComponent<UIPlayTween>().Play(true);
    }

    void Update()
    {
        // The alpha is copied before the pause check, so the skeleton keeps following the widget
        // while the overlay is paused.
        runSpine.skeleton.a = m_centerWidget.alpha;
        
        if (isPause)
        {
            return;
        }

        // The sprite's m_isPause marks the end of its animation here. SetPause sets the same flag,
        // which is why isPause is checked first.
        if (m_sprite.GetComponent<AF_SPRITE_ANI>().m_isPause)
        {
            if (string.IsNullOrEmpty(m_moveScene) == false)
            {
                // The scene load is rechecked every frame and waits until no native ad is loading.
                if (G.Ads.FbNativeAd.IsLoading == false)
                {
                    SceneManager.LoadScene(m_moveScene);
                }
            }
            else
            {
                // When endDestroy is false and no scene is set, the overlay stays on screen after
                // the animation ends.
                if (endDestroy)
                {
                    Destroy(this.gameObject);
                }
            }
        }
    }

    public void Init(bool _isOut, string _moveScene = null)
    {
        switch (G.BuildSettings.PublisherType)
        {
            case PublisherType.Goodgames:
                m_sprite.GetComponent<AF_SPRITE_ANI>().SetAnimation(_isOut ? (int)SPRITE_ID.IN_OUT_STAR_OUT : (int)SPRITE_ID.IN_OUT_STAR_IN);
                break;
            case PublisherType.Digitalfrog:
            case PublisherType.Gamegate:
            case PublisherType.Linevungle:
            default:
                m_sprite.GetComponent<AF_SPRITE_ANI>().SetAnimation(_isOut ? (int)SPRITE_ID.IN_OUT_ATTACK_OUT : (int)SPRITE_ID.IN_OUT_ATTACK_IN);
                break;
        }

        // The back frame is shown only for the in transition.
        m_frame_back.SetActive(_isOut == false);
		if (_isOut) 
		{
			m_centerWidget.GetComponent<TweenScale> ().PlayForward ();
			m_centerWidget.GetComponent<TweenAlpha> ().PlayForward ();
		}
		else 
		{
			m_centerWidget.GetComponent<TweenScale> ().PlayReverse ();
			m_centerWidget.GetComponent<TweenAlpha> ().PlayReverse ();
		}
        // The reset runs after the direction is chosen, so each tween restarts from its start
        // point for that direction.
        m_centerWidget.GetComponent<TweenScale>().ResetToBeginning();
        m_centerWidget.GetComponent<TweenAlpha>().ResetToBeginning();

        m_moveScene = _moveScene;
    }

    public void SetPause(bool to)
    {
        isPause = to;
        m_sprite.GetComponent<AF_SPRITE_ANI>().m_isPause = to;
        // Pausing also disables both tweens, so the fade and scale freeze along with the sprite.
        m_centerWidget.GetComponent<TweenScale>().enabled = !to;
        m_centerWidget.GetComponent<TweenAlpha>().enabled = !to;
    }

    public void SetEndDestroy(bool to)
    {
        endDestroy = to;
    }
}
