/*
 * xUnit tests that build the example scene, lock the cursor and step 0.1 s frames, then check
 * positions, materials, meshes, recorded sounds and the inventory. The engine's scene is static
 * and BuildScene empties it, so each test starts clean but they must run one at a time. The
 * helpers put a stack in hand, step a given time and read the clip names an AudioSource recorded.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests {
	static ItemStack Stack(int id, int amount = 1) { return new ItemStack { ItemId = id, Amount = amount }; }

	static Example Scene(bool show3D, params ItemStack[] stacks) {
		Example scene = Example.BuildScene(show3D, stacks);
		SetCursor.Locked();
		return scene;
	}

	/// <summary>
	/// RoundToInt guards against seconds * 10 landing just off a whole number in float, so 6.4 s
	/// always gives 64 frames.
	/// </summary>
	static void Run(float seconds) {
		for (int i = 0; i < Mathf.RoundToInt(seconds * 10); i++) Engine.Step(0.1f);
	}

	/// <summary>
	/// Relies on slot 0 being selected, the default. GetChild(0) throws if the hand shows nothing
	/// after the frame.
	/// </summary>
	static Transform InHand(Example scene, ItemStack stack) {
		scene.Player.Inventory[0] = stack;
		Run(0.1f);
		return scene.Hand.transform.GetChild(0);
	}

	static string[] Heard(Component source) {
		return source.GetComponent<AudioSource>().played.Select(c => c.name).ToArray();
	}

	[Fact]
	public void Cursor_LockedHidesIt_UnlockedFreesIt_AndStopsDropsAndBirds() {
		Example scene = Scene(false, Stack(3));
		SetCursor.UnLocked();
		Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
		// While unlocked, ten seconds pass with the drop still at y 2 and no bird sound; one
		// locked frame is then enough to move it.
		Run(10);
		Assert.Equal(2f, scene.Drops[0].transform.position.y);
		Assert.Empty(Heard(scene.Birds));
		SetCursor.Locked();
		Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
		Run(0.1f);
		Assert.True(scene.Drops[0].transform.position.y < 2f);
	}

	[Fact]
	public void Birds_PlayInOrderEvery6AndAHalfSeconds_BackToTheFirst() {
		Example scene = Scene(false);
		// At 6.4 s it is too early. By 27 s clips have played at 6.5, 13, 19.5 and 26 s, and the
		// fourth wraps back to the first.
		Run(6.4f);
		Assert.Empty(Heard(scene.Birds));
		Run(20.6f);
		Assert.Equal(new[] { "robin", "blackbird", "wren", "robin" }, Heard(scene.Birds));
	}

	[Fact]
	public void Birds_WaitForThePlayerToLoad() {
		Example scene = Scene(false);
		// The first frame runs PlayerIO.Start, which sets Loaded, so clearing it must come after.
		// The 7 s after it is set again bring exactly one clip.
		Run(0.1f);
		scene.Player.Loaded = false;
		Run(10);
		Assert.Empty(Heard(scene.Birds));
		scene.Player.Loaded = true;
		Run(7);
		Assert.Single(Heard(scene.Birds));
	}

	[Fact]
	public void Hand_BlockIsACubeAtTheIdsCell_KeptWhileTheIdStays() {
		Example scene = Scene(false);
		Transform item = InHand(scene, Stack(16));
		Material material = item.GetComponent<MeshRenderer>().material;
		Assert.Equal(("ItemInHand", 10, "BlockGrid"), (item.name, item.gameObject.layer, material.GetTexture("_MainTex").name));
		// 0.9375 is 15/16 on both axes, the last cell of the top row.
		Assert.Equal(new Vector2(0.9375f, 0.9375f), material.GetTextureOffset("_MainTex"));
		Assert.Null(item.GetComponent<BoxCollider>());
		Run(0.3f);
		Assert.Equal(1, scene.Hand.transform.childCount);
		Assert.Same(item, scene.Hand.transform.GetChild(0));
	}

	[Fact]
	public void Hand_ChestIsItsPrefabsCopy_WithoutItemChestAndChildren() {
		Transform item = InHand(Scene(false), Stack(15));
		Assert.Equal("Block15Mesh", item.GetComponent<MeshFilter>().sharedMesh.name);
		Assert.Null(item.GetComponent<ItemChest>());
		Assert.Equal(0, item.childCount);
		Assert.NotNull(SpecialBlocks.GetSpecialBlock(15).GetComponent<ItemChest>());
	}

	[Fact]
	public void Hand_ItemIsAFlatCard_EmptySlotEmptiesTheHand() {
		Example scene = Scene(false);
		Transform item = InHand(scene, Stack(260));
		Material material = item.GetComponent<MeshRenderer>().material;
		Assert.Equal("ItemGrid", material.GetTexture("_MainTex").name);
		// 260 is four past 256 and is expected at column 3 of the item atlas's top row: 3/16 =
		// 0.1875. The card is only 0.000001 wide in x.
		Assert.Equal(new Vector2(0.1875f, 0.9375f), material.GetTextureOffset("_MainTex"));
		Assert.Equal(0.000001f, item.localScale.x);
		scene.Player.selectedSlot = 1;
		Run(0.1f);
		Assert.Equal(0, scene.Hand.transform.childCount);
	}

	[Fact]
	public void Hand_3DItemIsExtrudedVoxelByVoxelFromItsTile() {
		Example scene = Scene(true);
		// Item 257 is the atlas's top left tile: two opaque pixels side by side on a clear tile.
		scene.Hand.ItemGrid.SetPixels(0, 480, 32, 32, new Color[32 * 32]);
		scene.Hand.ItemGrid.SetPixels(5, 485, 2, 1, new[] { new Color(1, 0, 0, 1), new Color(1, 0, 0, 1) });
		Mesh mesh = InHand(scene, Stack(257)).GetComponent<MeshFilter>().mesh;
		// Each pixel: a front, a back and three open sides; ten faces of four corners and two triangles.
		Assert.Equal(40, mesh.vertices.Length);
		Assert.Equal(60, mesh.triangles.Length);
	}

	[Fact]
	public void Drop_LooksLikeItsBlockSpecialBlockCardOr3DItem() {
		Example scene = Scene(false, Stack(16), Stack(12), Stack(260));
		Run(0.1f);
		Material[] materials = scene.Drops.Select(d => d.GetComponent<MeshRenderer>().material).ToArray();
		Assert.Equal(new Vector2(0.9375f, 0.9375f), materials[0].GetTextureOffset("_MainTex"));
		Assert.Equal("Block12Mesh", scene.Drops[1].GetComponent<MeshFilter>().sharedMesh.name);
		Assert.Equal(("ItemGrid", 0.0001f), (materials[2].GetTexture("_MainTex").name, scene.Drops[2].transform.localScale.z));
		// Layer 2 is the layer Physics.Raycast skips.
		Assert.Equal(2, scene.Drops[0].gameObject.layer);
		scene = Scene(true, Stack(260));
		Run(0.1f);
		// A fully opaque 32 by 32 tile gives a front and a back face per pixel (2048) plus 32 edge
		// faces on each of four sides (128). At four vertices each, that is 8704.
		Assert.Equal(4 * (2 * 32 * 32 + 4 * 32), scene.Drops[0].GetComponent<MeshFilter>().mesh.vertices.Length);
	}

	[Fact]
	public void Drop_FallsLandsSpins_ThenIsPickedUpAfter2sWithTheSound() {
		Example scene = Scene(false, Stack(3, 5));
		DroppedItem drop = scene.Drops[0];
		Run(1);
		float angle = drop.transform.localEulerAngles.y;
		// By 1.9 s the drop rests at y 0.2 and has turned. By 2.1 s it is gone, its five items are
		// in slot 0, and one pick-up clip has played.
		Run(0.9f);
		Assert.Equal(0.2f, drop.transform.position.y, 3);
		Assert.True(drop.transform.localEulerAngles.y > angle);
		Assert.False(drop == null);
		Run(0.2f);
		Assert.True(drop == null);
		Assert.Equal((3, 5), (scene.Player.Inventory[0].ItemId, scene.Player.Inventory[0].Amount));
		Assert.Equal(new[] { "pickup" }, Heard(scene.Player));
	}

	[Fact]
	public void Drop_RestStaysWhenTheInventoryFills_WithOnePickUpSound() {
		Example scene = Scene(false, Stack(3, 5));
		// Only slot 8 (3x62) has room, for 2 of the 5: it reaches 64 and 3 stay on the drop.
		for (int i = 0; i < 8; i++) scene.Player.Inventory[i] = Stack(9, 64);
		scene.Player.Inventory[8] = Stack(3, 62);
		Run(2.1f);
		Assert.Equal(64, scene.Player.Inventory[8].Amount);
		Assert.Equal(3, scene.Drops[0].ItemInfo.Amount);
		Assert.False(scene.Drops[0] == null);
		// Nothing more fits, so the pick-up sound is not played again.
		Run(1);
		Assert.Single(Heard(scene.Player));
	}

	[Fact]
	public void Drop_GoesAfter600s_AndGoesBackAboveItsSpawnBelowZero() {
		Example scene = Scene(false, Stack(3), Stack(3));
		scene.Drops[0].transform.position = new Vector3(5, 2, 0);
		scene.Drops[1].transform.position = new Vector3(30, 2, 0);
		// Drop 1 at x 30 is past the ground's edge at x 10 and falls. Across 15 frames it never
		// goes below 0 and once sits near 2.1, above its spawn height of 2.
		float[] heights = Enumerable.Range(0, 15).Select(i => { Engine.Step(0.1f); return scene.Drops[1].transform.position.y; }).ToArray();
		Assert.All(heights, y => Assert.True(y >= 0));
		Assert.Contains(heights, y => System.Math.Abs(y - 2.1f) < 0.001f);
		// 1.5 s plus 598 s is 599.5 s and the drop remains; one more second passes 600 s.
		Run(598);
		Assert.False(scene.Drops[0] == null);
		Run(1);
		Assert.True(scene.Drops[0] == null);
	}

	[Fact]
	public void Drop_EmptyStackRemovesItself_StaticItemGetsACollider() {
		Example scene = Scene(false, Stack(0, 4), Stack(3));
		scene.Drops[1].staticItem = true;
		BoxCollider primitives = scene.Drops[1].GetComponent<BoxCollider>();
		// Destroy takes effect at the end of the first frame. After 3 s the static drop is still
		// at y 2 and has a BoxCollider again.
		Object.Destroy(primitives);
		Run(3);
		Assert.True(scene.Drops[0] == null);
		Assert.Equal(2f, scene.Drops[1].transform.position.y);
		Assert.NotNull(scene.Drops[1].GetComponent<BoxCollider>());
	}

	[Fact]
	public void SpecialBlocks_MapTheFiveIdsInOrder_15And16AreChests() {
		Example.BuildScene(false);
		Run(0.1f);
		int[] ids = { 11, 12, 14, 15, 16 };
		for (int i = 0; i < ids.Length; i++) {
			Assert.Same(SpecialBlocks.currentSpecialBlocksManager.AllSpecialBlocks[i].SpecialObject, SpecialBlocks.GetSpecialBlock(ids[i]));
			Assert.Equal(0.1f * i, SpecialBlocks.GetSpecialBlockOffset(ids[i]).y);
			Assert.True(SpecialBlocks.IsSpecialBlock(ids[i]));
			Assert.Equal(i >= 3, SpecialBlocks.IsSpecialBlockAChest(ids[i]));
		}
		// 13 falls between listed ids but has no entry: a null prefab, neither special nor a
		// chest, and a zero offset.
		Assert.Equal(((GameObject)null, false, false, 0f), (SpecialBlocks.GetSpecialBlock(13), SpecialBlocks.IsSpecialBlock(13), SpecialBlocks.IsSpecialBlockAChest(13), SpecialBlocks.GetSpecialBlockOffset(13).y));
	}

	[Fact]
	public void Inventory_AddsOntoAStack_ThenAnEmptySlot_FullGivesFalseAndKeepsAll() {
		PlayerIO player = Example.BuildScene(false).Player;
		player.Inventory = new[] { Stack(5, 63), Stack(0, 0) };
		// 63 + 1 fits the 64 cap. 64 + 2 does not, so the 2 start a new stack in the empty slot.
		// Once both slots are full, adding fails and nothing changes.
		Assert.True(player.AddItemToInventory(5, 1));
		Assert.Equal(64, player.Inventory[0].Amount);
		Assert.True(player.AddItemToInventory(5, 2));
		Assert.Equal((5, 2), (player.Inventory[1].ItemId, player.Inventory[1].Amount));
		player.Inventory[1] = Stack(7, 64);
		Assert.False(player.AddItemToInventory(5, 1));
		Assert.Equal(new[] { (5, 64), (7, 64) }, player.Inventory.Select(s => (s.ItemId, s.Amount)));
	}

	[Fact]
	public void Inventory_TexturePosIsTheAtlasCellOfA1BasedId() {
		PlayerIO player = Example.BuildScene(false).Player;
		// For 18 the expected values match row 1: column 18 - 16 - 1 = 1, so x is 0.0625 and y is
		// 1 - 0.0625 * 2 = 0.875. For 16 they match row 0: column 15, giving 0.9375 on both axes.
		Assert.Equal(new Vector2(0.0625f, 0.875f), player.GetTexturePosByItemID(18));
		Assert.Equal(new Vector2(0.9375f, 0.9375f), player.GetTexturePosByItemID(16));
	}
}
