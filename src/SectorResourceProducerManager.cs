/// <summary>
/// Regrows the resources of every registered sector by the elapsed time. A sector registers itself
/// (through SectorManager) while it is below its maximum and no mine works on it, and deregisters
/// from inside Produce once full, which ProducerManager allows during an update.
/// </summary>
public class SectorResourceProducerManager : ProducerManager<Sector>
{
    protected override void StartUpdate(float deltaTime)
    {
    }

    protected override void UpdateProducer(Sector producer, float deltaTime)
    {
        producer.Produce(deltaTime);
    }

    protected override void EndUpdate(float deltaTime)
    {
    }
}
