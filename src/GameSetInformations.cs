/*
 * Board piece kind enums; each begins at NONE=0 and ends with END, so END equals the member count
 * before it, e.g. NORMAL_KIND.END is 8.
 */
using UnityEngine;

// 게임 테이블 정보

public enum NORMAL_KIND { NONE=0, YELLOW, RED, BLUE, PURPLE, GREEN, BROWN, RANDOM, END };
public enum ROOT_KIND { NONE=0, GLASS,  END };
public enum TOP_KIND { NONE=0, CHAIN_1, CHAIN_2, BUBBLE_1, BUBBLE_2, END };
public enum OBSTRUCT_KIND { NONE=0, ROCK, HOLE, VINE_1, VINE_2, VINE_3, VINE_4, STONE_1, STONE_2, STONE_3, BONUS, END };
public enum LINE_KIND { NONE=0, WOOD, IRON , END };
public enum SPECIAL_KIND { NONE=0, THREE, FIVE, COLUMN , ROW, END };
