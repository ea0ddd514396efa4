using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows the selected inventory slot's item as a child of this object: a special-block prefab, a
/// cube textured from the block atlas, or a flat or voxel-extruded item icon.
/// </summary>
public class DisplayItem : MonoBehaviour {

	public int itemid;
	int olditemid;
	public Texture BlockGrid;
	public Texture2D          ItemGrid;


	protected Mesh visualMesh;           // The created mesh
	protected MeshRenderer meshRenderer; // The object's MeshRenderer component
	protected MeshFilter   meshFilter;   // The object's MeshFilter component
	public Texture2D       TextureToShow;      // The actual texture we will be using
	public float           alphaCutoff=0.3f;  // Used to determine which pixels in the source texture have collisions
	public int             ItemResolution=32;

	void Update(){
		itemid = PlayerIO.currentPlayerIO.Inventory [PlayerIO.currentPlayerIO.selectedSlot].ItemId;
		// Rebuilds only when the selected id changes, so the child object and its material are
		// created once per switch, not every frame.
		if (olditemid == itemid)
			return;
		if (itemid != 0) {
			// Only the first child is removed, which relies on this object holding at most the one
			// hand item.
			if (this.transform.childCount > 0) {
				Destroy (this.transform.GetChild (0).GetComponent<MeshRenderer> ().material);
				Destroy (this.transform.GetChild (0).gameObject);
			}
			olditemid = itemid;
			GameObject obj;
			if (SpecialBlocks.IsSpecialBlock (itemid)) {
				obj = (GameObject)Instantiate (SpecialBlocks.GetSpecialBlock (itemid), this.transform.position, this.transform.rotation);
				// The copied prefab is only for display, so its chest behaviour and child objects
				// are stripped before use.
				Destroy (obj.gameObject.GetComponent<ItemChest> ());
				foreach (Transform childt in obj.transform) {
					Destroy (childt.gameObject);
				}
				obj.transform.localScale = new Vector3 (0.1f, 0.1f, 0.1f);
			} else {
				obj = GameObject.CreatePrimitive (PrimitiveType.Cube);
				obj.transform.position = this.transform.position;
				obj.transform.rotation = this.transform.rotation;
				obj.transform.localScale = new Vector3 (0.1f, 0.1f, 0.1f);
			}
			obj.transform.parent = this.transform;
			// The hand item needs no collider; removing it keeps it from blocking raycasts or
			// bumping the player.
			Destroy (obj.GetComponent<BoxCollider> ());
			obj.name = "ItemInHand";
			MeshRenderer meshrender= obj.GetComponent<MeshRenderer> ();

			meshrender.material = new Material (Shader.Find ("Unlit/Transparent Cutout"));
			meshrender.receiveShadows = false;
			meshrender.material.SetTextureScale ("_MainTex", new Vector2 (0.0625f, 0.0625f));
			// Ids above 256 are items and index the item atlas from 1 after subtracting 256; lower
			// ids index the block atlas.
			if (itemid > 256) {
				itemid -= 256;
				if (PlayerIO.currentPlayerIO.Show3DItem) {
					
					Destroy (meshrender.material);
					meshrender.material =new Material ( Shader.Find ("Standard"));
					obj.transform.localScale = new Vector3 (0.005f, 0.005f, 0.005f);
					meshRenderer=obj.GetComponent<MeshRenderer> ();
					meshFilter=obj.GetComponent<MeshFilter> ();
					Destroy (TextureToShow);
					TextureToShow = new Texture2D (ItemResolution, ItemResolution);
					// Atlas cell from a 1-based id in a 16x16 grid: id 18 gives row 1, column 1,
					// so xx = 0.0625 and yy = 1 - 0.0625*2 = 0.875, measured from the top.
					float row = RoundFloatDown (itemid / 16f);
					float column = itemid - row * 16 - 1;
					float xx = Mathf.Abs (0.0625f * column);
					float yy = Mathf.Abs (1 - 0.0625f * (RoundFloatDown (((itemid) / 16f)) + 1));
					// SetPixels copies the whole tile on each pass, so the loops give the same
					// result as one call.
					for (int x = 0; x < TextureToShow.width; x++) {
						for (int y = 0; y < TextureToShow.height; y++) {
							// GetPixels reads ItemResolution pixels square from the atlas, so
							// ItemGrid must be 16 * ItemResolution wide and high for one tile to
							// match one cell.
							TextureToShow.SetPixels (0, 0, ItemResolution, ItemResolution,ItemGrid.GetPixels(Mathf.RoundToInt( xx*ItemGrid.width),Mathf.RoundToInt( yy*ItemGrid.height),ItemResolution,ItemResolution));
						}
					}

					meshrender.material.SetTextureOffset ("_MainTex", PlayerIO.currentPlayerIO.GetTexturePosByItemID (itemid));
					meshrender.material.SetTextureScale ("_MainTex", new Vector2 (0.0625f, 0.0625f));
					meshrender.material.SetFloat ("_Cutoff", 0f);
					meshrender.material.SetTexture ("_MainTex", ItemGrid);
					obj.transform.localEulerAngles = new Vector3 (0, 104, 0);
					// The voxel mesh replaces the cube's mesh on the same MeshFilter, so
					// meshFilter must be set above before this starts.
					StartCoroutine (CreateVisualMesh (itemid));
				} else {
					obj.transform.localEulerAngles = new Vector3 (0, 0, 0);
					meshrender.material.SetTexture ("_MainTex", ItemGrid);
					// Near-zero X scale flattens the cube to a card, and the cutout threshold
					// hides the icon's transparent pixels.
					obj.transform.localScale = new Vector3 (0.000001f, 0.2f, 0.2f);
					float row =RoundFloatDown (itemid / 16f);
					float column = itemid - row * 16 - 1;
					float xx = Mathf.Abs (0.0625f * column);
					meshrender.material.SetFloat ("_Cutoff", alphaCutoff);
					float yy = Mathf.Abs (1 - 0.0625f * (RoundFloatDown (((itemid) / 16f)) + 1)) ;
					meshrender.material.SetTextureOffset ("_MainTex", new Vector2 (xx, yy));
				}
			} else {
				obj.transform.localEulerAngles = new Vector3 (0, 0, 0);
				meshrender.material.SetTexture ("_MainTex", BlockGrid);
				obj.transform.localScale = new Vector3 (0.1f, 0.1f, 0.1f);
				float row = RoundFloatDown (itemid / 16f);
				float column = itemid - row * 16 - 1;
				float xx = Mathf.Abs (0.0625f * column);
				float yy = Mathf.Abs (1 - 0.0625f * (RoundFloatDown (((itemid) / 16f)) + 1));
				meshrender.material.SetTextureOffset ("_MainTex", new Vector2 (xx, yy));
			}
			// Layer 10 is the hand layer.
			obj.gameObject.layer = 10;//Hand
		} else {
			if (this.transform.childCount > 0) {
				Destroy (this.transform.GetChild (0).GetComponent<MeshRenderer> ().material);
				Destroy (this.transform.GetChild (0).gameObject);
			}
			olditemid = itemid;
		}
	}

	/// <summary>
	/// Returns the whole part of a non-negative number by counting up from zero. Negative input
	/// returns -1, and large input costs one loop step per unit.
	/// </summary>
	public static float RoundFloatDown(float Number)
	{
		for (float i = 0.0f; i <= Number; i += 1.0f)
		{
			if ((i + 1.0f) == Number)
			{
				return (i);
			}
			if (Number < (i + 1.0f) && Number > (i - 1.0f))
			{
				return (i);
			}
		}
		return (-1);
	}

	/// <summary>
	/// Extrudes each opaque pixel of TextureToShow into a unit voxel, adding side faces only where
	/// a neighbour is transparent or off the texture, plus a front and back face.
	/// </summary>
	public virtual IEnumerator CreateVisualMesh(int itemid){
		Destroy (visualMesh);
		visualMesh = new Mesh();
		// List of vertex locations, uv coordinates, and triangles
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs   = new List<Vector2>();
		List<int>     tris  = new List<int>();
		int z=0; 
		for (int x = 0; x < TextureToShow.width; x++) {
			for (int y = 0; y < TextureToShow.height; y++) {
				// We don't need to bother building geometry for pixels with alpha below the threshold
				if (TextureToShow.GetPixel(x, y).a <alphaCutoff)continue;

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
		// GetPixel is read before the bounds check; out-of-range reads never decide the result
		// because the range test returns first.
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
		// Vertices are appended, so the new quad's triangle indices start at the current vertex
		// count.
		int index = verts.Count;

		Vector2 uvCorner = new Vector2(1f / TextureToShow.width, 1f / TextureToShow.height);
		// Each UV sits at the pixel centre with a tiny spread, so the whole face samples a single
		// texel colour.
		Vector2 uvPos    = new Vector2(uvCorner.x * x+uvCorner.x/2, uvCorner.y * y+uvCorner.y/2);
		Vector2 uvOffset = new Vector2(0.00001f, 0.00001f);

		verts.Add(corner);
		verts.Add(corner + up);
		verts.Add(corner + up + right);
		verts.Add(corner + right);

		uvs.Add(uvPos);
		uvs.Add(new Vector2(uvPos.x,             uvPos.y + uvOffset.y));
		uvs.Add(new Vector2(uvPos.x+ uvOffset.x, uvPos.y + uvOffset.y));
		uvs.Add(new Vector2(uvPos.x+ uvOffset.x, uvPos.y));

		// The two windings make the quad face opposite directions, letting one routine build both
		// sides of a voxel.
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
