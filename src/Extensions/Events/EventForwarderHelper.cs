/*
 * Stores target and forwarder pairs in two parallel lists at the same index, so Remove can return
 * the forwarder added with a target. Null arguments are rejected. A target may be added more than
 * once, and Remove takes only its earliest pair, matched by reference.
 */
using System.Collections.Generic;
using UnityEngine;
using Extensions.Events;

namespace Extensions.Events
{
	/// <summary>
	/// Keeps targets paired with their forwarders, mainly used for event dispatchers.
	/// </summary>
	public class EventForwarderHelper<TTarget, TForwarder> where TTarget : class where TForwarder : class
	{
		private List<TTarget> targets = new List<TTarget>();
		private List<TForwarder> forwarders = new List<TForwarder>();

		public bool Add(TTarget target, TForwarder forwarder)
		{
			if (target == null || forwarder == null)
			{
				return false;
			}

			targets.Add(target);
			forwarders.Add(forwarder);
			return true;
		}

		public bool Remove(TTarget target, out TForwarder forwarder)
		{
			if (target == null)
			{
				forwarder = null;
				return false;
			}

			for (int i = 0; i < targets.Count; i++)
			{
				if (targets[i] == target)
				{
					forwarder = forwarders[i];
					targets.RemoveAt(i);
					forwarders.RemoveAt(i);
					return true;
				}
			}

			forwarder = null;
			return false;
		}
	}
}
