/*
 * One shop item row from the shop table, plus a per-item next-show time kept in Net_ST's text
 * storage under a key built from the id. The getter reads the stored value once, defaulting to
 * "0", and caches it. The setter updates the cache and saves it at once.
 */
using System;

public class ShopItemInfoData : Global_Manager.ICSVLoader
{
	public int id = -1;
	public ShopItemType itemType = ShopItemType.None;
	public string name = string.Empty;
	public int count;
	public int bonusCount;
	public ShopItemType buyType = ShopItemType.None;
	public int price;

	/// <summary>
	/// -1 means not read yet, so a stored value of -1 is re-read on every access.
	/// </summary>
	protected long cachedNextShowTime = -1;
	public long nextShowTime
	{
		get
		{
			if (cachedNextShowTime == -1)
			{
				cachedNextShowTime = Int64.Parse(Net_ST.I.LOADTEXT(string.Format("FREE_AD_{0}_NEXTSHOW", id), "0"));

			}

			return cachedNextShowTime;
		}
		set
		{
			cachedNextShowTime = value;
			Net_ST.I.SAVETEXT(string.Format("FREE_AD_{0}_NEXTSHOW", id), value.ToString());
		}
	}

	public void ParseFromCSV(string[] data)
	{
		int offset = 0;

		id = int.Parse(data[offset++]);  // ID(숫자)
		// The raw integer is cast to the enum without a range check.
		itemType = (ShopItemType)int.Parse(data[offset++]);  // TYPE
		name = data[offset++];  // NAME
		count = int.Parse(data[offset++]);  // COUNT
		bonusCount = int.Parse(data[offset++]);  // BONUS
		buyType = (ShopItemType)int.Parse(data[offset++]);  // BUY_TYPE
		price = int.Parse(data[offset++]);  // PRICE
	}
}
