/*
 * Returns the object through PooledMonoBehaviour.Destroy as soon as the decal component reports
 * that it has faded out, so faded decals do not linger in the scene.
 */
using UnityEngine;
using ch.sycoforge.Decal;

[RequireComponent(typeof(PooledMonoBehaviour))]
[RequireComponent(typeof(EasyDecal))]
public class DecalPooling : MonoBehaviour 
{
    private EasyDecal _decal;
    private PooledMonoBehaviour _pooledMonoBehaviour;

    public void Awake()
    {
        _pooledMonoBehaviour = GetComponent<PooledMonoBehaviour>();
        _decal = GetComponent<EasyDecal>();
        _decal.OnFadedOut += decal_OnFadedOut;
    }
    
    private void decal_OnFadedOut(EasyDecal obj)
    {
        _pooledMonoBehaviour.Destroy();
    }

}
