// Stand-in for TextMeshPro (TMPro): text, font, colour, outline and per-character state; the mesh is a row of quads, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public static class ShaderUtilities
    {
        public static readonly int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        public static readonly int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
    }

    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color color)
        {
            topLeft = topRight = bottomLeft = bottomRight = color;
        }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public bool isVisible;
        public int vertexIndex;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    // The size of the text box.
    public class TextContainer
    {
        public float width;
        public float height;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = string.Empty;
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public int maxVisibleCharacters = 99999;
        public bool enableVertexGradient;
        public VertexGradient colorGradient = new VertexGradient(Color.white);
        public readonly TextContainer textContainer = new TextContainer();
        Material m_sharedMaterial;
        Material m_fontMaterial;
        float m_outlineWidth;
        Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        TMP_TextInfo m_textInfo = new TMP_TextInfo();
        Mesh m_mesh;
        bool m_havePropertiesChanged = true;

        public string text
        {
            get { return m_text; }
            set
            {
                m_text = value;
                m_havePropertiesChanged = true;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public Material fontSharedMaterial
        {
            get
            {
                if (m_sharedMaterial == null)
                {
                    // With no material set, this makes a fresh distance-field material and ignores
                    // font, whereas TextMeshPro takes the assigned font asset's material.
                    m_sharedMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
                }
                return m_sharedMaterial;
            }
            set { m_sharedMaterial = value; }
        }

        // As in TextMeshPro, reading this makes an instance of the shared material that then becomes the shared one.
        public Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null || m_fontMaterial != m_sharedMaterial)
                {
                    m_fontMaterial = new Material(fontSharedMaterial);
                    m_sharedMaterial = m_fontMaterial;
                }
                return m_fontMaterial;
            }
            set { m_sharedMaterial = m_fontMaterial = value; }
        }

        public float outlineWidth
        {
            get { return m_outlineWidth; }
            set
            {
                m_outlineWidth = value;
                fontMaterial.SetFloat(ShaderUtilities.ID_OutlineWidth, value);
            }
        }

        public Color32 outlineColor
        {
            get { return m_outlineColor; }
            set
            {
                m_outlineColor = value;
                fontMaterial.SetColor(ShaderUtilities.ID_OutlineColor, value);
            }
        }

        public TMP_TextInfo textInfo
        {
            get { return m_textInfo; }
        }

        public Mesh mesh
        {
            get
            {
                if (m_mesh == null)
                {
                    m_mesh = new Mesh();
                }
                return m_mesh;
            }
        }

        // Lays the characters out (rich text tags left out) as quads of half the font size in width, one row per line.
        public void ForceMeshUpdate()
        {
            List<TMP_CharacterInfo> characters = new List<TMP_CharacterInfo>();
            List<Vector3> vertices = new List<Vector3>();
            float x = 0f;
            float y = 0f;
            string source = m_text ?? string.Empty;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                // Any text from '<' to the next '>' is dropped as a tag, even a name TextMeshPro
                // does not know; TextMeshPro shows an unknown tag as plain text.
                int tagEnd = c == '<' ? source.IndexOf('>', i) : -1;
                if (tagEnd > 0)
                {
                    i = tagEnd;
                    continue;
                }
                TMP_CharacterInfo info = new TMP_CharacterInfo { character = c, index = i, isVisible = !char.IsWhiteSpace(c), vertexIndex = vertices.Count };
                characters.Add(info);
                if (c == '\n')
                {
                    x = 0f;
                    y -= fontSize;
                    continue;
                }
                // Every character advances half the font size, where TextMeshPro takes each
                // glyph's advance and size from the font asset.
                float advance = fontSize * 0.5f;
                if (info.isVisible)
                {
                    vertices.Add(new Vector3(x, y, 0f));
                    vertices.Add(new Vector3(x, y + fontSize, 0f));
                    vertices.Add(new Vector3(x + advance, y + fontSize, 0f));
                    vertices.Add(new Vector3(x + advance, y, 0f));
                }
                x += advance;
            }
            m_textInfo.characterCount = characters.Count;
            m_textInfo.characterInfo = characters.ToArray();
            // Only vertex positions are set, with no triangles, colours or uvs, so colour,
            // colorGradient and maxVisibleCharacters leave the mesh unchanged, unlike TextMeshPro,
            // which writes all of them.
            mesh.vertices = vertices.ToArray();
            m_havePropertiesChanged = false;
        }

        internal override void EngineUpdate()
        {
            if (m_havePropertiesChanged)
            {
                ForceMeshUpdate();
            }
        }
    }

    public class TextMeshPro : TMP_Text
    {
        public bool isOverlay;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
