/*
 * Maps per-tile UV coordinates into a grid of equal tiles on one atlas texture, and cuts sprites
 * out of that grid. Columns, Rows and ResourcePath are serialised to XML while Material is not, so
 * after deserialising, LoadResource must be called before CreateSprite.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using UnityEngine.UI;

namespace Geometry
{
	[XmlType("TextureAtlasGrid")]
	public class TextureAtlasGrid
	{
		[XmlIgnore]
		public Material Material { get; set; }
		[XmlElement]
		public int Columns { get; set; }
		[XmlElement]
		public int Rows { get; set; }
		[XmlElement]
		public string ResourcePath { get; set; }

		public TextureAtlasGrid() {
			this.Columns = 1;
			this.Rows = 1;
		}

		public TextureAtlasGrid(int c, int r) {
			this.Columns = c;
			this.Rows = r;
		}

		public TextureAtlasGrid(int c, int r, Material mat) {
			this.Columns = c;
			this.Rows = r;
			this.Material = mat;
		}

		public float TileWidth { get { return 1.0f / this.Columns; } }
		public float TileHeight { get { return 1.0f / this.Rows; } }

		

		public void LoadResource() {
			this.Material = Resources.Load<Material>(this.ResourcePath);
		}

		/// <summary>
		/// The tile column is index % Columns and the row is index / Columns, with row 0 at the
		/// bottom of UV space. Example: with 4 columns, 2 rows, index 5 and uv (0.5, 0.5), the tile
		/// starts at (0.25, 0.5) and the result is (0.375, 0.75). Columns must be positive.
		/// </summary>
		public Vector2 AtlasUV(int textureIndex, Vector2 uv) {
			float tileX = (this.TileWidth * (textureIndex % this.Columns)),
				  tileY = (this.TileHeight * ((textureIndex / this.Columns)));
			return new Vector2(tileX + (this.TileWidth*uv.x), tileY + (this.TileHeight * uv.y));
		}

		//returns a normalized rectangle in {x, y, width, height}
		//https://docs.unity3d.com/ScriptReference/Sprite.Create.html
		public Rect GetRect(int texIndex) {
			Vector2 topLeft = this.AtlasUV(texIndex, new Vector2(1, 1));
			Vector2 bottomLeft = this.AtlasUV(texIndex, new Vector2(0, 0));
			return new Rect(bottomLeft.x, bottomLeft.y, topLeft.x - bottomLeft.x, topLeft.y - bottomLeft.y);
		}

		//patch uvs processor
		public void Process(MeshPatch patch) {
			// Rewrites the patch's UVs in place, so processing the same patch twice maps them
			// again.
			for(int i = 0; i < patch.TextureUV.Count; ++i) {
				patch.TextureUV[i] = this.AtlasUV(patch.TextureIndex, patch.TextureUV[i]);
			}
		}

		public Sprite CreateSprite(int index, Vector2 hotSpot, float pixelToUnits) {
			Texture2D tex = this.Material.mainTexture as Texture2D;
			Rect r = this.GetRect(index);
			// Scales the normalised tile rectangle to pixels of the material's main texture, which
			// must be a Texture2D.
			return Sprite.Create(tex, new Rect(r.x * tex.width, r.y * tex.height, r.width * tex.width, r.height * tex.height), hotSpot, pixelToUnits);
		}
	}
}
