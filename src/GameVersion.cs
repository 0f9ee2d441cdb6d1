/*
 * Formats a version label from inspector fields: the defaults give "ver 0.0", and debug builds
 * insert devPrefix to give "ver QA 0.0".
 */
using UnityEngine;
using UnityEngine.UI;

public class GameVersion : MonoBehaviour
{
    const bool ALDebug = false;
    const bool ALGameplayLog = false;

    public string prefix = "ver";
    public string devPrefix = "QA";
    public string _version = "0.0";

    public string Version
    {
        get
        {
            if (Debug.isDebugBuild)
            {
                return string.Format("{0} {1} {2}", prefix, devPrefix, _version);
            }
            return string.Format("{0} {1}", prefix, _version);
        }
    }
}
