/*
 * Drives one tile of a map editor, which stacks three sprite layers (block, top and root), each
 * with its own kind. Init clears every layer and places the tile on the grid by its column and
 * row. OnClick reads the MapTool_Manager singleton to either step the current block number or
 * apply the kind the tool has selected. The SetKind overloads store the kind and set the sprite
 * through the static GetSpriteName lookups. Block numbers wrap back to 0 just past their range,
 * while the top and root layers switch off when the same kind is applied twice.
 */
using UnityEngine;

public class TileData : BaseData
{
	public UISprite m_sprite_block;
	public UISprite m_sprite_top;
	public UISprite m_sprite_root;

	public BLOCK_KIND m_kind_Block;
	public TOP_KIND m_kind_Top;
	public ROOT_KIND m_kind_Root;

	public int m_block_num;

	public void Init(int _x, int _y)
	{
		// m_collider is inherited from BaseData.
		m_collider = GetComponent<BoxCollider>();
		m_sprite_block.spriteName = null;
		m_sprite_top.spriteName = null;
		m_sprite_root.spriteName = null;

		m_kind_Block = BLOCK_KIND.NONE;
		m_kind_Top = TOP_KIND.NONE;
		m_kind_Root = ROOT_KIND.NONE;
		m_block_num = 0;

		// Example: with a block sprite 68 wide, baseX is 340 - 34 = 306, so tile (0,0) sits at
		// (-306, 306). Each column adds TILE_SIZE to x and each row subtracts it from y, so rows
		// run downward.
		float baseX = 340.0f - (m_sprite_block.width * 0.5f);
		float posX = -baseX + (_x * Global_Manager.TILE_SIZE);
		float posY = baseX - (_y * Global_Manager.TILE_SIZE);
		transform.localPosition = new Vector3(posX, posY);
	}

	public void OnClick()
	{
		// With no tool selection, a click advances the block number and keeps the kind. For
		// example NORMAL 7 becomes 8, which SetKind wraps to 0, leaving no sprite.
		if (Singleton<MapTool_Manager>.I.m_State == MapTool_Manager.MAPTOOL_STATE.NONE)
		{
			SetKind(m_kind_Block, m_block_num + 1);
		}
		else if (Singleton<MapTool_Manager>.I.m_State == MapTool_Manager.MAPTOOL_STATE.SELECTED)
		{
			// Only the layer named by the tool's selected kind changes; other selections leave the
			// tile as it is.
			switch (Singleton<MapTool_Manager>.I.m_select_kind)
			{
				case MapTool_Manager.SELECTED_KIND.BLOCK:
					SetKind(Singleton<MapTool_Manager>.I.m_select_block, Singleton<MapTool_Manager>.I.GetSelectNum());
					break;
				case MapTool_Manager.SELECTED_KIND.TOP:
					SetKind(Singleton<MapTool_Manager>.I.m_top_num);
					break;
				case MapTool_Manager.SELECTED_KIND.ROOT:
					SetKind(Singleton<MapTool_Manager>.I.m_root_num);
					break;
			}
		}
	}

	/// <summary>
	/// _isAll fades all three layers; otherwise only the layer matching the tool's selected kind
	/// changes.
	/// </summary>
	public override void SetAlpha(float _alpha, bool _isAll)
	{
		if (_isAll == true)
		{
			m_sprite_root.alpha = m_sprite_top.alpha = m_sprite_block.alpha = _alpha;
		}
		else
		{
			switch (Singleton<MapTool_Manager>.I.m_select_kind)
			{
				case MapTool_Manager.SELECTED_KIND.BLOCK:
					m_sprite_block.alpha = _alpha;
					break;
				case MapTool_Manager.SELECTED_KIND.TOP:
					m_sprite_top.alpha = _alpha;
					break;
				case MapTool_Manager.SELECTED_KIND.ROOT:
					m_sprite_root.alpha = _alpha;
					break;
			}
		}
	}

	/// <summary>
	/// Valid numbers are 1 to 10 for OBSTRUCT, 1 to 7 for NORMAL (7 gives the point effect icon, 1
	/// to 6 give "jam_" plus the number, e.g. 3 → "jam_3") and 1 to 4 for SPECIAL. NONE and
	/// out-of-range numbers return null.
	/// </summary>
	public static string GetSpriteName(BLOCK_KIND _block, int _num)
	{
		switch (_block)
		{
			case BLOCK_KIND.NONE:
				return null;
			case BLOCK_KIND.OBSTRUCT:
				if (_num <= 0 || _num >= 11)
				{
					return null;
				}

				if (_num == 1)
				{
					return "jam_interruption_1";
				}
				else if (_num == 2)
				{
					return "jam_interruption_2";
				}
				else if (_num == 3)
				{
					return "OBSTRUCT_VINE_1";
				}
				else if (_num == 4)
				{
					return "OBSTRUCT_VINE_2";
				}
				else if (_num == 5)
				{
					return "OBSTRUCT_VINE_3";
				}
				else if (_num == 6)
				{
					return "OBSTRUCT_VINE_4";
				}
				else if (_num == 7)
				{
					return "OBSTRUCT_STONE_1";
				}
				else if (_num == 8)
				{
					return "OBSTRUCT_STONE_2";
				}
				else if (_num == 9)
				{
					return "OBSTRUCT_STONE_3";
				}
				else if (_num == 10)
				{
					return "jam_interruption_10";
				}

				break;
			case BLOCK_KIND.NORMAL:
				if (_num <= 0 || _num >= 8)
				{
					return null;
				}

				if (_num == 7)
				{
					return "icon_point_effect";
				}
				else
				{
					return "jam_" + _num;
				}
			case BLOCK_KIND.SPECIAL:
				if (_num <= 0 || _num >= 5)
				{
					return null;
				}
				else
				{
					return "special_" + _num;
				}
		}

		return null;
	}

	/// <summary>
	/// NONE and END have no sprite and return null.
	/// </summary>
	public static string GetSpriteName(TOP_KIND _kind)
	{
		switch (_kind)
		{
			case TOP_KIND.NONE:
				return null;
			case TOP_KIND.CHAIN_1:
				return "TOP_CHAIN_1";
			case TOP_KIND.CHAIN_2:
				return "TOP_CHAIN_2";
			case TOP_KIND.BUBBLE_1:
				return "TOP_BUBBLE_1";
			case TOP_KIND.BUBBLE_2:
				return "TOP_BUBBLE_2";
			case TOP_KIND.END:
				return null;
		}
		return null;
	}

	public static string GetSpriteName(ROOT_KIND _kind)
	{
		switch (_kind)
		{
			case ROOT_KIND.NONE:
				return null;
			case ROOT_KIND.GLASS:
				return "jam_interruption_7";
			case ROOT_KIND.END:
				return null;
		}
		return null;
	}

	/// <summary>
	/// Only the value one past each range wraps to 0 (OBSTRUCT 11, NORMAL 8, SPECIAL 5). Other
	/// out-of-range numbers are kept, though GetSpriteName returns null for them.
	/// </summary>
	public void SetKind(BLOCK_KIND _kind, int _block_num)
	{
		m_kind_Block = _kind;
		m_block_num = _block_num;

		if (m_kind_Block == BLOCK_KIND.NONE)
		{
			m_block_num = 0;
		}
		else if (m_kind_Block == BLOCK_KIND.OBSTRUCT)
		{
			if (m_block_num == 11)
			{
				m_block_num = 0;
			}
		}
		else if (m_kind_Block == BLOCK_KIND.NORMAL)
		{
			if (m_block_num == 8)
			{
				m_block_num = 0;
			}
		}
		else if (m_kind_Block == BLOCK_KIND.SPECIAL)
		{
			if (m_block_num == 5)
			{
				m_block_num = 0;
			}
		}

		m_sprite_block.spriteName = GetSpriteName(m_kind_Block, m_block_num);

		// MakePixelPerfect resizes the sprite to its native size, and it is skipped for an empty
		// block.
		if (m_block_num != 0)
		{
			m_sprite_block.MakePixelPerfect();
		}
	}

	public void SetKind(TOP_KIND _kind)
	{
		string sprite_name = GetSpriteName(_kind);

		m_kind_Top = _kind;
		// Applying the kind whose sprite is already shown clears the layer back to NONE, so a
		// repeated click toggles it off.
		if (sprite_name == m_sprite_top.spriteName)
		{
			m_sprite_top.spriteName = null;
			m_kind_Top = TOP_KIND.NONE;
		}
		else
		{
			m_sprite_top.spriteName = sprite_name;
			if (m_kind_Top != TOP_KIND.NONE)
			{
				m_sprite_top.MakePixelPerfect();
			}
		}
	}

	public void SetKind(ROOT_KIND _kind)
	{
		// Works the same way as the top layer: the same kind twice clears it, and GLASS is the
		// only kind with a sprite.
		string sprite_name = GetSpriteName(_kind);

		m_kind_Root = _kind;
		if (sprite_name == m_sprite_root.spriteName)
		{
			m_sprite_root.spriteName = null;
			m_kind_Root = ROOT_KIND.NONE;
		}
		else
		{
			m_sprite_root.spriteName = sprite_name;
			if (m_kind_Root != ROOT_KIND.NONE)
			{
				m_sprite_root.MakePixelPerfect();
			}
		}
	}
}
