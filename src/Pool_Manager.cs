/*
 * A GameObject pool. Start fills it with m_poolSize inactive prefab copies under this transform.
 * Get hands out the first free object, re-parented and reset to the prefab's local position and
 * scale, and creates another when the pool is empty. Push returns objects deactivated. Init only
 * tops the pool up and never shrinks it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pool_Manager : MonoBehaviour
{
	public int m_poolSize;
	public GameObject m_prefab;

	List<GameObject> m_listObj;

	void Start()
	{
		m_listObj = new List<GameObject>();
		Init(m_poolSize);
	}

	void Create()
	{
		GameObject obj = Instantiate(m_prefab, transform);
		Push(obj);
	}

	public void Init(int _poolSize, GameObject _prefab = null)
	{
		// Passing a prefab replaces the stored one for every later creation and reset.
		m_prefab = _prefab ?? m_prefab;
		int createCount = _poolSize - m_listObj.Count;
		for (int i = 0; i < createCount; ++i)
		{
			Create();
		}
	}

	public GameObject Get(Transform _parent = null)
	{
		// When the pool is empty, Create pushes one new object and the next pass returns it.
		while (true)
		{
			if (m_listObj.Count > 0)
			{
				GameObject obj = m_listObj[0];
				// With no parent given, the object goes under the pool's own parent.
				obj.transform.parent = _parent ?? transform.parent;
				obj.transform.localPosition = m_prefab.transform.localPosition;
				obj.transform.localScale = m_prefab.transform.localScale;
				obj.SetActive(true);
				m_listObj.RemoveAt(0);

				return obj;
			}

			Create();
		}
	}

	public void Push(GameObject _obj)
	{
		m_listObj.Add(_obj);
		_obj.transform.parent = transform;
		_obj.SetActive(false);
	}

	public void ClearPool()
	{
		m_listObj = null;
		NGUITools.DestroyChildren(this.gameObject.transform);
	}
}
