// Stand-in for NGUI's widgets and panels (UIRect, UIWidget, UISprite, UI2DSprite, UITexture, UILabel,
// UIPanel, UIAtlas, UISpriteAnimation): they keep their values; nothing is drawn.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint { public int absolute; }

    public AnchorPoint leftAnchor = new AnchorPoint(), rightAnchor = new AnchorPoint(),
        bottomAnchor = new AnchorPoint(), topAnchor = new AnchorPoint();

    // A widget's alpha is its colour's; a panel keeps its own (AnimatedAlpha and TweenAlpha set it).
    public virtual float alpha { get; set; } = 1f;

    // The nearest rect above this one.
    public UIRect parent => transform.parent == null ? null : NGUITools.FindInParents<UIRect>(transform.parent);

    // The parent is looked up on each use, so there is nothing cached to refresh.
    public void ParentHasChanged() { }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int depth;
    public int width = 100, height = 100;

    public override float alpha { get => color.a; set => color.a = value; }

    // There is no art to take a size from.
    public void MakePixelPerfect() { }
}

public class UIBasicSprite : UIWidget
{
    public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
    public UIAtlas atlas;
    public string spriteName;
}

public class UI2DSprite : UIBasicSprite { }

public class UITexture : UIBasicSprite
{
    public Texture mainTexture { get; set; }
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow }

    public string text = "";
    public Effect effectStyle;
    public int maxLineCount;

    // No font here: the text is shown as it is.
    public string processedText => text;

    // Every character is taken to be CharWidth wide on one line.
    const float CharWidth = 20f;
    public Vector3 GetCharacterPositionAtIndex(int index, bool bottom) => new Vector3(index * CharWidth, bottom ? -CharWidth : 0f);
}

public class UIPanel : UIRect
{
    public int depth;
    public Vector2 clipOffset;
    public int startingRenderQueue = 3000;

    // No clipping is modelled: the panel sees the whole screen.
    public Vector2 GetViewSize() => new Vector2(Screen.width, Screen.height);
    public float height => GetViewSize().y;
}

// A sprite atlas; Resources.Load gives a blank one (no art).
public class UIAtlas : ScriptableObject { }

// Frame animation by sprite name: with no art a run lasts a fixed short time.
public class UISpriteAnimation : MonoBehaviour
{
    const float RunTime = 1f;

    public string namePrefix = "";
    bool mPlaying = true;
    float mTime;

    public bool isPlaying => mPlaying;

    public void Play()
    {
        if (mTime >= RunTime) mTime = 0f;
        mPlaying = true;
    }

    public void ResetToBeginning() => mTime = 0f;

    void Update()
    {
        if (!mPlaying) return;
        mTime += Time.unscaledDeltaTime;
        if (mTime >= RunTime) mPlaying = false;
    }
}
