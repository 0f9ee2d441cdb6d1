/*
 * Creates NumberOfNPC yellow "@" text objects at the origin when the scene starts, using
 * TextMeshPro when SpawnType is 0 and the legacy TextMesh with TheFont otherwise, so the two text
 * systems can be compared.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro.Examples
{

    public class Benchmark03 : MonoBehaviour
    {
        public int SpawnType = 0;
        public int NumberOfNPC = 12;
        public Font TheFont;

        void Awake()
        {

        }

        // Start is called before the first frame update
        void Start()
        {
            for (int i = 0; i < NumberOfNPC; i++)
            {
                // Any nonzero SpawnType selects the legacy TextMesh branch.
                if (SpawnType == 0)
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0f, 0f, 0f);
                    TextMeshPro text = go.AddComponent<TextMeshPro>();

                    //Set Text Properties
                    text.alignment = TextAlignmentOptions.Center;
                    text.fontSize = 96;
                    text.text = "@";
                    text.color = new Color32(255, 255, 0, 255);
                }
                else
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0f, 0f, 0f);
                    TextMesh text = go.AddComponent<TextMesh>();

                    //Set Text Properties
                    text.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                    text.font = TheFont;
                    text.anchor = TextAnchor.MiddleCenter;
                    text.fontSize = 96;
                    text.color = new Color32(255, 255, 0, 255);
                    text.text = "@";
                }
            }
        }
    }
}
