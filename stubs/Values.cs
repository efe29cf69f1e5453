// Stand-in for the Unity engine's value types, saved preferences and images (UnityEngine and
// UnityEngine.U2D), which no registry serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 one { get { return new Vector2(1, 1); } }
        public static Vector2 operator *(Vector2 v, float f) { return new Vector2(v.x * f, v.y * f); }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class ColorUtility
    {
        /// <summary>"#RRGGBB" or "#RRGGBBAA"; anything else gives false and a colour of zero.</summary>
        public static bool TryParseHtmlString(string html, out Color color)
        {
            color = new Color();
            // Only the two hex forms are accepted here; Unity also takes #RGB, #RGBA and colour
            // names such as red.
            if (html == null || !html.StartsWith("#") || (html.Length != 7 && html.Length != 9)) return false;
            if (!uint.TryParse(html.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out uint value)) return false;
            if (html.Length == 7) value = value << 8 | 0xFF;
            color = new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }

    /// <summary>
    /// Keys live in the text file that PLAYERPREFS_FILE names (PlayerPrefs.txt in the working folder
    /// when unset), read when first needed and written on every Set.
    /// </summary>
    public static class PlayerPrefs
    {
        static string path;
        static Dictionary<string, string> keys;

        static Dictionary<string, string> Keys()
        {
            string file = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.txt";
            if (file != path)
            {
                path = file;
                keys = File.Exists(file) ? File.ReadAllLines(file).Select(line => line.Split('\t', 2)).ToDictionary(kv => kv[0], kv => kv[1]) : new Dictionary<string, string>();
            }
            return keys;
        }

        public static int GetInt(string key)
        {
            return int.TryParse(GetString(key), out int value) ? value : 0;
        }

        public static string GetString(string key)
        {
            return Keys().TryGetValue(key, out string value) ? value : "";
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static void SetString(string key, string value)
        {
            Keys()[key] = value;
            // Unity keeps changes in memory and writes them on PlayerPrefs.Save or when the
            // application quits; here each Set rewrites the whole file.
            File.WriteAllLines(path, keys.Select(kv => kv.Key + "\t" + kv.Value));
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        readonly int width;
        readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        /// <summary>The block's rows from the bottom up, each left to right.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            colors.CopyTo(pixels, 0);
        }

        /// <summary>There is no graphics card to upload to.</summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect textureRect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot argument is dropped; Unity's Sprite keeps it.
            return new Sprite { texture = texture, textureRect = rect };
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        readonly List<Sprite> sprites = new List<Sprite>();

        /// <summary>How a scene or a test puts sprites into the atlas.</summary>
        public void Add(params Sprite[] added)
        {
            sprites.AddRange(added);
        }

        public Sprite GetSprite(string name)
        {
            // Returns the stored sprite itself; Unity's GetSprite returns a new copy on each call,
            // with (Clone) added to its name.
            return sprites.FirstOrDefault(sprite => sprite.name == name);
        }
    }
}
