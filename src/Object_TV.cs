/*
 * Runs two features on one object: a TV sprite that slides across the screen at a random height
 * and repeats after a delay, and a scrolling offer-wall banner list. About one second after start,
 * Update launches Check_List. It compares a server version with a saved one, downloads and saves
 * the list when they differ, then rebuilds one row per entry in random order and loads each
 * poster. Every m_stopTime unscaled seconds, Update eases the table left by one row, and Swipe
 * snaps it back while rotating row positions, so the list cycles. Image callbacks only set
 * m_tableRepaint, and Update does the relayout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Object_TV : MonoBehaviour, MonoBehaviour_Event
{
    public bool isShow { get; private set; }

    public GameObject tvObj;

    protected float minYPos;
    protected float maxYPos;
    protected float waitTime;

    /// <summary>
    /// The running fade coroutine, kept so SetShow can stop it before starting another; ShowSmooth
    /// clears it when the fade ends.
    /// </summary>
    private Coroutine smoothTween;

    /// <summary>
    /// Seconds of scaled time Update waits before starting Check_List; it is set to -1 afterwards
    /// so the list load starts only once.
    /// </summary>
    private float initWaitTime = 1f;

    public GameObject m_item_panel;
    public GameObject m_item_table;
    public GameObject m_item_rowObj;
    /// <summary>
    /// Maps a row key such as "Item_0" to its product id; Click_URL looks it up by the clicked
    /// row's name.
    /// </summary>
    private Dictionary<string, string> m_dicProduct = new Dictionary<string,string>();
    /// <summary>
    /// Every row by key, including the template row under its own name, so the template is also
    /// moved by Swipe's rotation.
    /// </summary>
    private Dictionary<string, GameObject> m_dicRow = new Dictionary<string, GameObject>();

    public enum AD_TYPE { LONG, ICON, ICON_ANI };
    public AD_TYPE m_AD_TYPE = AD_TYPE.ICON_ANI;
    public float m_stopTime = 4f;
    private float nowWaitTime;

    private bool m_tableRepaint;
    /// <summary>
    /// Remaining pause in unscaled seconds, set by Press_URL; it starts negative, so nothing is
    /// paused at first.
    /// </summary>
    private float m_scrollStopTime = -10f;
    /// <summary>
    /// Unscaled seconds since the last scroll step. Check_List sets it to m_stopTime when loading
    /// ends, so it passes m_stopTime one frame later and the first scroll starts almost at once.
    /// </summary>
    private float m_dtNext = -5f;
    private int m_moveTarget, m_moveOrigin;
    private bool m_doScroll = false;
    private GameObject m_item_Fst;
    private UITexture _texture;
    /// <summary>
    /// Height divided by width of the front poster, which is the UV width of one frame in a
    /// horizontal strip; 1 means a single square frame.
    /// </summary>
    private float _f_w = 1f;

    /// <summary>
    /// Stores the height range and delay that SetTween and WaitForNextPass read, starts the first
    /// pass and prepares the ad panel.
    /// </summary>
    public void InitTV(float minY, float maxY, float _waitTime)
    {
        minYPos = minY;
        maxYPos = maxY;
        waitTime = _waitTime;

        SetTween();

        TVInit();
    }

    public void SetTween()
    {
        // The pass runs from 1.1 view widths right to the same distance left; a 1280-wide view
        // gives x from 1408 to -1408, at one random y between minYPos and maxYPos.
        Vector2 v_screen = NGUITools.FindInParents<UIPanel>(gameObject).GetViewSize();
        Vector2 target = new Vector2(v_screen.x * 1.1f, UnityEngine.Random.Range(minYPos, maxYPos));


        TweenPosition tween = GetComponent<TweenPosition>();
        tween.from = target;
        target.x *= -1;
        tween.to = target;

        // Playing forward and then resetting to the beginning makes each pass start from the right
        // edge, even after a previous pass has ended on the left.
        tween.PlayForward();
        tween.ResetToBeginning();
    }

    public void OnMoveFinish()
    {
        StartCoroutine(WaitForNextPass());
    }

    /// <summary>
    /// Waits waitTime seconds, then starts a new pass with a fresh random height.
    /// </summary>
    IEnumerator WaitForNextPass()
    {
        yield return new WaitForSeconds(waitTime);

        SetTween();
    }

    #region AD TV

    public void SetShow(bool to)
    {
        // A coroutine cannot be started on an inactive object, so the call is ignored and isShow
        // keeps its old value.
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }

        // Stopping the old fade keeps two fades from writing alpha at once.
        if (smoothTween != null)
        {
            StopCoroutine(smoothTween);
        }
        isShow = to;
        smoothTween = StartCoroutine(ShowSmooth(to));
    }

    IEnumerator ShowSmooth(bool isShow)
    {
        UISprite tv = tvObj.GetComponent<UISprite>();

        float nowValue = isShow ? 0f : 1f;
        float maxValue = isShow ? 1f : 0f;

        float tweenTime = 0.33f;
        float nowTime = 0f;

        while (nowTime < tweenTime)
        {
            nowTime += Time.deltaTime;

            // Lerp clamps its factor, so the last step lands exactly on 0 or 1 after about 0.33
            // seconds.
            tv.alpha = Mathf.Lerp(nowValue, maxValue, nowTime / tweenTime);

            yield return null;
        }

        smoothTween = null;
    }

    #endregion

    protected void TVInit()
    {
        // One depth above the enclosing panel, so the list draws over it.
        m_item_panel.GetComponent<UIPanel>().depth = NGUITools.FindInParents<UIPanel>(gameObject).depth + 1;

        // On devices under 800 MB outside the Windows editor, ICON_ANI falls back to ICON, which
        // loads a still icon instead of an animation strip.
        int _mem = SystemInfo.systemMemorySize;
        if (Application.platform != RuntimePlatform.WindowsEditor && _mem < 800 && m_AD_TYPE == AD_TYPE.ICON_ANI) {
            m_AD_TYPE = AD_TYPE.ICON;
        }

        // The template is registered and hidden until Check_List knows whether any entries exist.
        m_dicRow.Add(m_item_rowObj.name, m_item_rowObj);
        m_item_rowObj.SetActive(false);
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
    }

    /// <summary>
    /// Snaps the table back to m_moveOrigin and, unless _onlyFind is set, moves each row into the
    /// previous key's position, then picks the front row to animate.
    /// </summary>
    private void Swipe(bool _onlyFind = false)
    {
        m_doScroll = false;
        m_dtNext = 0;
        m_item_table.transform.localPosition = new Vector3(m_moveOrigin, 0, 0);

        Vector3 _vec = new Vector3();
        var keys = m_dicRow.Keys.ToList();


        if (!_onlyFind)
        {
            // With keys A, B, C at pA, pB, pC: C takes pB, B takes pA, and A wraps around to pC,
            // which was saved in _vec.
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                if (i == keys.Count - 1)
                {
                    _vec = m_dicRow[keys[i]].transform.localPosition;
                }
                m_dicRow[keys[i]].transform.localPosition =
                    i == 0 ? _vec : m_dicRow[keys[i - 1]].transform.localPosition;
            }

            // The old front row's strip goes back to its first frame before a new front row is
            // chosen.
            if (m_item_Fst != null && m_AD_TYPE == AD_TYPE.ICON_ANI)
            {
                _texture = m_item_Fst.transform.Find("poster").gameObject.GetComponent<UITexture>();
                if (_texture.mainTexture != null)
                {
                    _f_w = ((float)_texture.mainTexture.height / (float)_texture.mainTexture.width);
                    _texture.uvRect = new Rect(0, 0, _f_w, 1f);
                }
            }

        }

        m_item_Fst = null;

        for (int i = keys.Count - 1; i >= 0; i--)
        {
            // Picks the row whose position plus the table offset is nearest the parent origin;
            // _texture ends up pointing at that row's poster.
            if (m_item_Fst == null || (m_item_Fst.transform.localPosition + m_item_table.transform.localPosition).sqrMagnitude > (m_dicRow[keys[i]].transform.localPosition + m_item_table.transform.localPosition).sqrMagnitude)
            {
                m_item_Fst = m_dicRow[keys[i]];

                _texture = m_item_Fst.transform.Find("poster").gameObject.GetComponent<UITexture>();
                if (_texture.mainTexture == null)
                {
                    continue;
                }
                _f_w = ((float)_texture.mainTexture.height / (float)_texture.mainTexture.width);
            }
        }

    }

    void Update()
    {
        // Scaled time is counted until one second has passed, then the list load starts.
        if (initWaitTime > 0f)
        {
            if (initWaitTime > nowWaitTime)
            {
                nowWaitTime += Time.deltaTime;
            }
            else
            {
                initWaitTime = -1;
                StartCoroutine(Check_List());
            }
        }

        // After a press, scrolling and animation pause for m_scrollStopTime seconds of unscaled
        // time.
        if (m_scrollStopTime > 0)
        {
            m_scrollStopTime -= Time.unscaledDeltaTime;
            // During the pause the early return also holds back any pending relayout.
            return;
        }

        // Starts a scroll step once the list has rows and more than m_stopTime seconds have passed
        // since the last step.
        if ( !m_doScroll && m_dicRow.Count > 0 && m_dtNext > m_stopTime)
        {
            m_doScroll = true;

            int _width = m_item_rowObj.GetComponent<UISprite>().width;
            int _space = (int)m_item_table.GetComponent<UITable>().padding.x;
            m_moveOrigin = -38;
            // With a 200-wide row sprite and 10 padding, the target is -38 - 220 = -258.
            m_moveTarget = m_moveOrigin - (_width + 2 * _space);
        }
        else
        {
            if (m_doScroll)
            {
                // Each frame covers a tenth of the remaining distance, so the ease slows near the
                // target and depends on frame rate.
                m_item_table.transform.localPosition += (new Vector3(m_moveTarget, 0, 0) - m_item_table.transform.localPosition) / 10;
                // Centering is turned off while scrolling so it does not pull the table back.
                m_item_table.GetComponent<UICenterOnChild>().enabled = false;
                // A squared distance under 0.1, about 0.32 units, counts as arrived; Swipe then
                // resets m_dtNext to 0.
                if ((m_item_table.transform.localPosition.x - m_moveTarget) * (m_item_table.transform.localPosition.x - m_moveTarget) < 0.1f)
                {
                    Swipe();
                }
            }

            m_dtNext += Time.unscaledDeltaTime;

            if (m_item_Fst != null && m_AD_TYPE == AD_TYPE.ICON_ANI)
            {
                // A ratio of 1 means only one frame, so the front row is cleared and not animated.
                if (_f_w == 1f)
                {
                    m_item_Fst = null;
                }
                else
                {
                    // The frame index advances every 0.1 seconds. With _f_w 0.1 and m_dtNext 0.35,
                    // the index is 3 and x is 0.3, and x wraps through ten frames.
                    _texture.uvRect = new Rect(_f_w * (int)(m_dtNext / 0.1f) % 1f, 0, _f_w, 1f);
                }
            }
        }

        // Several image loads in one frame cause one relayout.
        if (m_tableRepaint)
        {
            m_tableRepaint = false;
            m_item_table.GetComponent<UITable>().Reposition();
            m_item_panel.GetComponent<UIScrollView>().ResetPosition();
        }
    }

    /// <summary>
    /// Without a connection it rebuilds from the saved list. Otherwise it fetches the server
    /// version and downloads the list only when that version differs from the saved one.
    /// </summary>
    IEnumerator Check_List()
    {
        bool _is_new = false;
        if (!Net_ST.I.IsConnect())
        {
            if (Debug.isDebugBuild)
            {
                STM.I.ShowToast("[오프라인] 기존의 리스트 불러오기", string.Empty);
            }

        }
        else
        {
            var _result = new Net_ST.QueueObj();
            var _sander = new ScriptNet();

            Net_ST.I.OfferWall_ver(_sander);
            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));
            _result.m_msg_receive.NextToken();
            // The first token of the reply is skipped and the second is taken as the version.
            string _ver_new = _result.m_msg_receive.NextToken();
            string _ver_old = Net_ST.I.LOADTEXT("OFFERWALL_VER", string.Empty);
            _is_new = (_ver_old != _ver_new);

            if (_is_new)
            {

                string _storeType = string.Empty;

                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        _storeType = "google";
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        _storeType = "apple";
                        break;
                    default:
                        _storeType = string.Empty;
                        break;
                }
				_storeType = "google";

                Net_ST.I.OfferWall_list(_sander, _storeType);
                yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result));
                // On a failed list request, the saved version and list stay as they were, and the
                // rows are not rebuilt.
                if (_result.IsError != IS_ERROR.OK)
                {
                    Debug.LogError("네트워크 에러 Check_List_0: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
                    STM.I.Default_Event(this, transform, _result.m_netType, _result.m_msg_receive);
                    yield break;
                }
                _result.m_msg_receive.NextToken();
                // The version is saved only after a successful list download, so a failed download
                // is tried again on the next check.
                Net_ST.I.SAVETEXT("OFFERWALL_VER", _ver_new);
                Net_ST.I.SAVETEXT("OFFERWALL_LIST", _result.m_msg_receive.GetText());
            }
        }

        MSG_paser _msg = new MSG_paser(Net_ST.I.LOADTEXT("OFFERWALL_LIST", string.Empty), 0);
        int _max = 0;

        try
        {
            // The first token is the entry count; if it does not parse, the count stays 0, which
            // hides the template and creates no rows.
            _max = int.Parse(_msg.NextToken());
        }
        catch
        {
        }

        // Every clone is destroyed and the template kept, so a rebuild starts from just the
        // template.
        m_dicProduct.Clear();
        foreach (GameObject _row in m_dicRow.Values)
        {
            if (_row != m_item_rowObj)
            {
                Destroy(_row);
            }
        }
        m_dicRow.Clear();

        m_dicRow.Add(m_item_rowObj.name, m_item_rowObj);
        // Clones copy the template's active state, and each is hidden again below until its image
        // arrives.
        m_item_rowObj.SetActive(_max > 0);

        List<int> _shuffleIndex = new List<int>(_max);
        Dictionary<int, string> _dicShuffle = new Dictionary<int, string>();
        for (int i = 0; i < _max; i++)
        {
            _shuffleIndex.Add(i);
        }
        // Each entry takes five tokens: the second is the id and the fourth the icon URL.
        for (int i = 0; i < _max; i++)
        {
            _msg.NextToken();
            string _id = _msg.NextToken();
            _msg.NextToken();
            string _icon = _msg.NextToken();
            _msg.NextToken();
            // Each entry draws a distinct unused slot, so _dicShuffle holds a random permutation
            // of indices 0 to _max-1.
            int j = _shuffleIndex[UnityEngine.Random.Range(0, _shuffleIndex.Count)];
            _shuffleIndex.Remove(j);
            _dicShuffle.Add(j, _id + "`" + _icon);
        }

        for (int i = 0; i < _max; i++)
        {
            // Id and icon were joined with a backtick, so index 0 is the id and index 1 the icon.
            string _id = _dicShuffle[i].Split(new char[] { '`' })[0];
            string _icon = _dicShuffle[i].Split(new char[] { '`' })[1];
            string _key = "Item_" + i;

            if (!m_dicRow.ContainsKey(_key))
            {
                var _row = Instantiate<GameObject>(m_item_rowObj);
                _row.name = _key;
                _row.transform.parent = m_item_table.transform;
                _row.transform.localScale = m_item_table.transform.localScale;
                _row.transform.localRotation = Quaternion.Euler(Vector3.zero);
                m_dicRow.Add(_key, _row);
            }

            if (!m_dicProduct.ContainsKey(_key))
            {
                m_dicProduct.Add(_key, _id);
            }

            // The row stays hidden until its loader shows it; loads run one after another.
            m_dicRow[_key].SetActive(false);

            switch (m_AD_TYPE)
            {
                case AD_TYPE.LONG:
                    // The suffix goes before the last dot, so "a/b.png" becomes "a/b_l.png",
                    // "a/b_i.png" or "a/b_a.png".
                    yield return StartCoroutine(ImageLoad(m_dicRow[_key], _icon.Insert(_icon.LastIndexOf('.'), "_l")));
                    break;
                case AD_TYPE.ICON:
                    yield return StartCoroutine(ImageLoad_ani_icon(m_dicRow[_key], _icon.Insert(_icon.LastIndexOf('.'), "_i")));
                    break;
                case AD_TYPE.ICON_ANI:
                    yield return StartCoroutine(ImageLoad_ani_icon(m_dicRow[_key], _icon.Insert(_icon.LastIndexOf('.'), "_a")));
                    break;
                default:
                    break;
            }
        }

        m_dtNext = m_stopTime;
    }

    IEnumerator ImageLoad(GameObject target, string url)
    {
        if (url == null)
        {
            yield break;
        }

        // Shown before loading; the callback hides it again if no texture comes back.
        target.SetActive(true);

        yield return StartCoroutine(STM.I.Load_Texture(
            url ,
            delegate (STM.Texture2DResult result)
                { 
                    if (result.m_texture != null)
                    {
                        UITexture _poster = target.transform.Find("poster").gameObject.GetComponent<UITexture>();
                        _poster.mainTexture = result.m_texture;
                    }
                    else
                    {
                        target.SetActive(false);
                    }
                    m_tableRepaint = true;
                }
            )
        );

        yield return new WaitForEndOfFrame();

    }

    IEnumerator ImageLoad_ani_icon(GameObject target, string url)
    {
        if (url == null)
        {
            yield break;
        }

        target.SetActive(true);
        yield return StartCoroutine(STM.I.Load_Texture(
            url,
            delegate (STM.Texture2DResult result)
            {
                if (result.m_texture != null)
                {
                    UITexture _poster = target.transform.Find("poster").gameObject.GetComponent<UITexture>();
                    _poster.mainTexture = result.m_texture;
                    // The UV width is set to height over width, so only the first square frame of
                    // a strip shows.
                    _poster.uvRect = new Rect(0, 0, ((float)_poster.mainTexture.height / (float)_poster.mainTexture.width), 1f);
                }
                else
                {
                    target.SetActive(false);
                }
                m_tableRepaint = true;
            }
            )
        );

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Opens the store page for the clicked row's product id, logging the click first.
    /// </summary>
    public void Click_URL(GameObject _row)
    {
        string url = m_dicProduct[_row.name];
        // Empty ids and ids containing "comingsoon", in any letter case, do nothing.
        if (string.IsNullOrEmpty(url) || url.ToLower().Contains("comingsoon"))
        {
            return;
        }
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                url = "https://itunes.apple.com/app/id" + url;
                break;
            case RuntimePlatform.Android:
            default:
                // Every platform other than iPhone gets a Play Store link with a referrer built
                // from the product name.
                url = "market://details?id=" + url + "&referrer=" +
                    "ow_" + G.BuildSettings.UrlEncodedProductName;
                break;
        }

        if (string.IsNullOrEmpty (url))
        {
            return;
        }

        Net_ST.I.Call_LogAdd(this,"크로스마케팅-배너(" + m_AD_TYPE + ")", 1);
        Application.OpenURL(url);

        if (Debug.isDebugBuild)
        {
            Debug.Log("클릭 URL : " + url);
        }
    }

    /// <summary>
    /// Pauses scrolling for 4 unscaled seconds and turns centering back on, so the list settles on
    /// a child while paused.
    /// </summary>
    public void Press_URL()
    {
        m_scrollStopTime = 4f;
        m_item_table.GetComponent<UICenterOnChild>().enabled = true;
    }
}
