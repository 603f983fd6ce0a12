/*
 * Draws a stretched sprite between two points, back_pos and forward_pos, and Update sets its
 * position to their midpoint and its Y scale from the distance between them on every frame. For an
 * L-line with a target, Init starts Create, which sweeps forward_pos from back_pos toward the
 * target and flickers between two sprites. RemoveEffect returns an L-line to its pool at once. For
 * a straight line it runs Remove, which moves back_pos toward forward_pos along one of four axis
 * angles and then returns the line to a separate pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Effect_L_LINE : MonoBehaviour
{
    public float m_ImageScale;
    public Vector3 target_pos;
	public Vector3 forward_pos;
	public Vector3 back_pos;
	public Sprite[] m_list_sprite;
    bool m_L_LINE;
	Transform m_target;
    int m_angle;
    float m_speed;
    SpriteRenderer m_sprite;

    public void Init(int _angle, bool _L_LINE = false, Transform _target = null, Vector3 _back_pos = new Vector3())
    {
        m_angle = _angle;

        m_L_LINE = _L_LINE;

        // The speed is read once here, so later changes to the manager's missile speed do not
        // affect a line already running.
        m_speed = Singleton<Match3_Manager>.I.m_MissleSpeed * 20;

		transform.eulerAngles = new Vector3(0, 0, m_angle);

		if (m_L_LINE && _target != null)
		{
			m_target = _target;
			target_pos = m_target.localPosition;
			back_pos = forward_pos = _back_pos;

			float _distX = m_target.localPosition.x - _back_pos.x;
			float _distY = m_target.localPosition.y - _back_pos.y;

			// Atan2 gives the direction from back_pos to the target, and adding 90 degrees lays
			// the sprite's vertical axis along that direction; a target straight to the right (0
			// degrees) gives a Z rotation of 90.
			transform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(_distY, _distX) * Mathf.Rad2Deg + 90);

			m_sprite = GetComponent<SpriteRenderer>();

			StartCoroutine(Create());
		}
	}

    void Update()
    {
        if (m_L_LINE)
        {
            // Create reads target_pos on every step, so refreshing it here makes the sweep follow
            // a moving target.
            target_pos = m_target.localPosition;
        }

        transform.localPosition = new Vector3((forward_pos.x + back_pos.x) * .5f, (forward_pos.y + back_pos.y) * .5f);
        // The Y scale is the segment length divided by 85, times m_ImageScale; with m_ImageScale
        // 1, a 170-unit segment gets a Y scale of 2.
        transform.localScale = new Vector3(transform.localScale.x, Vector3.Distance(forward_pos, back_pos) / 85f * m_ImageScale, 1);
    }

    public void RemoveEffect() { RemoveEffect(forward_pos); }

    public void RemoveEffect(Vector3 _target_pos)
    {
        if (m_L_LINE)
        {
            Singleton<Match3_Manager>.I.m_Effect_L_LINE.Push(gameObject);
        }
        else
        {
            forward_pos = _target_pos;
            StartCoroutine(Remove());
        }
    }

    IEnumerator Create()
    {
        float _timer = 0;
        float _rand_time = Random.Range(0.01f, 0.1f);

		float startTime = Time.time;
		float Length = Vector3.Distance(target_pos, back_pos);
		while (true)
		{
			// The distance travelled grows with elapsed time times m_speed times 50. Vector3.Lerp
			// clamps frac to 1, so once dist reaches Length, forward_pos stays on the target.
			float dist = (Time.time - startTime) * m_speed * 50;
			float frac = dist / Length;
			forward_pos = Vector3.Lerp(back_pos, target_pos, frac);
			_timer += Time.deltaTime;
			if (_timer >= _rand_time)
			{
				_timer = 0;
				_rand_time = Random.Range(0.01f, 0.1f);
				// Toggles between the first two sprites, so m_list_sprite needs at least two
				// entries.
				m_sprite.sprite = m_sprite.sprite == m_list_sprite[0] ? m_list_sprite[1] : m_list_sprite[0];
				// Each toggle also picks a random X width from 0 to 1, which gives the flicker.
				transform.localScale = new Vector3(Random.Range(0f, 1f), transform.localScale.y, transform.localScale.z + 180);
			}
			yield return null;
		}
	}

    IEnumerator Remove()
    {
        while (true)
        {
			// Only these four exact angles move back_pos; at any other angle the loop changes
			// nothing from frame to frame.
			if (m_angle == 0)
			{
                // At angle 0, back_pos.y climbs by m_speed each frame until it reaches or passes
                // forward_pos.y, so the segment shrinks from its back end toward the front.
                back_pos.y += m_speed;

                if (forward_pos.y - back_pos.y <= 0)
                    break;
            }
            else if (m_angle == 90)
            {
                back_pos.x += m_speed;

                if (forward_pos.x - back_pos.x <= 0)
                    break;
            }
            else if (m_angle == 180)
            {
                back_pos.y -= m_speed;

                if (forward_pos.y - back_pos.y >= 0)
                    break;
            }
            else if (m_angle == 270)
            {
                back_pos.x -= m_speed;

                if (forward_pos.x - back_pos.x >= 0)
                    break;
            }

            yield return null;
        }
        // Straight lines go back to m_Effect_LINE, while L-lines go to m_Effect_L_LINE in
        // RemoveEffect.
        Singleton<Match3_Manager>.I.m_Effect_LINE.Push(gameObject);
    }
}
