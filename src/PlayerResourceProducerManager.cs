/// <summary>
/// Totals the usable and collectable resources from every ResourceProducer over one update pass and
/// credits them to PlayerResources. StartUpdate resets both totals to zero, and UpdateProducer lets
/// each producer add into them by ref. EndUpdate then passes both totals to PlayerResources,
/// calling both add methods even when nothing was produced.
/// </summary>
public class PlayerResourceProducerManager : ProducerManager<ResourceProducer>
{
    private PlayerResources _PlayerResources;

    private UsableResources _producedUsableResources = UsableResources.zero;
    private CollectableResources _producedCollectableResources = CollectableResources.zero;

    public PlayerResourceProducerManager(PlayerResources playerResources)
    {
        _PlayerResources = playerResources;
    }

    protected override void StartUpdate(float deltaTime)
    {
        _producedUsableResources = UsableResources.zero;
        _producedCollectableResources = CollectableResources.zero;
    }
    protected override void UpdateProducer(ResourceProducer producer, float deltaTime)
    {
        producer.Produce(deltaTime, ref _producedUsableResources, ref _producedCollectableResources);
    }
    protected override void EndUpdate(float deltaTime)
    {
        _PlayerResources.AddUsableResources(_producedUsableResources);
        _PlayerResources.AddCollectableResources(_producedCollectableResources);
    }
}
