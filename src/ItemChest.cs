using UnityEngine;

/// <summary>
/// The behaviour of a chest block's prefab; DisplayItem strips it from the copy that it shows in hand.
/// </summary>
public class ItemChest : MonoBehaviour {
}
