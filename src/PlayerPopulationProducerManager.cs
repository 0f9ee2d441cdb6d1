/// <summary>
/// Sums the population that all PopulationProducer instances produce in one update pass and applies
/// the net amount to PlayerResources. StartUpdate zeroes the total and the changed flag, and
/// UpdateProducer lets each producer add to or subtract from the total by ref. EndUpdate adds a
/// positive net or subtracts a negative one. PopulationChanging fires when the running total was
/// non-zero after any producer, even if the final net is zero; for example, +2 then -2 still fires
/// it.
/// </summary>
public class PlayerPopulationProducerManager : ProducerManager<PopulationProducer>
{
    private PlayerResources _PlayerResources;

    private int _producedPopulation;
    private bool _populationChanged;

    public PlayerPopulationProducerManager(PlayerResources playerResources)
    {
        _PlayerResources = playerResources;
    }

    protected override void StartUpdate(float deltaTime)
    {
        _producedPopulation = 0;
        _populationChanged = false;
    }
    protected override void UpdateProducer(PopulationProducer producer, float deltaTime)
    {
        producer.Produce(deltaTime, ref _producedPopulation);

        if (_producedPopulation != 0)
        {
            _populationChanged = true;
        }
    }
    protected override void EndUpdate(float deltaTime)
    {
        if (0 < _producedPopulation)
        {
            _PlayerResources.AddPopulation(_producedPopulation);
        }
        else if (_producedPopulation < 0)
        {
            _PlayerResources.SubtractPopulation(-_producedPopulation);
        }

        if (_populationChanged)
        {
            _PlayerResources.PopulationChanging();
        }
    }
}
