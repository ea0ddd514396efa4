using UnityEngine;

[System.Serializable]
public class GameSound{
	public AudioClip File;
}
public class PlayerIO : MonoBehaviour {

	public static PlayerIO currentPlayerIO;
	public ItemStack[] Inventory;
	public int selectedSlot;
	public bool Show3DItem;
	/// <summary>
	/// Sounds of the player; index 1 is the pick-up sound that DroppedItem plays.
	/// </summary>
	public GameSound[] GameSounds;
	public bool Loaded;

	// Use this for initialization
	void Start () {
		currentPlayerIO = this;
		// The player is ready; AmbientSound waits for this.
		Loaded = true;
	}

	/// <summary>
	/// Adds to a stack of that id with room for the amount (a stack holds at most 64), else fills the
	/// first empty slot; a full inventory returns false and changes nothing.
	/// </summary>
	public bool AddItemToInventory(int itemid, int amount){
		foreach (ItemStack stack in Inventory) {
			if (stack.ItemId == itemid && stack.Amount + amount <= 64) {
				stack.Amount += amount;
				return true;
			}
		}
		foreach (ItemStack stack in Inventory) {
			if (stack.ItemId == 0) {
				stack.ItemId = itemid;
				stack.Amount = amount;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The atlas offset of a 1-based id in the 16x16 grid, as DisplayItem works it out.
	/// </summary>
	public Vector2 GetTexturePosByItemID(int itemid){
		float row = DisplayItem.RoundFloatDown (itemid / 16f);
		float column = itemid - row * 16 - 1;
		float xx = Mathf.Abs (0.0625f * column);
		float yy = Mathf.Abs (1 - 0.0625f * (DisplayItem.RoundFloatDown (((itemid) / 16f)) + 1));
		return new Vector2 (xx, yy);
	}
}
