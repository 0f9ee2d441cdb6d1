/// <summary>
/// A mover that samples the terrain height. Inside a terrain raycast area (overhangs, bridges...)
/// it has to raycast the terrain instead of reading the terrain data; TerrainRaycastArea tells it
/// when it enters and leaves one. Areas can overlap, so the calls nest.
/// </summary>
public interface ITerrainNavigator
{
    TerrainNavigatorType terrainNavigatorType { get; }

    void EnteredTerrainRaycastArea();

    void ExitedTerrainRaycastArea();
}
