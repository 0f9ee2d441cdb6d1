/*
 * Holds an influence icon's three images and the influence settings it stands for, so the
 * influences panel can set its sprites and visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInfluencesInfoIcon: MonoBehaviour
{
    [SerializeField]
    private Image imgBackground;
    [SerializeField]
    private Image imgStructure;   
    [SerializeField]
    private Image imgRedLight;   

    public Image ImgBackground {
        get {
            return imgBackground;
        }
    }
    public Image ImgStructure {
        get {
            return imgStructure;
        }
    }

    public Image ImgRedLight {
        get {
            return imgRedLight;
        }
    }

    private InfluenceSettings _influenceSettings;
    /// <summary>
    /// Set once by the panel's Init when the icon is cloned; the panel matches its type against
    /// each incoming influence.
    /// </summary>
    public InfluenceSettings InfluenceSettings {
        get {
            return _influenceSettings;
        }
        set {
            _influenceSettings = value;
        }
    }
}
