/// <summary>
/// For every producer the ProducerManager base passes it, calls UpdateAttackWarning with the delta
/// time. Start and end steps do nothing.
/// </summary>
public class PlayerAttackWarningManager : ProducerManager<StructureController>
{
    protected override void StartUpdate(float deltaTime)
    {
    }

    protected override void UpdateProducer(StructureController producer, float deltaTime)
    {
        producer.UpdateAttackWarning(deltaTime);
    }

    protected override void EndUpdate(float deltaTime)
    {
    }
}
