/*
 * A MonoBehaviour base that toggles a box collider and offers an alpha hook for subclasses to
 * override.
 */
using UnityEngine;

public class BaseData : MonoBehaviour 
{
    protected BoxCollider m_collider;

    public void SetCollider(bool _isEnable)
    {
        m_collider.enabled = _isEnable;
    }

    public virtual void SetAlpha(float _alpha, bool _isAll) { }
}
