/*
 * Places a wooden or iron barrier on the edge between two neighbouring tiles. It registers itself
 * in each of those tiles' m_Dic_LineLink under the direction it lies in from that tile.
 * Call_Effect undoes that registration and destroys the barrier, but only for the wooden kind.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
public class MatchPuzzle_line : MonoBehaviour
{
	public int x, y;
	public LINE_KIND m_type;
	public UISprite m_Sprite;
	List<MatchPuzzle_tile> m_tileList = new List<MatchPuzzle_tile> ();
	public MatchPuzzle_line (){}
	public void Init(LINE_KIND _kind, int _x, int _y, bool _isRotate, List<MatchPuzzle_tile> _tileList) {
		m_type = _kind;
		switch(_kind) {
		case LINE_KIND.WOOD:
			m_Sprite.spriteName = "jam_interruption_5";
			break;
		case LINE_KIND.IRON:
			m_Sprite.spriteName = "jam_interruption_6";
			break;
		}
		x = _x;
		y = _y;
		// An unrotated line is shifted right by add onto the edge between columns x and x+1, and a
		// rotated one is shifted down onto the edge between rows y and y+1; for x=0, y=0 unrotated
		// this gives px = -294 + add and py = 294.
		float add = (Global_Manager.TILE_SIZE/2.0f) - (m_Sprite.width*0.2f);
		float sub = 294.0f;
		float px = -sub + (_x*Global_Manager.TILE_SIZE) + (_isRotate?0:add);
		float py = sub - (_y*Global_Manager.TILE_SIZE) - (_isRotate?add:0);
		transform.localPosition = new Vector3 (px, py);
		if (_isRotate) {
			transform.localEulerAngles = new Vector3 (0, 0, 90);
		}
		foreach (MatchPuzzle_tile tile in _tileList) {
			if (!_isRotate) {
				if (tile.y != y)
					continue;
				
				// For an unrotated line, the tile at column x+1 stores it under 270 and the tile
				// at column x under 90; a rotated line uses 180 for row y and 0 for row y+1.
				if (tile.x-x == 1) {
					tile.m_Dic_LineLink.Add (270, this);
					m_tileList.Add (tile);
				} else if (tile.x-x == 0) {
					tile.m_Dic_LineLink.Add (90, this);
					m_tileList.Add (tile);
				}
			} else {
				if (tile.x != x)
					continue;
				
				if (tile.y-y == 0) {
					tile.m_Dic_LineLink.Add (180, this);
					m_tileList.Add (tile);
				} else if (tile.y-y == 1) {
					tile.m_Dic_LineLink.Add (0, this);
					m_tileList.Add (tile);
				}
			}

			// At most two tiles are linked, and the scan stops as soon as both sides are found.
			if (m_tileList.Count >= 2) {
				break;
			}
		}
	}

	public void Call_Effect() {
		// Iron lines stay on the board and keep their tile links.
		if(m_type == LINE_KIND.IRON) return;

		for(int i=0; i<m_tileList.Count; i++) {
			foreach(KeyValuePair<int, MatchPuzzle_line> kp in m_tileList[i].m_Dic_LineLink) {
				if(kp.Value == this) {
					m_tileList[i].m_Dic_LineLink.Remove(kp.Key);
					// Leaving the loop right after Remove keeps the enumeration from continuing
					// over the changed collection.
					break;
				}
			}
		}

		Destroy (gameObject);
	}
}
