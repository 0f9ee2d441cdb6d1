using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The population of one residential building. The influences that reach the building
/// (UpdateProduction) set whether it breeds, its capacity and its rate, as its
/// PopulationProducerSubsettings describe; PlayerResources updates it through
/// PlayerPopulationProducerManager, which applies the summed change to the player's population.
/// Fractions of a tipson build up between updates, so a rate of 10 per minute adds one tipson
/// every 6 seconds.
/// </summary>
public class PopulationProducer : MonoBehaviour
{
	public event Action<PopulationProducer, int> populationChanged;
	public event Action<PopulationProducer, int> maxPopulationChanged;
	public event Action<PopulationProducer, float> populationProductionPerMinuteChanged;

	public PopulationProducerSubsettings settings { get; private set; }

	public int population { get; private set; }

	/// <summary>
	/// Current capacity: the base capacity plus the sizes of the modifiers whose influence
	/// reaches the building.
	/// </summary>
	public int maxPopulation { get; private set; }

	/// <summary>
	/// Capacity with every modifier; the building's look is staged against it.
	/// </summary>
	public int maxPossiblePopulation { get { return settings != null ? settings.maxPossiblePopulation : 0; } }

	/// <summary>
	/// True while every essential influence reaches the building.
	/// </summary>
	public bool isBreeding { get; private set; }

	public bool isOverpopulated { get { return population > maxPopulation; } }

	/// <summary>
	/// A frozen producer keeps its population: nothing is born and nobody dies.
	/// </summary>
	public bool isFrozen { get; private set; }

	/// <summary>
	/// Tipsons per minute, negative while they die, zero while frozen.
	/// </summary>
	public float populationProductionPerMinute { get; private set; }

	/// <summary>
	/// The population KillAll removed, kept for whoever reports the loss.
	/// </summary>
	public int PopulationBeforeDestroyed { get; private set; }

	PlayerResources _PlayerResources;
	bool _registered;
	float _growthPerMinute;
	float _populationFraction;

	/// <summary>
	/// Registers with the player's resources; production starts with the first UpdateProduction.
	/// </summary>
	public void Init(PlayerResources playerResources, PopulationProducerSubsettings settings)
	{
		if (_registered && _PlayerResources != null)
		{
			_PlayerResources.DeregisterPopulationProducer(this);
		}

		_PlayerResources = playerResources;
		this.settings = settings;
		isBreeding = false;
		_growthPerMinute = 0f;
		_populationFraction = 0f;
		SetMaxPopulation(settings != null ? settings.maxPopulation : 0);
		RefreshProductionPerMinute();

		_PlayerResources.RegisterPopulationProducer(this);
		_registered = true;
	}

	/// <summary>
	/// Puts back the saved state without events and without touching the player's population,
	/// which is saved on its own. UpdateProduction should follow to restore the rates.
	/// </summary>
	public void InitProperties(int population, bool isFrozen)
	{
		this.population = Mathf.Max(0, population);
		this.isFrozen = isFrozen;
		_populationFraction = 0f;
		RefreshProductionPerMinute();
	}

	/// <summary>
	/// Reads breeding, capacity and growth from the influences that reach the building. An empty
	/// sequence stops breeding, and the population then dies off.
	/// </summary>
	public void UpdateProduction(IEnumerable<StructureInfluenceIn> influencesIn)
	{
		var influenced = new HashSet<StructureInfluenceType>();
		foreach (var influenceIn in influencesIn)
		{
			if (influenceIn.isInfluenced)
			{
				influenced.Add(influenceIn.type);
			}
		}

		int max = 0;
		float growth = 0f;
		bool breeding = false;

		if (settings != null)
		{
			max = settings.maxPopulation;
			growth = settings.essentialPopulationProductionPerMinute;
			breeding = true;

			foreach (var modifier in settings.essentialPopulationModifiers)
			{
				if (influenced.Contains(modifier.type))
				{
					max += modifier.size;
					growth += modifier.growth;
				}
				else
				{
					breeding = false;
				}
			}

			foreach (var modifier in settings.nonessentialPopulationModifiers)
			{
				if (influenced.Contains(modifier.type))
				{
					max += modifier.size;
					growth += modifier.growth;
				}
			}
		}

		isBreeding = breeding;
		_growthPerMinute = Mathf.Max(0f, growth);
		SetMaxPopulation(Mathf.Max(0, max));
		RefreshProductionPerMinute();
	}

	/// <summary>
	/// Adds this update's change to producedPopulation: births up to the capacity while breeding,
	/// deaths down to zero without the essentials, or down to the capacity when overpopulated.
	/// </summary>
	public void Produce(float deltaTime, ref int producedPopulation)
	{
		if (isFrozen || deltaTime <= 0f)
		{
			return;
		}

		float rate = populationProductionPerMinute;
		if (rate == 0f)
		{
			_populationFraction = 0f;
			return;
		}

		_populationFraction += rate * deltaTime / 60f;
		// Truncation toward zero keeps the remainder of either sign for the next update.
		int change = (int)_populationFraction;
		_populationFraction -= change;

		if (change > 0)
		{
			int room = Mathf.Max(0, maxPopulation - population);
			if (change >= room)
			{
				change = room;
				_populationFraction = 0f;
			}
		}
		else if (change < 0)
		{
			int floor = isBreeding ? Mathf.Min(population, maxPopulation) : 0;
			int removable = population - floor;
			if (-change >= removable)
			{
				change = -removable;
				_populationFraction = 0f;
			}
		}

		if (change != 0)
		{
			producedPopulation += change;
			SetPopulation(population + change);
		}
	}

	public void FreezeProduction()
	{
		if (!isFrozen)
		{
			isFrozen = true;
			_populationFraction = 0f;
			RefreshProductionPerMinute();
		}
	}

	public void UnfreezeProduction()
	{
		if (isFrozen)
		{
			isFrozen = false;
			RefreshProductionPerMinute();
		}
	}

	/// <summary>
	/// The building is gone: its population leaves the player's population at once, counts as
	/// casualties, and the producer stops for good.
	/// </summary>
	public void KillAll()
	{
		PopulationBeforeDestroyed = population;

		if (_registered)
		{
			_PlayerResources.DeregisterPopulationProducer(this);
			_registered = false;
		}

		if (population > 0)
		{
			int killed = population;
			_populationFraction = 0f;
			SetPopulation(0);
			_PlayerResources.SubtractPopulation(killed);
			_PlayerResources.AddCasualties(killed);
		}

		isBreeding = false;
		_growthPerMinute = 0f;
		RefreshProductionPerMinute();
	}

	void SetPopulation(int value)
	{
		if (population != value)
		{
			population = value;
			RefreshProductionPerMinute();

			if (populationChanged != null)
			{
				populationChanged(this, population);
			}
		}
	}

	void SetMaxPopulation(int value)
	{
		if (maxPopulation != value)
		{
			maxPopulation = value;

			if (maxPopulationChanged != null)
			{
				maxPopulationChanged(this, maxPopulation);
			}
		}
	}

	/// <summary>
	/// Breeding gives the growth rate; without the essentials, or above the capacity, the death
	/// rate applies while anyone is left to die.
	/// </summary>
	void RefreshProductionPerMinute()
	{
		float rate;
		if (isFrozen || settings == null)
		{
			rate = 0f;
		}
		else if (isBreeding && !isOverpopulated)
		{
			rate = _growthPerMinute;
		}
		else if (population > 0)
		{
			rate = -settings.populationDeathPerMinute;
		}
		else
		{
			rate = 0f;
		}

		if (populationProductionPerMinute != rate)
		{
			populationProductionPerMinute = rate;

			if (populationProductionPerMinuteChanged != null)
			{
				populationProductionPerMinuteChanged(this, populationProductionPerMinute);
			}
		}
	}

	/// <summary>
	/// A producer destroyed without KillAll still leaves the manager.
	/// </summary>
	void OnDestroy()
	{
		if (_registered && _PlayerResources != null)
		{
			_PlayerResources.DeregisterPopulationProducer(this);
			_registered = false;
		}
	}
}
