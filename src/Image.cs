/*
 * Loads a texture by path into a material and draws it, whole or as one tile of a sheet, as a
 * sprite in world space. The constructors that take a path call load, which either reports an
 * image that is already loaded or runs doLoad. doLoad calls onLoad at once when there is no game,
 * and otherwise queues onLoad as a thread message. onLoad reuses or creates a material in the
 * static cache, which is keyed by path, shader and color, and then sets the pixel size and its
 * reciprocals and calls the stored callback. Every draw method culls against a window around the
 * screen center and does nothing until material exists. Pixel sizes become world units by dividing
 * by the system scale, and pixel offsets become texture fractions.
 */
using UnityEngine;
using System.Collections.Generic;

public class Image{
	public Material material = null;
	public Texture2D texture = null;

	public int width;
	public int height;

	/// <summary>
	/// Reciprocals of width and height, set in onLoad. Multiplying a pixel offset by them gives a
	/// 0..1 texture coordinate.
	/// </summary>
	float rWidth;
	float rHeight;

	/// <summary>
	/// Holds materials for every Image instance, keyed by GetHashCode. Images with the same path,
	/// shader and color therefore share one material and texture. Access goes through imageLock.
	/// </summary>
	public static Dictionary<int, Material> cache = new Dictionary<int, Material>();
	public static Dictionary<string, Shader> cacheShaders = new Dictionary<string, Shader>();

	public bool loaded = false;
	public bool failed = false;

	public OnImageLoaded loadCallback = null;

	/// <summary>
	/// Guards cache, because onLoad can run from a queued thread message while reloadImages clears
	/// the cache.
	/// </summary>
	static object imageLock = new object();

	/// <summary>
	/// Only empties the cache, so the next onLoad loads the texture again. Instances that already
	/// hold a material keep using it.
	/// </summary>
	public static void reloadImages() {
		lock(imageLock) {
			cache.Clear();
		}
	}

	public Color color = Color.white;

	/****************************************************************/

	public string path = "";
	public string shader = "Custom/VertexColorUnlit";

	public Image() {}

	public Image(string path, string shader) {
		this.path = path;
		this.shader = shader;
		load(null);
	}

	public Image(string path) {
		this.path = path;
		load(null);
	}

	/// <summary>
	/// Width in world units. For example, 64 pixels at a scale of 32 gives 2.
	/// </summary>
	public float sWidth {
		get { return (float)width / (float)gc.system.scale; }
	}

	public float sHeight {
		get { return (float)height / (float)gc.system.scale; }
	}

	/****************************************************************/

	public void Free() {}

	/// <summary>
	/// Combines path, shader and the color text, so the same file tinted differently gets its own
	/// cache entry.
	/// </summary>
	public override int GetHashCode() {
		return (path + shader + color.ToString()).GetHashCode();
	}

	/// <summary>
	/// Two images count as equal when their path, shader and color strings hash the same.
	/// </summary>
	public override bool Equals(object obj) {
		if (obj is Image) {
			return ((Image)obj).GetHashCode() == GetHashCode();
		}

		return false;
	}

	/*
	 * Loading Code
	 */

	public void load(OnImageLoaded loadCallback) {
		// A loaded image calls back at once with success. Otherwise the callback is stored for
		// onLoad to call once loading finishes.
		if (loaded) {
			if (loadCallback != null) {
				loadCallback(path, true);
			}
		} else if (!loaded) {
			this.loadCallback = loadCallback;
			doLoad();
		}
	}

	void doLoad() {
		// With no game running, the load happens synchronously with an empty message. Otherwise it
		// is deferred through ThreadEvents, so loaded stays false until the message is handled.
		if(gc.game == null) {
			onLoad(new ThreadMessage());
			return;
		}
		ThreadMessage msg = new ThreadMessage();
		msg.eventType = "Image.load";
		msg.callback = onLoad;
		ThreadEvents.AddThreadMessage(msg);
	}

	/// <summary>
	/// Clears both flags so onLoad runs again. The callback stored by the last load is reused.
	/// </summary>
	public void reload() {
		failed = false;
		loaded = false;

		doLoad();
	}

	void onLoad(ThreadMessage msg) {
		// With no game instance, nothing changes and no callback fires, so the image stays
		// unloaded.
		if(EGame.i == null) return;

		Material m = null;
		lock(imageLock) {
			// On a cache hit, the shared material and its main texture are adopted. On a miss, the
			// texture is loaded from content and a new material is cached under this image's key.
			if(!cache.TryGetValue(GetHashCode(), out m)) {
				texture = (Texture2D)gc.system.getContent().Load<Texture2D>(path);

				if(texture != null) {
					Shader s2 = null;

					// Checks cacheShaders first and falls back to Shader.Find by name.
					if(!cacheShaders.TryGetValue(shader, out s2)) {
						s2 = Shader.Find(shader);
					}

					material = new Material(s2);
					material.mainTexture = texture;
					cache.Add(GetHashCode(), material);
				} else {
					// When the texture could not be loaded, this leaves loaded and failed
					// unchanged and calls no callback.
					return;
				}
				
			} else {
				material = m;
				texture = (Texture2D)material.mainTexture;
			}
			
			// The callback runs while imageLock is still held, whether loading succeeded or
			// failed.
			if(material == null) {
				failed = true;
				if (loadCallback != null) {
					loadCallback(path, false);
				}
				
			} else {
				if (texture != null) {
					width = texture.width;
					height = texture.height;
					
					// For example, a 256-pixel-wide texture gives rWidth 0.00390625, so a 64-pixel
					// offset maps to 0.25.
					rWidth = 1 / (float)width;
					rHeight = 1 / (float)height;
				}
				
				loaded = true;
				if (loadCallback != null) {
					loadCallback(path, true);
				}
			}
			
		}		
	}

	Vector2 getWorldScreenCenter() {
		if (gc.system == null) return Vector2.zero;
		return gc.system.WorldScreenCenter;
	}
	
	/// <summary>
	/// When gc.system is null, these getters use defaults: a center of zero, a range of 30 and a
	/// scale of 32.
	/// </summary>
	float getXRange() {
		if (gc.system == null) return 30;
		return gc.system.xRange;
	}
	
	float getYRange() {
		if (gc.system == null) return 30;
		return gc.system.yRange;
	}
	
	public int getScale() {
		if (gc.system == null)return 32;
		return gc.system.scale;
	}

	public void draw(float targetX, float targetY, float pivotX, float pivotY, float rotation, bool flipX, bool flipY) {
		
		Vector2 worldScreenCenter = getWorldScreenCenter();
		
		// Culls when either axis lies outside center ± range. The bounds themselves are inclusive.
		// With center x 100 and range 30, x = 131 is skipped and x = 130 is drawn.
		if (targetX > worldScreenCenter.x + getXRange() ||
		    targetX < worldScreenCenter.x - getXRange()) return;
		
		if (targetY > worldScreenCenter.y + getYRange() ||
		    targetY < worldScreenCenter.y - getYRange()) return;
		
		if(material == null)//we haven't loaded this image yet, don't try to draw it
			return;

		// Binds the material's first pass before the quad is issued. The texture coordinates
		// (0,0)–(1,1) draw the whole image.
		material.SetPass(0);
		WorldRenderer.DrawSprite(new Vector2(targetX, targetY), new Vector2((float)width / gc.system.scale, (float)height / gc.system.scale), new Vector2(0, 0), new Vector2(1, 1), flipX, new Vector2(pivotX, pivotY), rotation, -1, false);
	}
	
	public void draw(float targetX, float targetY, int sourceX, int sourceY, float scaleRatio = 1) {
		
		Vector2 worldScreenCenter = getWorldScreenCenter();

		if (targetX > worldScreenCenter.x + getXRange() ||
		    targetX < worldScreenCenter.x - getXRange()) return;

		if (targetY > worldScreenCenter.y + getYRange() ||
		    targetY < worldScreenCenter.y - getYRange()) return;

		if(material == null)//we haven't loaded this image yet, don't try to draw it
			return;

		material.SetPass(0);

		// The ratio divides the drawn size. A 64-pixel image at scale 32 is 2 units wide, or 1
		// unit with a ratio of 2.
		float scale = getScale() * scaleRatio;

		WorldRenderer.DrawSprite(new Vector2(targetX, targetY), new Vector2((float)width / scale, (float)height / scale), new Vector2(0, 0), new Vector2(1, 1), false, Vector2.zero, 0, -1, false);
	}
	
	public void drawTile(float targetX, float targetY, int tile, int tileWidth, int tileHeight, int sourceWidth, int sourceHeight, float fudge) {
		
		Vector2 worldScreenCenter = getWorldScreenCenter();
		
		if (targetX > worldScreenCenter.x + getXRange() ||
		    targetX < worldScreenCenter.x - getXRange()) return;
		
		if (targetY > worldScreenCenter.y + getYRange() ||
		    targetY < worldScreenCenter.y - getYRange()) return;
		
		if(material == null)//we haven't loaded this image yet, don't try to draw it
			return;
		
		// A tileHeight of 0 means square tiles.
		if(tileHeight == 0) tileHeight = tileWidth;

		// Skips drawing until loading finishes, and when one tile is larger than the whole image.
		if(!loaded || tileWidth > width || tileHeight > height) return;
		 
		// Tiles are numbered left to right, then row by row. With width 256, tileWidth 32,
		// tileHeight 32 and tile 10: 320 % 256 = 64 and floor(320/256) = 1, so the tile's pixel
		// offset is x 64, y 32.
		float sourceX = (Mathf.Floor(tile * tileWidth) % width);
		float sourceY = Mathf.Floor(tile * tileWidth * rWidth) * tileHeight;
		
		Vector2 xyCutoff = new Vector2(sourceX * rWidth, sourceY * rHeight);
		// sourceWidth and sourceHeight scale both the texture span and the drawn size. A block of
		// that many tiles, starting at the indexed tile, is therefore drawn as one quad.
		Vector2 widthHeightCutoff = new Vector2(tileWidth * rWidth * sourceWidth, tileHeight * rHeight * sourceHeight);

		Vector2 drawSize = new Vector2((float)tileWidth / gc.system.scale * sourceWidth, (float)tileHeight / gc.system.scale * sourceHeight);

		WorldRenderer.DrawSprite(new Vector2(targetX, targetY), drawSize, xyCutoff, widthHeightCutoff, false, Vector2.zero, 0, fudge, false);
	}

	public void drawTile(float targetX, float targetY, int tile, int tileWidth, int tileHeight, float pivotX, float pivotY, bool flipX, bool flipY, float rotation, float scaleRatio = 1, float widthCutoff = 1) {

		Vector2 worldScreenCenter = getWorldScreenCenter();

		if (targetX > worldScreenCenter.x + getXRange() ||
		    targetX < worldScreenCenter.x - getXRange()) return;

		if (targetY > worldScreenCenter.y + getYRange() ||
		    targetY < worldScreenCenter.y - getYRange()) return;

		if(material == null)//we haven't loaded this image yet, don't try to draw it
			return;

		if(tileHeight == 0) tileHeight = tileWidth;

		if(!loaded || tileWidth > width || tileHeight > height) return;

		float sourceX = (Mathf.Floor(tile * tileWidth) % width);
		// The expression is all integers, so the division already truncates and Floor changes
		// nothing. The row matches the other overloads.
		float sourceY = Mathf.Floor(tile * tileWidth / width) * tileHeight;

		Vector2 xyCutoff = new Vector2(sourceX / width, sourceY / height);
		// widthCutoff trims both the texture span and the drawn width. A value of 0.5 shows the
		// left half of the tile at half width.
		Vector2 widthHeightCutoff = new Vector2((float)tileWidth / width * widthCutoff, (float)tileHeight / height);
		
		// Here scaleRatio multiplies the drawn size, so a ratio of 2 doubles it.
		WorldRenderer.DrawSprite(new Vector2(targetX, targetY), new Vector2((float)tileWidth / getScale() * widthCutoff, (float)tileHeight / getScale()) * scaleRatio, xyCutoff, widthHeightCutoff, flipX, new Vector2(pivotX, pivotY), rotation, -1, flipY);
	}
	
	public void drawTile(float targetX, float targetY, int tile, int tileWidth, int tileHeight, bool flipX, bool flipY, float fudgeOverride = -1, float topTweak = 0, float rotation = 0, float pivotX = 0, float pivotY = 0) {
		
		Vector2 worldScreenCenter = getWorldScreenCenter();
		
		// This overload reads gc.system directly instead of the fallback getters, so it needs
		// gc.system to be set.
		if (targetX > worldScreenCenter.x + gc.system.xRange ||
		    targetX < worldScreenCenter.x - gc.system.xRange) return;
		
		if (targetY > worldScreenCenter.y + gc.system.yRange ||
		    targetY < worldScreenCenter.y - gc.system.yRange) return;
		
		if(material == null)//we haven't loaded this image yet, don't try to draw it
			return;

		if(tileHeight == 0) tileHeight = tileWidth;

		if(!loaded || tileWidth > width || tileHeight > height) return;

		float sourceX = (Mathf.Floor(tile * tileWidth) % width);
		// topTweak shifts the source row down by that many pixels before converting to a texture
		// coordinate.
		float sourceY = Mathf.Floor(tile * tileWidth * rWidth) * tileHeight + topTweak;

		Vector2 xyCutoff = new Vector2(sourceX * rWidth, sourceY * rHeight);
		Vector2 widthHeightCutoff = new Vector2(tileWidth * rWidth, tileHeight * rHeight);

		WorldRenderer.DrawSprite(new Vector2(targetX, targetY), new Vector2((float)tileWidth / gc.system.scale, (float)tileHeight / gc.system.scale), xyCutoff, widthHeightCutoff, flipX, new Vector2(pivotX, pivotY), rotation, fudgeOverride, flipY);
	}

	public void drawTile(BetterList<Vector3> verts, BetterList<Vector2> uvs, float targetX, float targetY, int tile, int tileWidth, int tileHeight, bool flipX, bool flipY, float fudgeOverride = -1, float topTweak = 0, float rotation = 0, float pivotX = 0, float pivotY = 0) {
		
		Vector2 worldScreenCenter = getWorldScreenCenter();
		
		if (targetX > worldScreenCenter.x + gc.system.xRange ||
		    targetX < worldScreenCenter.x - gc.system.xRange) return;
		
		if (targetY > worldScreenCenter.y + gc.system.yRange ||
		    targetY < worldScreenCenter.y - gc.system.yRange) return;
		
		if(material == null)//we haven't loaded this image yet, don't try to draw it
			return;

		if(tileHeight == 0) tileHeight = tileWidth;

		if(!loaded || tileWidth > width || tileHeight > height) return;
		 
		float sourceX = (Mathf.Floor(tile * tileWidth) % width);
		float sourceY = Mathf.Floor(tile * tileWidth * rWidth) * tileHeight + topTweak;
		
		Vector2 xyCutoff = new Vector2(sourceX * rWidth, sourceY * rHeight);
		Vector2 widthHeightCutoff = new Vector2(tileWidth * rWidth, tileHeight * rHeight);
		
		// Uses the same tile math, but passes the caller's vertex and UV lists and this image's
		// color to DrawSpriteBatch.
		WorldRenderer.DrawSpriteBatch(verts, uvs, new Vector2(targetX, targetY), new Vector2((float)tileWidth / gc.system.scale, (float)tileHeight / gc.system.scale), Vector2.zero, color, xyCutoff, widthHeightCutoff, flipX, new Vector2(pivotX, pivotY), rotation, fudgeOverride, flipY);
	}
}
