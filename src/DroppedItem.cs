using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A dropped item stack: falls until grounded, spins, is picked into the player's inventory once
/// close enough, and is destroyed after ten minutes.
/// </summary>
public class DroppedItem : MonoBehaviour {

	public ItemStack ItemInfo;
	public Texture BlockGrid;
	public Texture2D          ItemGrid;

	private Vector3 spawnpoint;

	public static GameObject Player;
	private float timeLaying;

	private bool IsAlreadyGenerated;

	protected Mesh visualMesh;           // The created mesh
	protected MeshRenderer meshRenderer; // The object's MeshRenderer component
	protected MeshFilter   meshFilter;   // The object's MeshFilter component
	public Texture2D       TextureToShow;      // The actual texture we will be using
	public float           alphaCutoff=0.3f;  // Used to determine which pixels in the source texture have collisions
	public int             ItemResolution=32;

	[HideInInspector]
	public bool staticItem;
	// Use this for initialization
	void Start () {
		spawnpoint = transform.position;
		// An empty stack destroys itself; Destroy takes effect at frame end, so the rest of Start
		// still runs.
		if (ItemInfo.ItemId == 0) {
			Destroy (this.gameObject);
		}
		if (Player == null) {
			Player=GameObject.Find ("PlayerObj");
		}
		if (staticItem == false) {
			// Static items keep their parent; moving ones are collected under the scene's
			// DroppedItems object.
			this.transform.parent=GameObject.Find ("DroppedItems").transform;
		}
		MeshRenderer meshrender= this.GetComponent<MeshRenderer> ();

		meshrender.material.shader=Shader.Find ("Transparent/Cutout/Diffuse");
		meshrender.material.SetFloat ("_Cutoff", 0.1f);
		meshrender.material.SetTextureScale ("_MainTex", new Vector2 (0.0625f, 0.0625f));
		int itemid = ItemInfo.ItemId;

		if (ItemInfo.ItemId > 256) {
			itemid -= 256;
			if (PlayerIO.currentPlayerIO.Show3DItem) {
				this.transform.localScale = new Vector3 (0.01f, 0.01f, 0.02f);

				meshRenderer = this.GetComponent<MeshRenderer>();
				meshFilter = this.GetComponent<MeshFilter>();
				TextureToShow = new Texture2D(ItemResolution, ItemResolution);


				float row = DisplayItem.RoundFloatDown (itemid / 16f);
				float column = itemid - row * 16 - 1;
				float xx = Mathf.Abs (0.0625f * column);
				float yy = Mathf.Abs (1 - 0.0625f * (DisplayItem.RoundFloatDown (((itemid) / 16f)) + 1));
				for (int x = 0; x < TextureToShow.width; x++) {
					for (int y = 0; y < TextureToShow.height; y++) {
						TextureToShow.SetPixels (0, 0, ItemResolution, ItemResolution,ItemGrid.GetPixels(Mathf.RoundToInt( xx*ItemGrid.width),Mathf.RoundToInt( yy*ItemGrid.height),ItemResolution,ItemResolution));
					}
				}
				meshrender.material.SetTextureOffset ("_MainTex", new Vector2 (0, 0));
				meshrender.material.SetTextureScale ("_MainTex", new Vector2 (1, 1));
				meshrender.material.SetFloat ("_Cutoff", 0f);
				meshrender.material.SetTexture ("_MainTex", TextureToShow);
				// Always false here, so this block runs on each Start and overwrites the texture
				// and material values set just above.
				if (IsAlreadyGenerated == false) {
						IsAlreadyGenerated = true;
						 TextureToShow = new Texture2D(ItemResolution, ItemResolution);
							row = DisplayItem.RoundFloatDown (itemid / 16f);
							column = itemid - row * 16 - 1;
							xx = Mathf.Abs (0.0625f * column);
							yy = Mathf.Abs (1 - 0.0625f * (DisplayItem.RoundFloatDown (((itemid) / 16f)) + 1));
						for (int x = 0; x < TextureToShow.width; x++) {
								for (int y = 0; y < TextureToShow.height; y++) {
									TextureToShow.SetPixels (0, 0, ItemResolution, ItemResolution, ItemGrid.GetPixels (Mathf.RoundToInt (xx * ItemGrid.width), Mathf.RoundToInt (yy * ItemGrid.height), ItemResolution, ItemResolution));
								}
							}

							meshrender.material.SetTextureOffset ("_MainTex", PlayerIO.currentPlayerIO.GetTexturePosByItemID (itemid));
							meshrender.material.SetTextureScale ("_MainTex", new Vector2 (0.0625f, 0.0625f));
							meshrender.material.SetFloat ("_Cutoff", 0);
							meshrender.material.SetTexture ("_MainTex", ItemGrid);
				} 
					this.transform.localEulerAngles=(new Vector3 (0, 110, 0));

				StartCoroutine (CreateVisualMesh (itemid));

			} else {
				
				this.transform.localScale = new Vector3 (0.3f, 0.3f, 0.0001f);
				meshrender.material.SetTexture ("_MainTex", ItemGrid);
				float row = DisplayItem.RoundFloatDown (itemid / 16f);
				float column = itemid - row * 16 - 1;
				float xx = Mathf.Abs (0.0625f * column);
				float yy = Mathf.Abs (1 - 0.0625f * (DisplayItem.RoundFloatDown (((itemid) / 16f)) + 1));
				meshrender.material.SetTextureOffset ("_MainTex", new Vector2 (xx, yy));
			}

		} else {
			this.transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
			meshrender.material.SetTexture ("_MainTex", BlockGrid);
			// The small offset puts ids that are exact multiples of 16 in the row before, e.g. id
			// 16 gives row 0 instead of 1.
			float row = DisplayItem.RoundFloatDown (itemid / 16f-0.01f);
			float column = itemid - row * 16 - 1;
			float xx = Mathf.Abs (0.0625f * column);
			float yy = Mathf.Abs (1 - 0.0625f * (DisplayItem.RoundFloatDown (((itemid) / 16f)) + 1));
			meshrender.material.SetTextureOffset ("_MainTex", new Vector2 (xx, yy));
			if (SpecialBlocks.IsSpecialBlock (itemid)) {
				// Special blocks reuse the prefab's shared mesh so the drop has the block's shape.
				this.GetComponent<MeshFilter> ().sharedMesh = SpecialBlocks.GetSpecialBlock (itemid).GetComponent<MeshFilter> ().sharedMesh;
			}
		}         
		if (staticItem == true) {
			this.gameObject.AddComponent<BoxCollider> ();
			if (ItemInfo.ItemId > 256) {
				this.transform.localEulerAngles=(new Vector3 (90, this.transform.localEulerAngles.y-20, 0));
			}
		} else {
			// Layer 2 is Ignore Raycast, so moving drops do not stop the player's block picking.
			this.gameObject.layer = 2;//ignore raycast
		}
	}

	private bool isGrounded(){
		// Ground check: anything within 0.3 units below counts as ground.
		if (Physics.Raycast (this.transform.position, this.transform.TransformDirection (new Vector3 (0, -1, 0)), 0.3f)) {
			return true;
		} else {
			return false;
		}
	}

	// Update is called once per frame
	void Update () {
		// Frozen while the cursor is unlocked, which also pauses the pickup delay and lifetime
		// timers.
		if (Cursor.lockState==CursorLockMode.Locked && staticItem == false) {
			if (isGrounded ()) {
				this.transform.Rotate (0f, 20f * Time.deltaTime, 0f);
			} else {
				this.transform.position -= new Vector3 (0, 2 * Time.deltaTime, 0f);
			}
			// Pickup waits two seconds after spawning so a freshly dropped item is not taken
			// straight back.
			if (timeLaying >= 2 && Vector3.Distance (this.transform.position, Player.transform.position) <= 1.5f) {
				int added = 0;
				// Adds one unit at a time so a full inventory takes part of the stack and the rest
				// stays on the ground.
				for (int i = 0; i < ItemInfo.Amount; i++) {
					if (	PlayerIO.currentPlayerIO.AddItemToInventory (ItemInfo.ItemId, 1)) {
						added++;
					}
				}
				// The sound plays only when something goes into the inventory.
				if (added > 0)
					PlayerIO.currentPlayerIO.GetComponent<AudioSource>().PlayOneShot(PlayerIO.currentPlayerIO.GameSounds[1].File);
				if (added == ItemInfo.Amount) {
					Destroy (this.gameObject);
				} else {
					ItemInfo.Amount -= added;
				}
			}
			// 600 seconds of unpaused time before the drop expires.
			if (timeLaying >= 60f*10f) {
				Destroy (this.gameObject);
			}
			// Falling below y = 0 puts the item back just above where it spawned.
			if (this.transform.position.y < 0) {
				this.transform.position = spawnpoint + new Vector3 (0, 0.1f, 0);
			}
			timeLaying += Time.deltaTime;
		}
	}

	public virtual IEnumerator CreateVisualMesh(int itemid){
		visualMesh = new Mesh();
		// List of vertex locations, uv coordinates, and triangles
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs   = new List<Vector2>();
		List<int>     tris  = new List<int>();
		int z=0;
		for (int x = 0; x < TextureToShow.width; x++) {
			for (int y = 0; y < TextureToShow.height; y++) {
				// We don't need to bother building geometry for pixels with alpha below the threshold
				if (TextureToShow.GetPixel(x, y).a < alphaCutoff)continue;
				// We will build our surfaces on the negative side of each individual face, so if one is transparent, we must build a face
				if (IsTransparent(x-1, y)) BuildFace(x, y, new Vector3(x , y , z), Vector3.up, Vector3.forward, false, verts, uvs, tris);
				if (IsTransparent(x+1,y)) BuildFace(x, y, new Vector3(x + 1, y , z), Vector3.up, Vector3.forward,  true, verts, uvs, tris);
				if (IsTransparent(x, y-1))BuildFace(x, y, new Vector3(x , y , z), Vector3.forward, Vector3.right,  false, verts, uvs, tris);
				if (IsTransparent(x, y+1))BuildFace(x, y, new Vector3(x , y + 1, z), Vector3.forward, Vector3.right,  true, verts, uvs, tris);

				// We only need one face for our depth values (under the assumption that all depths will be 1)
				if (!IsTransparent(x, y))
				{
					BuildFace(x, y, new Vector3(x , y , z), Vector3.up, Vector3.right, true, verts, uvs, tris);
					BuildFace(x, y, new Vector3(x , y , z + 1), Vector3.up, Vector3.right, false, verts, uvs, tris);
				}
			}
		}
		visualMesh.vertices = verts.ToArray();
		visualMesh.uv       = uvs.ToArray();
		visualMesh.triangles=tris.ToArray();
		// Prepare mesh and assign it to our filter
		visualMesh.RecalculateBounds();
		visualMesh.RecalculateNormals();

		meshFilter.mesh = visualMesh;
		yield return 1;
	}
	/// <summary>
	/// This method checks the supplied pixel, and returns true if the pixel is out of
	/// range of our image, or if it we determine it to be too transparent to be used as collision
	/// </summary>
	/// <param name="x">The x value of the pixel</param>
	/// <param name="y">The y value of the pixel</param>
	/// <returns>True if invalid, false otherwise</returns>
	public virtual bool IsTransparent(int x, int y)
	{
		Color pix = TextureToShow.GetPixel(x, y);
		// Inverted since it's easier to detect invalid pixels
		if (x >= TextureToShow.width || x < 0 || y < 0 || y >= TextureToShow.height) {return true;}
		if (pix.a < alphaCutoff) {return true;}

		return false;
	}

	/// <summary>
	/// Here we are building vertex locations array, uv coordinates array, and copy of triangle indices
	/// while skipping faces if we need to. Let's start!
	/// </summary>
	/// <param name="x">Our current x pixel</param>
	/// <param name="y">Our current y pixel</param>
	/// <param name="corner">Corner vector used to sort of "rotate" the faces as we need to</param>
	/// <param name="up">Normal vector pointing up</param>
	/// <param name="right">Normal vector pointing to the right</param>
	/// <param name="reversed">If true, the faces are oriented backwards</param>
	/// <param name="verts">The verts list</param>
	/// <param name="uvs">The uv coordinates list</param>
	/// <param name="tris">The triangle indices list</param>
	public virtual void BuildFace(int x, int y, Vector3 corner, Vector3 up, Vector3 right, bool reversed, List<Vector3> verts, List<Vector2> uvs, List<int> tris)
	{
		int index = verts.Count;

		Vector2 uvCorner = new Vector2(1f / TextureToShow.width, 1f / TextureToShow.height);
		// Unlike the hand version, UVs take the pixel's lower-left corner, not its centre.
		Vector2 uvPos    = new Vector2(uvCorner.x * x, uvCorner.y * y);
		Vector2 uvOffset = new Vector2(0.001f, 0.001f);

		verts.Add(corner);
		verts.Add(corner + up);
		verts.Add(corner + up + right);
		verts.Add(corner + right);

		uvs.Add(uvPos);
		uvs.Add(new Vector2(uvPos.x,             uvPos.y + uvOffset.y));
		uvs.Add(new Vector2(uvPos.x+ uvOffset.x, uvPos.y + uvOffset.y));
		uvs.Add(new Vector2(uvPos.x+ uvOffset.x, uvPos.y));

		if (reversed)
		{
			tris.Add(index + 0); //1
			tris.Add(index + 1); //2
			tris.Add(index + 2); //3
			tris.Add(index + 2); //3
			tris.Add(index + 3); //4
			tris.Add(index + 0); //1
		}
		else
		{
			tris.Add(index + 1); //2
			tris.Add(index + 0); //1
			tris.Add(index + 2); //3
			tris.Add(index + 3); //4
			tris.Add(index + 2); //3
			tris.Add(index + 0); //1
		}
	}
}
