/*
 * Plain serializable data types for items: a definition with its item type and block category,
 * per-block break-time adjustments, and an inventory stack made of an id, a count, a state and
 * string parameters.
 */
using UnityEngine;

[System.Serializable]
public class ItemDefine{

	public string ItemName;
	public ItemType ItemTyp;
	public BlockType BlockTyp;
	public int MaxZustand;
	public int AngriffsSchaden=0;
	public int DestroyTime;
	public bool DestroyWithoutIncreaseTime=true;//Spitzhacke kann wenn man die anfangshand hat ohne elemente betroffen sind zerstört werde
	public int getOtherItem=0;
	public int getOtherItemAmount=1;
	public ItemIncreaseTime[] IncreaseTimeAtBlock;

	public int FoodHealLife=0;

	public enum BlockType{
		Blätter,
		Gestein,
		Wolle,
		Holz,
		Erze,
		Erzblock,
		Erde,
		Dekoration,
		Fahrzeuge,
		Undestroyable
	}
	public enum ItemType{
		Weapon,
		Werkzeug,
		Vehicle,
		Construct,
		Use,
		Crafting,
		Fuel,
		Essen,
		None
	}
}
[System.Serializable]
public class ItemIncreaseTime{
	public int BlockID;
	public int IncreaseTimeBy;
	public bool ChangeBlockAfterDestroy=false;
	public int otherBlockId;
	public int otherItemID;
	public int otherItemAmount=1;
}
[System.Serializable]
public class ItemStack{
	/// <summary>
	/// In the display code, 0 marks an empty slot, ids above 256 are drawn from the item grid, and
	/// lower ids from the block grid.
	/// </summary>
	public int ItemId;
	public int Amount;
	public int AktuellerZustand;
	public string[] parameter;
}
