using System;
using UnityEngine;

/// <summary>
/// Produces usable and collectable resources for the player at a rate per second while it is
/// producing. PlayerResources updates it through PlayerResourceProducerManager, which sums the
/// output of every producer and adds it once per update.
/// Started with StartProducing, the rates are made out of nothing (the gunk vat). Started with
/// StartProducingFromSector, they are taken from the sector (a mine): the sector gives what it
/// has of its own type, so only the rate of that type counts, and production stops by itself when
/// the sector is empty.
/// </summary>
public class ResourceProducer : MonoBehaviour
{
	public UsableResources usableResourcesProductionPerSecond { get; set; }
	public CollectableResources collectableResourcesProductionPerSecond { get; set; }

	/// <summary>
	/// True from a Start call to the next StopProducing; the producer is registered with the
	/// player's resources for exactly that time.
	/// </summary>
	public bool isProducing { get; private set; }

	/// <summary>
	/// Raised after isProducing changed, with its new value.
	/// </summary>
	public event Action<bool> isProducingChanged;

	PlayerResources _PlayerResources;
	Sector _Sector;

	/// <summary>
	/// Must come before any Start call. A producer that is producing keeps its registration with
	/// the previous resources until it stops.
	/// </summary>
	public void Init(PlayerResources playerResources)
	{
		_PlayerResources = playerResources;
	}

	public void StartProducing()
	{
		StartProducing(null);
	}

	public void StartProducingFromSector(Sector sector)
	{
		StartProducing(sector);
	}

	public void StopProducing()
	{
		if (isProducing)
		{
			isProducing = false;
			_PlayerResources.DeregisterResourceProducer(this);
			_Sector = null;

			if (isProducingChanged != null)
			{
				isProducingChanged(false);
			}
		}
	}

	/// <summary>
	/// Adds this update's output to the totals. From a sector, the amount asked is
	/// rate * deltaTime and what is added is what the sector actually gave, which is less once it
	/// runs low; an emptied sector stops the production.
	/// </summary>
	public void Produce(float deltaTime, ref UsableResources usableResources, ref CollectableResources collectableResources)
	{
		if (!isProducing)
		{
			return;
		}

		UsableResources usableAmount = usableResourcesProductionPerSecond * deltaTime;
		CollectableResources collectableAmount = collectableResourcesProductionPerSecond * deltaTime;

		if (_Sector == null)
		{
			usableResources += usableAmount;
			collectableResources += collectableAmount;
		}
		else
		{
			usableResources += _Sector.GetUsableResources(usableAmount);
			collectableResources += _Sector.GetCollectableResources(collectableAmount);

			if (_Sector.areResourcesEmpty)
			{
				StopProducing();
			}
		}
	}

	void StartProducing(Sector sector)
	{
		if (!isProducing)
		{
			_Sector = sector;
			isProducing = true;
			_PlayerResources.RegisterResourceProducer(this);

			if (isProducingChanged != null)
			{
				isProducingChanged(true);
			}
		}
	}

	/// <summary>
	/// A producer destroyed while producing leaves the manager, so it is not updated after its
	/// structure is gone. No event is raised: the owner is being destroyed too.
	/// </summary>
	void OnDestroy()
	{
		if (isProducing && _PlayerResources != null)
		{
			isProducing = false;
			_PlayerResources.DeregisterResourceProducer(this);
			_Sector = null;
		}
	}
}
