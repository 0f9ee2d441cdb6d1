using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// This class helps you add complex events list into the Unity Event Dictionary.
/// If you don't like to drug an unlimited events into Event Dictionary. 
/// You can attach this class into it and manage all your events from other classes.
/// </summary>
public class EventDispatcher : MonoBehaviour, ISerializationCallbackReceiver {
	[Serializable]
	private struct NamedEvent {
		public string name;
		public UnityEvent _event;

		public NamedEvent(string name, UnityEvent ev) {
			this.name = name;
			this._event = ev;
		}
	}

	[SerializeField, Tooltip("Call function 'EventDispatcherInvokeByName' with a string parameter as key (name) into this dictionary.")]
	private NamedEvent[] _eventDictionary;
	private Dictionary<string, NamedEvent> eventDictionary;

	public void OnBeforeSerialize() {
	}

	/// <summary>
	/// Rebuilds the name lookup after Unity deserializes the array; for duplicate names the last
	/// entry wins.
	/// </summary>
	public void OnAfterDeserialize() {
		try {
			if (_eventDictionary != null) {
				eventDictionary = new Dictionary<string, NamedEvent>();
				foreach (var namedEvent in _eventDictionary) {
					eventDictionary[namedEvent.name] = namedEvent;
				}
			}
		} catch {
			// A null name would throw inside the loop; the error is logged and the lookup may be
			// left partly filled.
			Debug.LogError("Error when deserializing EventDispatcher", this);
		}
	}

	/// <summary>
	/// Unknown names, and any call before deserialization has built the lookup, do nothing.
	/// </summary>
	public void EventDispatcherInvokeByName(String eventName) {
		NamedEvent namedEvent;
		if (eventDictionary != null && eventDictionary.TryGetValue(eventName, out namedEvent)) {
			if (namedEvent._event != null)
				namedEvent._event.Invoke();
		}
	}
}
