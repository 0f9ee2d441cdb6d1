// Stand-in for the Unity engine's math types: LayerMask and the layer-name table. The engine's own layers
// keep their numbers; any other name the game asks for gets the next free user layer (8..31) the first
// time and keeps it for the rest of the run (the project's tag manager is not here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        static readonly string[] s_Names = new string[32];
        static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>();
        static int s_NextUserLayer = 8;

        static LayerMask()
        {
            Define(0, "Default");
            Define(1, "TransparentFX");
            Define(2, "Ignore Raycast");
            Define(4, "Water");
            Define(5, "UI");
        }

        static void Define(int layer, string name)
        {
            s_Names[layer] = name;
            s_Layers[name] = layer;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        // -1 for an empty name, or when all 32 layers are taken.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            lock (s_Layers)
            {
                int layer;
                if (s_Layers.TryGetValue(layerName, out layer))
                    return layer;
                if (s_NextUserLayer > 31)
                    return -1;
                layer = s_NextUserLayer++;
                Define(layer, layerName);
                return layer;
            }
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31)
                return "";
            lock (s_Layers)
            {
                return s_Names[layer] ?? "";
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }
}
