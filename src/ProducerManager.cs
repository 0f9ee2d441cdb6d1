/*
 * Keeps producers in a compact array and visits them in one pass per Update, between the
 * StartUpdate and EndUpdate hooks that subclasses implement. Registering and deregistering are
 * allowed from inside that pass, and both rearrange the array around the shared loop index.
 */
using System;
// Updates all its producers at once - just call Update method.
public abstract class ProducerManager<T> where T : class
{
    private const int PRODUCERS_START_SIZE = 2;
    private const int PRODUCERS_GROW_RATIO = 2;

    private T[] _Producers = new T[PRODUCERS_START_SIZE];
    int _producersCount = 0;
    bool _updatingProducers;
    int _updateProducersIndex;

    public void Update(float deltaTime)
    {
        // A zero or negative delta skips the whole pass, hooks included.
        if(0f < deltaTime)
        {
            StartUpdate(deltaTime);

            _updatingProducers = true;
            _updateProducersIndex = 0;
            // The count is reread on every step because producers may be added or removed during
            // the pass.
            while (_updateProducersIndex < _producersCount)
            {
                UpdateProducer(_Producers[_updateProducersIndex], deltaTime);
                _updateProducersIndex++;
            }
            _updatingProducers = false;

            EndUpdate(deltaTime);
        }
    }

    public void RegisterProducer(T producer)
    {
        // Resize array to fit new item
        if (_Producers.Length <= _producersCount)
        {
            int newArrayLength = _Producers.Length;
            // Doubles until there is room; for example, length 2 holding 2 producers grows to 4.
            while (newArrayLength <= _producersCount)
                newArrayLength *= PRODUCERS_GROW_RATIO;
            var newProducers = new T[newArrayLength];
            Array.Copy(_Producers, newProducers, _producersCount);
            _Producers = newProducers;
        }

        // Placing new producer right after current, i.e. will
        // be updated next.
        if (!_updatingProducers)
        {
            _Producers[_producersCount] = producer;
        }
        else
        {
            // Example: while updating A in [A,B,C], registering D gives [A,D,C,B] with the index
            // on D, so the loop next visits C and then B, and D first runs in the following
            // Update.
            if (_updateProducersIndex + 1 < _producersCount)
            {
                _Producers[_producersCount] = _Producers[_updateProducersIndex + 1];
                _Producers[_updateProducersIndex + 1] = producer;
            }
            else
            {
                _Producers[_producersCount] = producer;
            }
            _updateProducersIndex++; // shift the current update index
        }

        _producersCount++;
    }

    public void DeregisterProducer(T producer)
    {
        int index = Array.IndexOf(_Producers, producer);
        if (0 <= index)
        {
            if (!_updatingProducers)
            {
                // delete item without saving order
                _Producers[index] = _Producers[_producersCount - 1];
            }
            else
            {
                // A slot past the current index has not been visited yet, so filling it with the
                // last producer keeps that producer pending.
                if (_updateProducersIndex < index)
                {
                    _Producers[index] = _Producers[_producersCount - 1];
                }
                else if (index <= _updateProducersIndex)
                {
                    // Example: while updating B in [A,B,C,D], removing A gives [B,D,C] and drops
                    // the index to 0, so the loop next visits D and then C.
                    _Producers[index] = _Producers[_updateProducersIndex];
                    _Producers[_updateProducersIndex] = _Producers[_producersCount - 1];
                    _updateProducersIndex--;
                }
            }
            _Producers[_producersCount - 1] = null;
            _producersCount--;
        }
    }

    protected abstract void StartUpdate(float deltaTime);
    protected abstract void UpdateProducer(T producer, float deltaTime);
    protected abstract void EndUpdate(float deltaTime);
}
