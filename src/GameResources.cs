using System;

/// <summary>
/// The resource types and the mapping between a type and its component of UsableResources or
/// CollectableResources. ResourceType lists every resource; the usable and collectable enums list
/// each kind alone, in the same order as the components (A, B, C[, D]).
/// </summary>
public static class GameResources
{
	public enum ResourceType
	{
		UsableResourceA,
		UsableResourceB,
		UsableResourceC,
		CollectableResourceA,
		CollectableResourceB,
		CollectableResourceC,
		CollectableResourceD,
	}

	public enum UsableResourceType
	{
		UsableResourceA,
		UsableResourceB,
		UsableResourceC,
	}

	public enum CollectableResourceType
	{
		CollectableResourceA,
		CollectableResourceB,
		CollectableResourceC,
		CollectableResourceD,
	}

	/// <summary>
	/// Every collectable type in declaration order, for loops over the types.
	/// </summary>
	public static readonly CollectableResourceType[] CollectableResourceTypeValues = (CollectableResourceType[])Enum.GetValues(typeof(CollectableResourceType));

	#region Conversions

	public static ResourceType UsableResourceTypeToResourceType(UsableResourceType type)
	{
		switch (type)
		{
			case UsableResourceType.UsableResourceA:
				return ResourceType.UsableResourceA;
			case UsableResourceType.UsableResourceB:
				return ResourceType.UsableResourceB;
			case UsableResourceType.UsableResourceC:
				return ResourceType.UsableResourceC;
		}
		throw new ArgumentOutOfRangeException("type", type, "Not a usable resource type.");
	}

	public static ResourceType CollectableResourceTypeToResourceType(CollectableResourceType type)
	{
		switch (type)
		{
			case CollectableResourceType.CollectableResourceA:
				return ResourceType.CollectableResourceA;
			case CollectableResourceType.CollectableResourceB:
				return ResourceType.CollectableResourceB;
			case CollectableResourceType.CollectableResourceC:
				return ResourceType.CollectableResourceC;
			case CollectableResourceType.CollectableResourceD:
				return ResourceType.CollectableResourceD;
		}
		throw new ArgumentOutOfRangeException("type", type, "Not a collectable resource type.");
	}

	/// <summary>
	/// Only the collectable members of ResourceType have a counterpart; a usable type is an error.
	/// </summary>
	public static CollectableResourceType ResourceTypeToCollectableResourceType(ResourceType type)
	{
		switch (type)
		{
			case ResourceType.CollectableResourceA:
				return CollectableResourceType.CollectableResourceA;
			case ResourceType.CollectableResourceB:
				return CollectableResourceType.CollectableResourceB;
			case ResourceType.CollectableResourceC:
				return CollectableResourceType.CollectableResourceC;
			case ResourceType.CollectableResourceD:
				return CollectableResourceType.CollectableResourceD;
		}
		throw new ArgumentOutOfRangeException("type", type, "Not a collectable resource type.");
	}

	#endregion

	#region Component access

	/// <summary>
	/// The component of the given type; a collectable type has no usable component and gives 0.
	/// </summary>
	public static float GetUsableResource(UsableResources resources, ResourceType type)
	{
		switch (type)
		{
			case ResourceType.UsableResourceA:
				return resources.resourceA;
			case ResourceType.UsableResourceB:
				return resources.resourceB;
			case ResourceType.UsableResourceC:
				return resources.resourceC;
		}
		return 0f;
	}

	/// <summary>
	/// The component of the given type; a usable type has no collectable component and gives 0.
	/// </summary>
	public static float GetCollectableResource(CollectableResources resources, ResourceType type)
	{
		switch (type)
		{
			case ResourceType.CollectableResourceA:
				return resources.resourceA;
			case ResourceType.CollectableResourceB:
				return resources.resourceB;
			case ResourceType.CollectableResourceC:
				return resources.resourceC;
			case ResourceType.CollectableResourceD:
				return resources.resourceD;
		}
		return 0f;
	}

	public static float GetCollectableResource(CollectableResources resources, CollectableResourceType type)
	{
		return GetCollectableResource(resources, CollectableResourceTypeToResourceType(type));
	}

	#endregion
}
