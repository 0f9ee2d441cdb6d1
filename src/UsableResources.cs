using System;
using UnityEngine;

/// <summary>
/// The three resources the player spends (A, B and C), as one value. Arithmetic works on each
/// component alone and never clamps: a subtraction can give negative components, which is how
/// PlayerResources tells that a request cannot be paid (allNonNegative is false) before it clamps
/// the stored amount back to zero.
/// </summary>
[Serializable]
public struct UsableResources : IEquatable<UsableResources>
{
	public float resourceA;
	public float resourceB;
	public float resourceC;

	public static readonly UsableResources zero = new UsableResources(0f);
	public static readonly UsableResources one = new UsableResources(1f);

	public UsableResources(float resourceA, float resourceB, float resourceC)
	{
		this.resourceA = resourceA;
		this.resourceB = resourceB;
		this.resourceC = resourceC;
	}

	/// <summary>
	/// Every component gets the same value; multiplied by a unit resource this gives an amount of
	/// one type only (e.g. new UsableResources(30) * unitOfB is 30 of B).
	/// </summary>
	public UsableResources(float value) : this(value, value, value)
	{
	}

	#region Comparisons

	/// <summary>
	/// True when no component is below zero; zero itself counts as non-negative.
	/// </summary>
	public bool allNonNegative
	{
		get { return resourceA >= 0f && resourceB >= 0f && resourceC >= 0f; }
	}

	public bool AnyBiggerThan(UsableResources other)
	{
		return resourceA > other.resourceA || resourceB > other.resourceB || resourceC > other.resourceC;
	}

	public bool AllBiggerThan(UsableResources other)
	{
		return resourceA > other.resourceA && resourceB > other.resourceB && resourceC > other.resourceC;
	}

	public bool AnyLowerThan(UsableResources other)
	{
		return resourceA < other.resourceA || resourceB < other.resourceB || resourceC < other.resourceC;
	}

	/// <summary>
	/// True when both A and B are at least the value; C is not looked at. Repairs ask for
	/// AAndBBiggerOrEqual(1) before they start.
	/// </summary>
	public bool AAndBBiggerOrEqual(float value)
	{
		return resourceA >= value && resourceB >= value;
	}

	#endregion

	#region Component-wise min and max

	public static UsableResources EachMin(UsableResources a, UsableResources b)
	{
		return new UsableResources(Mathf.Min(a.resourceA, b.resourceA), Mathf.Min(a.resourceB, b.resourceB), Mathf.Min(a.resourceC, b.resourceC));
	}

	public static UsableResources EachMax(UsableResources a, UsableResources b)
	{
		return new UsableResources(Mathf.Max(a.resourceA, b.resourceA), Mathf.Max(a.resourceB, b.resourceB), Mathf.Max(a.resourceC, b.resourceC));
	}

	#endregion

	#region Operators

	public static UsableResources operator +(UsableResources a, UsableResources b)
	{
		return new UsableResources(a.resourceA + b.resourceA, a.resourceB + b.resourceB, a.resourceC + b.resourceC);
	}

	public static UsableResources operator -(UsableResources a, UsableResources b)
	{
		return new UsableResources(a.resourceA - b.resourceA, a.resourceB - b.resourceB, a.resourceC - b.resourceC);
	}

	/// <summary>
	/// Component by component: a cost of (10, 20, 0) times (1, 0.5, 1) is (10, 10, 0).
	/// </summary>
	public static UsableResources operator *(UsableResources a, UsableResources b)
	{
		return new UsableResources(a.resourceA * b.resourceA, a.resourceB * b.resourceB, a.resourceC * b.resourceC);
	}

	public static UsableResources operator *(UsableResources a, float factor)
	{
		return new UsableResources(a.resourceA * factor, a.resourceB * factor, a.resourceC * factor);
	}

	public static UsableResources operator /(UsableResources a, float divisor)
	{
		return new UsableResources(a.resourceA / divisor, a.resourceB / divisor, a.resourceC / divisor);
	}

	public static bool operator ==(UsableResources a, UsableResources b)
	{
		return a.resourceA == b.resourceA && a.resourceB == b.resourceB && a.resourceC == b.resourceC;
	}

	public static bool operator !=(UsableResources a, UsableResources b)
	{
		return !(a == b);
	}

	#endregion

	#region Object

	public bool Equals(UsableResources other)
	{
		return this == other;
	}

	public override bool Equals(object obj)
	{
		return obj is UsableResources && this == (UsableResources)obj;
	}

	public override int GetHashCode()
	{
		unchecked
		{
			int hash = resourceA.GetHashCode();
			hash = hash * 397 ^ resourceB.GetHashCode();
			hash = hash * 397 ^ resourceC.GetHashCode();
			return hash;
		}
	}

	/// <summary>
	/// For logs: "(A, B, C)".
	/// </summary>
	public override string ToString()
	{
		return string.Format("({0}, {1}, {2})", resourceA, resourceB, resourceC);
	}

	#endregion
}
