/*
 * Maps the special block ids 11, 12, 14, 15 and 16 to entries 0 to 4 of an Inspector-filled array,
 * reached through static methods that read the instance registered in Start.
 */
using UnityEngine;

[System.Serializable]
public class SpecialBlocksDefine{
	public GameObject SpecialObject;
	public Vector3 offset;
}
public class SpecialBlocks : MonoBehaviour {


	/// <summary>
	/// This is set in Start, so the static getters work only after that.
	/// </summary>
	public static SpecialBlocks currentSpecialBlocksManager;
	/// <summary>
	/// Needs at least five entries, ordered to match ids 11, 12, 14, 15 and 16.
	/// </summary>
	public SpecialBlocksDefine[] AllSpecialBlocks;

	// Use this for initialization
	void Start () {
		currentSpecialBlocksManager = this;
	}

	/// <summary>
	/// Other ids return null; the callers check IsSpecialBlock first.
	/// </summary>
	public static GameObject GetSpecialBlock(int brickid){
		if (brickid == 11) {
			return currentSpecialBlocksManager.AllSpecialBlocks [0].SpecialObject;
		}
		if (brickid == 12) {
			return currentSpecialBlocksManager.AllSpecialBlocks [1].SpecialObject;
		}
		if (brickid == 14) {
			return currentSpecialBlocksManager.AllSpecialBlocks [2].SpecialObject;
		}

		if (brickid == 15) {
			return currentSpecialBlocksManager.AllSpecialBlocks [3].SpecialObject;
		}
		if (brickid == 16) {
			return currentSpecialBlocksManager.AllSpecialBlocks [4].SpecialObject;
		}
		return null;
	}
	/// <summary>
	/// Keep this id list in step with the getters' mappings.
	/// </summary>
	public static bool IsSpecialBlock(int brickid){
		if (brickid == 11 || brickid == 12 || brickid == 14 || brickid == 15 || brickid == 16) {
			return true;
		}
		return false;
	}
	public static bool IsSpecialBlockAChest(int brickid){
		if (brickid == 15 || brickid == 16) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Uses the same id-to-index mapping as GetSpecialBlock; other ids give Vector3.zero.
	/// </summary>
	public static Vector3 GetSpecialBlockOffset(int brickid){
		if (brickid == 11) {
			return currentSpecialBlocksManager.AllSpecialBlocks [0].offset;
		}
		if (brickid == 12) {
			return currentSpecialBlocksManager.AllSpecialBlocks [1].offset;
		}
		if (brickid == 14) {
			return currentSpecialBlocksManager.AllSpecialBlocks [2].offset;
		}

		if (brickid == 15) {
			return currentSpecialBlocksManager.AllSpecialBlocks [3].offset;
		}
		if (brickid == 16) {
			return currentSpecialBlocksManager.AllSpecialBlocks [4].offset;
		}
		return Vector3.zero;
	}
}
