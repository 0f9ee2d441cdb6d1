/// <summary>
/// Something radars can reveal. A radar calls EnteredRadarRange when it first overlaps it and
/// ExitedRadarRange when it stops overlapping it; several radars can overlap it at once.
/// </summary>
public interface IRadarDetectable
{
    void EnteredRadarRange(RadarController radar);

    void ExitedRadarRange(RadarController radar);
}
