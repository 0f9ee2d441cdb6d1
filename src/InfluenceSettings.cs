/*
 * Holds the editor-assigned data for one structure influence: its primary producing structure,
 * influence type, three sprites and a localization key. The display name is looked up at read
 * time, so it follows the current language.
 */
using UnityEngine;
using I2.Loc;

[System.Serializable]
public class InfluenceSettings
{
    [SerializeField] private StructureSettings _primaryProducer;
    [SerializeField] private StructureInfluenceType _type;
    [SerializeField] private Sprite _icon;
    [SerializeField] private Sprite _disabledIcon;
    [SerializeField] private Sprite _influenceIcon;

    /// <summary>
    /// Combined into the path "Influences/{key}" each time localizedName is read; an empty key
    /// still produces the path "Influences/".
    /// </summary>
    [SerializeField] private string _localizationKey = string.Empty;

    // ------------------------	 
    // Property
    // ------------------------	

    public string localizedName { get { return ScriptLocalization.Get(string.Format("Influences/{0}", _localizationKey)); } }
    /// <summary>
    /// The only property with a setter, so the primary producer can be reassigned at runtime after
    /// the asset is loaded.
    /// </summary>
    public StructureSettings PrimaryProducer { get { return _primaryProducer; } set { _primaryProducer = value; } }
    public StructureInfluenceType type { get { return _type; } }
    public Sprite smallIcon { get { return _icon; } }
    public Sprite disabledIcon { get { return _disabledIcon; } }
    public Sprite InfluenceIcon { get { return _influenceIcon; } }
}
