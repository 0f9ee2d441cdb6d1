/*
 * On start, fills a 256-by-1 RGBAFloat texture with random values and sets it as _MainTex on this
 * object's Projector material. It uses point filtering and clamping so that each texel is read as
 * stored.
 */
using System;
using UnityEngine;

public class ProjectorColorizeCirclesRandomData_exp : MonoBehaviour
{
    void Start()
    {
        Projector _projector = GetComponent<Projector>();

        if (_projector != null)
        {
            float[] floatData = new float[1024];

            // Each texel gets its first two channels in the range 0 to 1000 and its third in 5 to
            // 50; alpha stays 0.
            for (int i = 0; i < 256; i++)
            {
                int i4 = i * 4;

                floatData[i4] = UnityEngine.Random.Range(0.0f, 1000.0f);
                floatData[i4 + 1] = UnityEngine.Random.Range(0.0f, 1000.0f);
                floatData[i4 + 2] = UnityEngine.Random.Range(5.0f, 50.0f);
            }

            // The byte array holds 4096 bytes: 1024 floats of 4 bytes each, which matches 256
            // texels of 16 bytes.
            byte[] bytesData = new byte[floatData.Length * 4];
            Buffer.BlockCopy(floatData, 0, bytesData, 0, bytesData.Length);

            Texture2D tex = new Texture2D(floatData.Length / 4, 1, TextureFormat.RGBAFloat, false);

            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Point;
            tex.LoadRawTextureData(bytesData);
            tex.Apply();

            _projector.material.SetTexture("_MainTex", tex);
        }
    }
}
