// Stand-in for Unity's rendering assets and components (Texture, Texture2D, Sprite, Material, Renderer,
// SpriteRenderer, Canvas, CanvasGroup): nothing is drawn. Assets are blank placeholders; components keep their settings.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        static Texture2D s_whiteTexture;

        public Texture2D() : this(4, 4) { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_whiteTexture == null) s_whiteTexture = new Texture2D(4, 4) { name = "UnityWhite" };
                return s_whiteTexture;
            }
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = texture != null ? texture.name : string.Empty };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) { _colors[name] = value; }
    }

    public class Renderer : Component
    {
        Material[] _materials;

        // the renderer's own copies of its materials: one blank material until some are set
        public Material[] materials
        {
            get { if (_materials == null) _materials = new[] { new Material { name = name + " (Instance)" } }; return _materials; }
            set { _materials = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        // no layout is done here: nothing to bring up to date
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
