using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Singleton<T> : MonoBehaviour, MonoBehaviour_Event where T : MonoBehaviour
{
    /// <summary>
    /// The constructor stores the instance. If the stored value is null, or a destroyed object that
    /// Unity compares equal to null, the accessor searches the scene for one.
    /// </summary>
    protected Singleton() { instance = this as T; }
    private static T instance;
    public static T I
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(T)) as T;
            }
            return instance;
        }
    }
    public void Awake()
    {
        GameObject _loading = GameObject.Find("Loading");
        // Only runs when a Loading object has survived the scene change.
        if (_loading == null) return;
        TweenAlpha _ta = _loading.transform.GetChild(0).GetComponent<TweenAlpha>();
        _ta.PlayReverse();
        _ta.ResetToBeginning();
        _ta.enabled = true;

        // The overlay is destroyed when the reversed fade finishes.
        _ta.AddOnFinished(new EventDelegate(delegate { Destroy(_loading); }));
        Global_Manager.m_IsSceneChange = false;
    }

    public void ChangeScene(string _ID, List<string> _soundIDs)
    {
        if (Global_Manager.m_IsSceneChange) return;
        
        StartCoroutine(OnFinishedLoading(_ID, _soundIDs));
    }

    IEnumerator OnFinishedLoading(string _ID, List<string> _soundIDs)
    {
        Global_Manager.m_IsSceneChange = true;
        GameObject _loading = Instantiate(Resources.Load("Prefabs/Loading")) as GameObject;
        if (_loading == null) yield break;
        _loading.name = "Loading";
        DontDestroyOnLoad(_loading);
        
        SoundManager.PlayEffectSound("Effect_Loading");
        // The music fade-out runs on its own DontDestroyOnLoad object, so it keeps running after
        // the scene load destroys this component's object.
        GameObject staticCoroutine = new GameObject("StaticCoroutine");
        StaticCoroutineScript staticMono = staticCoroutine.AddComponent<StaticCoroutineScript>();
        DontDestroyOnLoad(staticCoroutine);
        staticMono.StartCoroutine(staticMono.DestroyStaticCoroutine(SoundManager.SmoothStopBGM(_soundIDs)));
        // A one-second delay comes before the new scene starts loading.
        yield return new WaitForSeconds(1f);
        
        AsyncOperation async = SceneManager.LoadSceneAsync(_ID);
        while (!async.isDone)
        {
            yield return null;
        }
    }

    public virtual void Event(MSG_TYPE _msg_type, MSG_paser _msg) { }
}
