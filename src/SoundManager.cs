/*
 * Plays named sounds through a reusable pool of Speaker components, each with its own AudioSource
 * that works through a list of sound IDs clip by clip. The static constructor attaches an
 * AudioListener and loads the CSV sound table into a soundName-to-clip map. Play requests take the
 * first idle speaker or create one, fill its list and start it. Each speaker's Update then moves
 * to the next clip whenever its source falls silent. Query and stop methods find speakers by the
 * IDs in their lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

public static class SoundManager
{
    public class SoundInfo : Global_Manager.ICSVLoader
    {
        public int id = -1;
        public string soundName = string.Empty;
        public string fileName = string.Empty;

        public SoundInfo() { }
        
        /// <summary>
        /// Expects columns in the order id, soundName, fileName; int.Parse throws on a non-numeric
        /// id.
        /// </summary>
        public void ParseFromCSV(string[] data)
        {
            int count = 0;
            id = int.Parse(data[count++]);
            soundName = data[count++];
            fileName = data[count++];
        }
    }

    /// <summary>
    /// Pooled player whose isPlaying flag marks it busy; GetPlayableSpeaker checks that flag, not
    /// whether the AudioSource is audible at that moment.
    /// </summary>
    public class Speaker : MonoBehaviour
    {
        protected List<string> playAudioList = new List<string>();
        /// <summary>
        /// -1 means nothing has started yet; Update increments before use, so the first clip played
        /// is index 0.
        /// </summary>
        protected int nowPlayingIndex = -1;
        protected AudioSource source;
        public bool isLoop;

        // 플레이가 끝났을 때 적용될 콜백
        public Action playEndCallback;

        public float volume
        {
            get
            {
                return source.volume;
            }
            set
            {
                source.volume = value;
            }
        }
        public bool isPlaying { get; private set; }

        public void InitializeSpeaker()
        {
            source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = false;
            source.reverbZoneMix = 0;

            // Kept across scene loads so a pooled speaker and its AudioSource survive for reuse.
            DontDestroyOnLoad(gameObject);
        }

        public void Play(float _volume = 1f)
        {
            volume = _volume;
            isPlaying = true;
            // Calling Update directly starts the first clip in the same frame instead of waiting
            // for Unity's next Update.
            Update();
        }

        public void Stop()
        {
            isPlaying = false;
            source.Stop();
            nowPlayingIndex = -1;
        }

        void Update()
        {
            if(isPlaying)
            {
                if (source.isPlaying)
                {
                    return;
                }

                if(playAudioList.Count <= 0)
                {
                    Stop();
                    return;
                }

                nowPlayingIndex++;
                // Example with two IDs: indices 0 and 1 play, then the index reaches 2; with
                // isLoop it wraps to 0, otherwise the speaker stops and the callback runs once.
                if(nowPlayingIndex >= playAudioList.Count)
                {
                    // 반복 내용
                    if(isLoop)
                    {
                        nowPlayingIndex = 0;
                    }
                    // 모든 오디오 재생한 경우
                    else
                    {
                        Stop();

                        if(playEndCallback != null)
                        {
                            playEndCallback();
                        }

                        return;
                    }
                }

                // 리스너를 체크해준다
                if(lastCachedListener == null)
                {
                    // Unity's null check is also true for a destroyed listener, so a listener lost
                    // with its camera is found or recreated before the next clip.
                    AttachListener();
                }

                // 소리 재생 내용
                source.clip = GetSoundClip(playAudioList[nowPlayingIndex]);
                source.Play();
            }
        }

        public void AddSound(string soundID)
        {
            playAudioList.Add(soundID);
        }
        public void ClearSoundList()
        {
            playAudioList.Clear();
        }
        public List<string> GetSoundList()
        {
            // Returns the live list, so callers see and can change this speaker's queue.
            return playAudioList;
        }
    }

    #region Constants and Variables

    static List<SoundInfo> soundInfoList = new List<SoundInfo>();
    static Dictionary<string, AudioClip> audioDataList = new Dictionary<string, AudioClip>();
    static List<Speaker> speakerList = new List<Speaker>();

    static Transform speakerParent = null;
    static AudioListener lastCachedListener = null;

    #endregion


    static SoundManager()
    {
        // 오디오 리스너 추가해준다
        AttachListener();

        // 사운드 데이터 로드
        LoadSoundData();
    }

    #region Private Functions

    static Speaker GetPlayableSpeaker()
    {
        // The query is lazy; Count and First each evaluate it, and the first idle speaker in
        // creation order is chosen.
        var idleSpeakers = speakerList.Where(item => item.isPlaying == false);

        if (idleSpeakers.Count() > 0)
        {
            return idleSpeakers.First();
        }

        // 플레이 가능한 스피커가 존재하지 않으면 새로 하나 만든다!
        return CreateSpeaker();
    }
    static Speaker CreateSpeaker()
    {
        if(speakerParent == null)
        {
            speakerParent = new GameObject("SpeakerBox").transform;
            GameObject.DontDestroyOnLoad(speakerParent.gameObject);
        }

        Speaker sp = new GameObject("Speaker").AddComponent<Speaker>();
        sp.transform.SetParent(speakerParent, false);
        sp.InitializeSpeaker();

        speakerList.Add(sp);

        return sp;
    }

    public static List<Speaker> GetPlayingSpeaker(string soundId)
    {
        // Matches busy speakers whose list contains the ID anywhere, not just the clip now
        // playing.
        return speakerList.Where(item => item.isPlaying && item.GetSoundList().Any(id => id == soundId)).ToList();
    }

    public static AudioClip GetSoundClip(string soundID)
    {
        // Throws KeyNotFoundException for an ID that was never loaded, including one whose clip
        // failed to load.
        return audioDataList[soundID];
    }

    #endregion

    // 오디오 리스너를 재부착/캐싱해준다
    public static void AttachListener()
    {
        // Any existing listener in the loaded scenes is reused before a new one is added.
        lastCachedListener = GameObject.FindObjectOfType(typeof(AudioListener)) as AudioListener;

        if (lastCachedListener == null)
        {
            // 우선 UI카메라를 찾아보고, 없으면 월드 카메라를 찾는다
            Camera mainCam = UICamera.mainCamera;
            if(mainCam == null)
            {
                mainCam = GameObject.FindObjectOfType(typeof(Camera)) as Camera;
            }

            // 그래도 없으면 에러
            if(mainCam == null)
            {
                Debug.LogError("AudioListener를 붙일 카메라가 존재하지 않음");
                return;
            }

            lastCachedListener = mainCam.gameObject.AddComponent<AudioListener>();
        }
    }
    
    // 사운드 데이터 불러오기
    public static void LoadSoundData()
    {
        soundInfoList.Clear();
        soundInfoList = Global_Manager.LoadCSVDataList<SoundInfo>("PropertyData/soundList");

        audioDataList.Clear();
        for (int i = 0; i < soundInfoList.Count; i++)
        {
            AudioClip clip = Resources.Load<AudioClip>(string.Format("Sound/{0}", soundInfoList[i].fileName));
            if (clip == null)
            {
                Debug.LogError(string.Format("사운드 로드 실패 : {0}/{1}", soundInfoList[i].soundName, soundInfoList[i].fileName));
                continue;
            }

            // Keys are soundName, not id; a duplicate name makes Dictionary.Add throw
            // ArgumentException, while failed loads are logged and skipped.
            audioDataList.Add(soundInfoList[i].soundName, clip);
        }
    }

    // 효과음 플레이 (한개, 반복 없음)
    public static Speaker PlayEffectSound(string soundID)
    {
        // Returns null instead of a speaker when effects are switched off, so callers must allow
        // for null.
        if (STD.I.OPTION_FX == false)
        {
            return null;
        }
        List<string> soundList = new List<string>();
        soundList.Add(soundID);

        return PlaySound(soundList);
    }
    // 배경음 플레이
    public static Speaker PlayBGM(List<string> soundIDs, bool isLoop = true)
    {
        if (STD.I.OPTION_BGM == false)
        {
            return null;
        }

        return PlaySound(soundIDs, isLoop);
    }
    /// <summary>
    /// Coroutine that fades every busy speaker holding any of the given IDs from its own starting
    /// volume to zero over about one second, then stops them.
    /// </summary>
    public static IEnumerator SmoothStopBGM(List<string> soundIDs)
    {
        if (soundIDs == null)
        {
            yield break;
        }

        List<Speaker> bgmSpeaker = new List<Speaker>();
        List<float> bgmVolume = new List<float>();

        foreach (string soundID in soundIDs)
        {
            if (string.IsNullOrEmpty(soundID))
            {
                continue;
            }
            
            bgmSpeaker.AddRange(GetPlayingSpeaker(soundID));
        }

        // 볼륨 따로 저장.
        for (int i = 0; i < bgmSpeaker.Count; ++i)
        {
            bgmVolume.Add(bgmSpeaker[i].volume);
        }

        float nowTime = 0;
        while (nowTime < 1f)
        {
            nowTime += Time.deltaTime;

            for (int i = 0; i < bgmSpeaker.Count; ++i)
            {
                // Mathf.Lerp clamps nowTime to 1; for example, a speaker starting at 0.8 is at 0.4
                // after half a second.
                bgmSpeaker[i].volume = Mathf.Lerp(bgmVolume[i], 0, nowTime);
            }

            yield return null;
        }

        for (int i = 0; i < bgmSpeaker.Count; ++i)
        {
            // Stop clears isPlaying, so the faded speakers become free for reuse; their volume
            // stays 0 until the next Play sets it.
            bgmSpeaker[i].Stop();
        }
    }

    // 해당 사운드가 재생되고 있는지 체크
    public static bool IsPlayingSound(string soundID)
    {
        return speakerList.Where(item => item.isPlaying).Any(item => item.GetSoundList().Any(id => id == soundID));
    }

    // 모든 사운드 정지
    public static void StopAllSound()
    {
        speakerList.ForEach(item => item.Stop());
    }
    // 해당 사운드 정지
    public static void StopAllSound(string stopSoundID)
    {
        // Unlike IsPlayingSound, this also matches idle speakers, and the local list shadows the
        // static field.
        List<Speaker> speakerList = SoundManager.speakerList.Where(item => 
        {
            return item.GetSoundList().Any(soundID => soundID == stopSoundID);
        }).ToList();

        speakerList.ForEach(item => item.Stop());
    }

    #region private

    // 사운드 플레이
    static Speaker PlaySound(List<string> soundIDs, bool isLoop = false)
    {
        // An empty ID list returns null without taking a speaker.
        if (soundIDs.Count <= 0)
        {
            // 플레이 할 것이 없는 경우
            return null;
        }

        Speaker speaker = GetPlayableSpeaker();

        speaker.ClearSoundList();
        for(int i = 0; i < soundIDs.Count; ++i)
        {
            speaker.AddSound(soundIDs[i]);
        }

        speaker.isLoop = isLoop;

        // 일단 볼륨 기본값으로 플레이.
        float playVolume = 1f;

        speaker.Play(playVolume);

        return speaker;
    }

    #endregion
    
}
