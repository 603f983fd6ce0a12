// Stand-in for NGUI's layout (UIScrollView, UIGrid, UITable, UICenterOnChild): grids and tables set the
// local positions of their active children; a scroll view moves its panel and the panel's clip offset.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    Vector3 mStart;

    void Awake() => mStart = transform.localPosition;

    // The content moves by `relative` and the panel's clip region the other way, so the view follows it.
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = GetComponent<UIPanel>();
        if (p != null) p.clipOffset -= new Vector2(relative.x, relative.y);
    }

    public void MoveAbsolute(Vector3 absolute) =>
        MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero));

    // Back to where the view started.
    public void ResetPosition() => MoveRelative(mStart - transform.localPosition);
}

// Children in cells of cellWidth x cellHeight, left to right, maxPerLine to a row (0: one row).
public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f, cellHeight = 200f;
    public int maxPerLine;

    public void Reposition()
    {
        int i = 0;
        foreach (Transform c in NGUITools.ActiveChildren(transform))
        {
            int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
            c.localPosition = new Vector3(x * cellWidth, -y * cellHeight, c.localPosition.z);
            i++;
        }
    }
}

// Children side by side, each as large as its widget plus padding on every side, columns to a row
// (0: one row); rows go downwards.
public class UITable : MonoBehaviour
{
    public int columns;
    public Vector2 padding;

    public void Reposition()
    {
        float x = 0f, y = 0f, rowHeight = 0f;
        int col = 0;
        foreach (Transform c in NGUITools.ActiveChildren(transform))
        {
            UIWidget w = c.GetComponent<UIWidget>();
            float cw = (w != null ? w.width : 0) + 2f * padding.x, ch = (w != null ? w.height : 0) + 2f * padding.y;
            c.localPosition = new Vector3(x + padding.x, -(y + padding.y), c.localPosition.z);
            x += cw;
            if (ch > rowHeight) rowHeight = ch;
            if (columns > 0 && ++col == columns) { col = 0; x = 0f; y += rowHeight; rowHeight = 0f; }
        }
    }
}

// Snaps a scroll view to a child in NGUI; with nothing drawn there is nothing to snap, and the callers
// only switch it on and off.
public class UICenterOnChild : MonoBehaviour { }
