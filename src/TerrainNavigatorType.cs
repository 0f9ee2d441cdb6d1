/// <summary>
/// Which terrain raycast areas a navigator reacts to. Walking and Flying are the names the
/// character movers use; they are the same values as Ground and Air.
/// </summary>
public enum TerrainNavigatorType
{
    Ground,
    Air,
    Both,
    Walking = Ground,
    Flying = Air
}
