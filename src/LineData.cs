/*
 * Positions one editable grid line in a map tool and lets a click toggle the line's kind, which is
 * shown as a sprite. Init must run first because it fetches the sprite and collider that the other
 * methods use.
 */
using UnityEngine;

public class LineData : BaseData 
{
	public UISprite m_sprite_line;
	public LINE_KIND m_kind_line;

	public void Init( int _x, int _y, bool _isRotate )
	{
		m_sprite_line = GetComponent< UISprite >();
		m_collider = GetComponent< BoxCollider >();
		m_sprite_line.spriteName = null;
		m_kind_line = LINE_KIND.NONE;

		// An unrotated line shifts right by offset, and a rotated one shifts down by it. So an
		// unrotated line at _x 0 sits at x -294 plus offset.
		float offset = 42.5f - m_sprite_line.width * 0.2f;
		float start_xy = 294.0f;
		float xx = -start_xy + _x * Global_Manager.TILE_SIZE + ( _isRotate ? 0 : offset );
		float yy = start_xy - _y * Global_Manager.TILE_SIZE - ( _isRotate ? offset : 0 );
		transform.localPosition = new Vector3( xx, yy );
		if( _isRotate )
		{
			transform.localEulerAngles = new Vector3( 0, 0, 90 );
		}
	}	


	public void OnClick()
	{
		SetKind( Singleton< MapTool_Manager >.I.m_line_num );
	}


	public override void SetAlpha( float _alpha, bool _isAll )
	{
		
		if( _isAll )
		{
			m_sprite_line.alpha = _alpha;
		}
		else if( Singleton< MapTool_Manager >.I.m_select_kind == MapTool_Manager.SELECTED_KIND.LINE )
		{
			m_sprite_line.alpha = _alpha;
		}
	}


	public static string GetSpriteName( LINE_KIND _kind )
	{
		switch( _kind )
		{
		case LINE_KIND.NONE:
			return null;
		case LINE_KIND.WOOD:
			return "jam_interruption_5";
		case LINE_KIND.IRON:
			return "jam_interruption_6";
		}

		return null;
	}


	public void SetKind( LINE_KIND _kind )
	{
		// Applying the kind already shown clears the line: setting WOOD on a WOOD line leaves NONE
		// and no sprite. GetSpriteName returns null for NONE and for any unlisted kind.
		string sprite_name = GetSpriteName( _kind );
		m_kind_line = _kind;
		if( sprite_name == m_sprite_line.spriteName )
		{
			m_sprite_line.spriteName = null;
			m_kind_line = LINE_KIND.NONE;
		}
		else
		{
			m_sprite_line.spriteName = sprite_name;
			if( m_kind_line != LINE_KIND.NONE )
			{
				m_sprite_line.MakePixelPerfect();
			}
		}
	}
}
