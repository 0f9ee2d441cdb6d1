/*
 * Forwards each update's delta time to a repair producer's Produce; the start and end hooks do
 * nothing.
 */
using UnityEngine;

public class RepairProducerManager : ProducerManager<RepairController>
{
    protected override void StartUpdate(float deltaTime)
    {
    }

    protected override void UpdateProducer(RepairController producer, float deltaTime)
    {
        producer.Produce(deltaTime);
    }

    protected override void EndUpdate(float deltaTime)
    {
    }
}
