// Stand-in for UnityEngine.LayerMask (Unity engine): layer bit mask and the layer-name table.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        /// <summary>
        /// Layer names come from this static table, which starts with the built-in layers and
        /// changes only through SetLayerName and ResetNames. Unity reads the layer names set in the
        /// project's Tag Manager instead.
        /// </summary>
        private static readonly string[] names = BuildNames();

        private static string[] BuildNames()
        {
            string[] n = new string[32];
            n[0] = "Default";
            n[1] = "TransparentFX";
            n[2] = "Ignore Raycast";
            n[4] = "Water";
            n[5] = "UI";
            return n;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.m_Mask = intVal;
            return m;
        }

        // A fresh start: only Unity's built-in layers are named.
        internal static void ResetNames()
        {
            BuildNames().CopyTo(names, 0);
        }

        // Names a layer (scene loader); null or empty clears it.
        internal static void SetLayerName(int layer, string name)
        {
            if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer));
            names[layer] = string.IsNullOrEmpty(name) ? null : name;
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? names[layer] ?? "" : ""; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
            {
                if (names[i] != null && names[i] == layerName) return i;
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
