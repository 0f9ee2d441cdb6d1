/*
 * Holds four float amounts as one serializable value type, with per-component arithmetic,
 * comparisons, min and max, and value equality. Every operator and helper builds a new value from
 * the four field pairs and never changes its inputs, so amounts can be combined freely. Equality
 * compares the floats exactly, and GetHashCode mixes the same four fields, so values that compare
 * equal hash alike.
 */
using System;
using UnityEngine;

/// <summary>
/// The four resources the player collects toward the targets (A to D), as one value. As with
/// UsableResources, arithmetic works on each component alone and never clamps; a subtraction can
/// give negative components and allNonNegative tells so.
/// </summary>
[Serializable]
public struct CollectableResources : IEquatable<CollectableResources>
{
	public float resourceA;
	public float resourceB;
	public float resourceC;
	public float resourceD;

	/// <summary>
	/// Shared all-zero value; AnyLowerThan(zero) is true when some component is negative, which is
	/// the opposite of allNonNegative for ordinary numbers.
	/// </summary>
	public static readonly CollectableResources zero = new CollectableResources(0f);

	public CollectableResources(float resourceA, float resourceB, float resourceC, float resourceD)
	{
		this.resourceA = resourceA;
		this.resourceB = resourceB;
		this.resourceC = resourceC;
		this.resourceD = resourceD;
	}

	/// <summary>
	/// Every component gets the same value; multiplied by a unit resource this gives an amount of
	/// one type only.
	/// </summary>
	public CollectableResources(float value) : this(value, value, value, value)
	{
	}

	#region Comparisons

	/// <summary>
	/// After a subtraction this tells whether the first amount covered the second in every
	/// component: (3,1,0,2) - (1,1,0,1) = (2,0,0,1) gives true, since a zero still counts.
	/// </summary>
	public bool allNonNegative
	{
		get { return resourceA >= 0f && resourceB >= 0f && resourceC >= 0f && resourceD >= 0f; }
	}

	/// <summary>
	/// True as soon as one component exceeds its partner, so it is not the opposite of
	/// AnyLowerThan: (2,0,0,0) against (1,1,0,0) is both bigger and lower.
	/// </summary>
	public bool AnyBiggerThan(CollectableResources other)
	{
		return resourceA > other.resourceA || resourceB > other.resourceB || resourceC > other.resourceC || resourceD > other.resourceD;
	}

	public bool AnyLowerThan(CollectableResources other)
	{
		return resourceA < other.resourceA || resourceB < other.resourceB || resourceC < other.resourceC || resourceD < other.resourceD;
	}

	#endregion

	#region Component-wise min and max

	/// <summary>
	/// Picks per component, so the result may match neither input: EachMin((5,1,0,0), (2,3,0,0))
	/// gives (2,1,0,0).
	/// </summary>
	public static CollectableResources EachMin(CollectableResources a, CollectableResources b)
	{
		return new CollectableResources(Mathf.Min(a.resourceA, b.resourceA), Mathf.Min(a.resourceB, b.resourceB), Mathf.Min(a.resourceC, b.resourceC), Mathf.Min(a.resourceD, b.resourceD));
	}

	public static CollectableResources EachMax(CollectableResources a, CollectableResources b)
	{
		return new CollectableResources(Mathf.Max(a.resourceA, b.resourceA), Mathf.Max(a.resourceB, b.resourceB), Mathf.Max(a.resourceC, b.resourceC), Mathf.Max(a.resourceD, b.resourceD));
	}

	#endregion

	#region Operators

	public static CollectableResources operator +(CollectableResources a, CollectableResources b)
	{
		return new CollectableResources(a.resourceA + b.resourceA, a.resourceB + b.resourceB, a.resourceC + b.resourceC, a.resourceD + b.resourceD);
	}

	public static CollectableResources operator -(CollectableResources a, CollectableResources b)
	{
		return new CollectableResources(a.resourceA - b.resourceA, a.resourceB - b.resourceB, a.resourceC - b.resourceC, a.resourceD - b.resourceD);
	}

	/// <summary>
	/// A per-component product, not a dot product: multiplying by (0,1,0,0) keeps only resourceB
	/// and zeroes the rest.
	/// </summary>
	public static CollectableResources operator *(CollectableResources a, CollectableResources b)
	{
		return new CollectableResources(a.resourceA * b.resourceA, a.resourceB * b.resourceB, a.resourceC * b.resourceC, a.resourceD * b.resourceD);
	}

	public static CollectableResources operator *(CollectableResources a, float factor)
	{
		return new CollectableResources(a.resourceA * factor, a.resourceB * factor, a.resourceC * factor, a.resourceD * factor);
	}

	/// <summary>
	/// Exact float comparison: values that differ only by rounding error count as different, and a
	/// NaN component makes a value unequal even to itself.
	/// </summary>
	public static bool operator ==(CollectableResources a, CollectableResources b)
	{
		return a.resourceA == b.resourceA && a.resourceB == b.resourceB && a.resourceC == b.resourceC && a.resourceD == b.resourceD;
	}

	public static bool operator !=(CollectableResources a, CollectableResources b)
	{
		return !(a == b);
	}

	#endregion

	#region Object

	public bool Equals(CollectableResources other)
	{
		return this == other;
	}

	public override bool Equals(object obj)
	{
		return obj is CollectableResources && this == (CollectableResources)obj;
	}

	public override int GetHashCode()
	{
		// unchecked lets the multiplications by 397 wrap on overflow instead of throwing in a
		// checked build. Multiplying before each xor makes field order matter, so (1,2,0,0) and
		// (2,1,0,0) usually hash differently.
		unchecked
		{
			int hash = resourceA.GetHashCode();
			hash = hash * 397 ^ resourceB.GetHashCode();
			hash = hash * 397 ^ resourceC.GetHashCode();
			hash = hash * 397 ^ resourceD.GetHashCode();
			return hash;
		}
	}

	/// <summary>
	/// For logs: "(A, B, C, D)".
	/// </summary>
	public override string ToString()
	{
		// string.Format here uses the current culture, so 1.5 may print as 1,5.
		return string.Format("({0}, {1}, {2}, {3})", resourceA, resourceB, resourceC, resourceD);
	}

	#endregion
}
