/*
 * Copies the center sprite's color onto every background sprite, in edit mode as in play mode, and
 * calls aniEndCallback when a tween ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
public class ScriptCloseLoading : MonoBehaviour
{
    public UI2DSprite center;
    public List<UISprite> background;

    public Action aniEndCallback;

    void Update()
    {
        if (this.center == null)
        {
            return;
        }

        // Edit Mode에서 UPDATE를 돌아가게 함
        if (center.color != background[0].color)
        {
            // background must have a first entry; colors are copied only when that entry differs.
            for (int i = 0; i < this.background.Count; i++)
            {
                this.background[i].color = this.center.color;
            }
            
        }
    }

    public void OnTweenEnd()
    {
        if (aniEndCallback != null)
        {
            aniEndCallback();
        }
    }
}
