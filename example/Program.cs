/*
 * Builds a small game scene in code and runs it frame by frame from the command line, printing
 * what the game's scripts do. BuildScene empties the engine's scene and creates its objects in a
 * fixed order. Main parses the stacks to drop, locks the cursor, and steps 0.1 s frames with one
 * pause from 0.6 s to 2.6 s. Each frame it prints the recorded sounds and compares each drop with
 * the previous frame to report landing, partial pick-up and removal. At the end it selects each
 * slot in turn to print what the hand shows, then prints the special-block lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: does the engine's part. It builds the scene that the game's scene holds, locks the
/// cursor as the game does when play begins, steps frames of 0.1 s and prints what the scripts do.
/// </summary>
public class Example {
	public PlayerIO Player;
	public DisplayItem Hand;
	public AmbientSound Birds;
	public List<DroppedItem> Drops = new List<DroppedItem>();

	/// <summary>Builds the scene in the game's order; the stand-in starts the scripts in creation order.</summary>
	public static Example BuildScene(bool show3D, params ItemStack[] stacks) {
		// Clearing first makes each BuildScene call start from an empty scene, so the tests can
		// call it again without old objects remaining.
		Engine.Clear();
		Example scene = new Example();
		// Blank placeholder art: every pixel opaque white.
		Texture2D blockGrid = Blank("BlockGrid", 256), itemGrid = Blank("ItemGrid", 512);

		SpecialBlocks special = new GameObject("SpecialBlocks").AddComponent<SpecialBlocks>();
		// Prefabs are stored by index. Index 3 and 4 (ids 15 and 16) get an ItemChest and a child
		// named Lid. Index i gets a y offset of 0.1 * i, so id 14 at index 2 gets 0.2.
		int[] ids = { 11, 12, 14, 15, 16 };
		special.AllSpecialBlocks = new SpecialBlocksDefine[ids.Length];
		for (int i = 0; i < ids.Length; i++) {
			GameObject prefab = new GameObject("Block" + ids[i]);
			prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Block" + ids[i] + "Mesh" };
			prefab.AddComponent<MeshRenderer>();
			if (i >= 3) {
				prefab.AddComponent<ItemChest>();
				new GameObject("Lid").transform.parent = prefab.transform;
			}
			special.AllSpecialBlocks[i] = new SpecialBlocksDefine { SpecialObject = prefab, offset = new Vector3(0, 0.1f * i, 0) };
		}

		GameObject playerObj = new GameObject("PlayerObj");
		playerObj.transform.position = new Vector3(0, 1, 0);
		scene.Player = playerObj.AddComponent<PlayerIO>();
		scene.Player.Inventory = Enumerable.Range(0, 9).Select(i => new ItemStack()).ToArray();
		scene.Player.GameSounds = new[] { new GameSound { File = new AudioClip { name = "step" } }, new GameSound { File = new AudioClip { name = "pickup" } } };
		scene.Player.Show3DItem = show3D;
		playerObj.AddComponent<AudioSource>();
		GameObject hand = new GameObject("Hand");
		hand.transform.position = new Vector3(0.4f, 0.6f, 0.5f);
		hand.transform.parent = playerObj.transform;
		scene.Hand = hand.AddComponent<DisplayItem>();
		scene.Hand.BlockGrid = blockGrid;
		scene.Hand.ItemGrid = itemGrid;

		GameObject ambient = new GameObject("Ambient");
		ambient.AddComponent<AudioSource>();
		scene.Birds = ambient.AddComponent<AmbientSound>();
		scene.Birds.BirdSounds = new[] { "robin", "blackbird", "wren" }.Select(n => new AudioClip { name = n }).ToArray();

		new GameObject("DroppedItems");
		// The ground's box spans -10 to 10 in x and z and -1 to 0 in y, so its top is at y 0 and a
		// drop beyond x 10 has nothing under it.
		GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
		ground.name = "Ground";
		ground.transform.position = new Vector3(0, -0.5f, 0);
		ground.transform.localScale = new Vector3(20, 1, 20);

		for (int i = 0; i < stacks.Length; i++) {
			GameObject drop = GameObject.CreatePrimitive(PrimitiveType.Cube);
			// Drops start at y 2 in rows of five, 0.25 apart: i 0 is at x -0.5, i 4 at x 0.5, and
			// i 5 wraps back to x -0.5.
			drop.transform.position = new Vector3(0.25f * (i % 5) - 0.5f, 2, 0.5f);
			DroppedItem item = drop.AddComponent<DroppedItem>();
			item.ItemInfo = stacks[i];
			item.BlockGrid = blockGrid;
			item.ItemGrid = itemGrid;
			scene.Drops.Add(item);
		}
		return scene;
	}

	static Texture2D Blank(string name, int size) {
		Texture2D texture = new Texture2D(size, size) { name = name };
		texture.SetPixels(0, 0, size, size, Enumerable.Repeat(new Color(1, 1, 1, 1), size * size).ToArray());
		return texture;
	}

	/// <summary>dotnet run --project example -- [--3d] [--seconds N] ID[xAMOUNT]...</summary>
	static void Main(string[] args) {
		float seconds = 20;
		List<ItemStack> stacks = new List<ItemStack>();
		// "--seconds" consumes the next argument as its value. "--3d" is skipped here and read
		// with args.Contains below; any other argument is parsed as a stack.
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--seconds") {
				seconds = float.Parse(args[++i]);
			} else if (args[i] != "--3d") {
				stacks.Add(Stack(args[i]));
			}
		}
		if (stacks.Count == 0) {
			// A block, an item, a chest, an empty stack, and more than the inventory holds.
			stacks = new[] { "3x20", "260x2", "15", "0x4", "5x600" }.Select(Stack).ToList();
		}
		int[] asked = stacks.Select(s => s.ItemId).Distinct().ToArray();
		Example scene = BuildScene(args.Contains("--3d"), stacks.ToArray());
		AudioSource birds = scene.Birds.GetComponent<AudioSource>(), player = scene.Player.GetComponent<AudioSource>();
		string[] names = stacks.Select(s => s.ItemId + "x" + s.Amount).ToArray();
		// Each drop's y from the previous frame. A drop counts as landed on the first locked frame
		// where its y has not changed; unlocked frames are excluded because drops stand still
		// then.
		float[] heights = scene.Drops.Select(d => d.transform.position.y).ToArray();
		bool[] landed = new bool[stacks.Count], gone = new bool[stacks.Count];
		int[] amounts = stacks.Select(s => s.Amount).ToArray();
		// Counts only the frames run with the cursor locked; the removal message treats 600 s of
		// it as expiry.
		float lockedTime = 0;

		SetCursor.Locked();
		for (int frame = 1; frame <= seconds * 10; frame++) {
			float t = frame / 10f;
			if (frame == 6 || frame == 26) {
				// Two seconds of pause: the drops and the birds stand still meanwhile.
				if (frame == 6) SetCursor.UnLocked(); else SetCursor.Locked();
				string where = string.Join(", ", scene.Drops.Where(d => d != null).Select(d => "y " + d.transform.position.y.ToString("0.##")));
				Console.WriteLine($"{t,6:0.0} s: {(frame == 6 ? "paused" : "resumed")}: cursor {Cursor.lockState}, visible {Cursor.visible}; dropped stacks at {where}");
			}
			// Read before Step so each frame is judged by the cursor state it ran under.
			bool locked = Cursor.lockState == CursorLockMode.Locked;
			Engine.Step(0.1f);
			if (locked) lockedTime += 0.1f;
			// An AudioSource keeps every clip it plays. Clearing the list after printing means
			// each sound is printed once, at the time of the frame that played it.
			foreach (AudioClip clip in birds.played) Console.WriteLine($"{t,6:0.0} s: birds: {clip.name}");
			birds.played.Clear();
			foreach (AudioClip clip in player.played) Console.WriteLine($"{t,6:0.0} s: pick-up sound: {clip.name}");
			player.played.Clear();
			for (int i = 0; i < stacks.Count; i++) {
				DroppedItem drop = scene.Drops[i];
				if (gone[i]) continue;
				// A destroyed object compares equal to null, so this catches the frame its Destroy
				// took effect; gone stops it from being reported again.
				if (drop == null) {
					gone[i] = true;
					// The reason is inferred here, not read from the drop: id 0 means an empty
					// stack, 600 s of locked time means expiry, and anything else counts as a
					// pick-up.
					string why = stacks[i].ItemId == 0 ? "removed as an empty stack" : lockedTime >= 600 ? "expired after 600 s" : "picked up";
					Console.WriteLine($"{t,6:0.0} s: stack {names[i]}: {why}");
					continue;
				}
				if (!landed[i] && locked && drop.transform.position.y == heights[i]) {
					landed[i] = true;
					Console.WriteLine($"{t,6:0.0} s: stack {names[i]} landed at y {drop.transform.position.y:0.##} and spins: {Looks(drop.gameObject)}");
				}
				heights[i] = drop.transform.position.y;
				if (drop.ItemInfo.Amount != amounts[i]) Console.WriteLine($"{t,6:0.0} s: stack {names[i]}: partly picked up, {drop.ItemInfo.Amount} stay on the ground");
				amounts[i] = drop.ItemInfo.Amount;
			}
		}

		SetCursor.UnLocked();
		Console.WriteLine("inventory: " + string.Join(", ", scene.Player.Inventory.Select(s => s.ItemId + "x" + s.Amount)));
		// One frame is stepped after each slot change so the hand's script can replace what it
		// shows before the hand's first child is read.
		for (int slot = 0; slot < scene.Player.Inventory.Length; slot++) {
			scene.Player.selectedSlot = slot;
			Engine.Step(0.1f);
			Transform hand = scene.Hand.transform;
			string shown = hand.childCount == 0 ? "empty hand" : Looks(hand.GetChild(0).gameObject);
			Console.WriteLine($"slot {slot} (id {scene.Player.Inventory[slot].ItemId}): {shown}");
		}
		foreach (int id in asked) {
			Console.WriteLine($"id {id}: special {SpecialBlocks.IsSpecialBlock(id)}, chest {SpecialBlocks.IsSpecialBlockAChest(id)}, offset {SpecialBlocks.GetSpecialBlockOffset(id)}");
		}
	}

	/// <summary>
	/// "260x2" gives id 260 with amount 2, and a bare "15" gives amount 1; a part that is not a
	/// number throws from int.Parse.
	/// </summary>
	static ItemStack Stack(string arg) {
		string[] parts = arg.Split('x');
		return new ItemStack { ItemId = int.Parse(parts[0]), Amount = parts.Length > 1 ? int.Parse(parts[1]) : 1 };
	}

	/// <summary>
	/// A mesh with no name is described by its vertex count. An ItemChest or any child is flagged,
	/// since the hand's copy of a chest should have neither.
	/// </summary>
	static string Looks(GameObject obj) {
		Material material = obj.GetComponent<MeshRenderer>().material;
		Mesh mesh = obj.GetComponent<MeshFilter>().sharedMesh;
		string looks = $"{obj.name}, scale {obj.transform.localScale}, shader {material.shader.name}, texture {material.GetTexture("_MainTex").name}, offset {material.GetTextureOffset("_MainTex")}, mesh {mesh.name ?? mesh.vertices.Length + " vertices"}";
		return obj.GetComponent<ItemChest>() == null && obj.transform.childCount == 0 ? looks : looks + ", with ItemChest or children";
	}
}
