using System;
using UnityEngine;

/// <summary>
/// The options' language view: a button for each TABLE_LANG_X, labelled with that language's name in the
/// lang table; a tap makes it the column STM.Trans reads and closes the view.
/// </summary>
public class ScriptPopupLanguage : ScriptPopupPanel
{
    public UIGrid m_grid;
    public GameObject m_item;

    void Start()
    {
        foreach (TABLE_LANG_X _lang in Enum.GetValues(typeof(TABLE_LANG_X)))
        {
            GameObject _btn = NGUITools.AddChild(m_grid.gameObject, m_item);
            _btn.name = _lang.ToString();
            _btn.GetComponent<UILabel>().text = STM.I.Table_Text("lang", (int)_lang, (int)TABLE_LANG_Y.NAME);
            EventDelegate.Add(_btn.GetComponent<UIButton>().onClick, () => Select(_lang));
        }
        m_grid.Reposition();
    }

    void Select(TABLE_LANG_X _lang)
    {
        STM.I.Lang_X = (int)_lang;
        Close();
    }
}
