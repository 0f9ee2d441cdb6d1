using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Keeps a capped history of messages plus a display queue whose head is the message currently on
/// screen.
/// </summary>
public class MessageManager : SingletonMonoBehaviour<MessageManager>
{
    public const string SINGLETON_GAME_OBJECT_TAG = "MessageManager";    // Display queue - only one message will be displayed at a time

    // We don't want the player to miss important messages
    private Queue<GameMessage> _DisplayQueue;


    [SerializeField]
    private int _messageQueueSize = 30;


    [Space(10)]
    [SerializeField]
    [Tooltip("Message duration in seconds if one message is in display queue.")]
    private float _messageDuration1 = 8;

    [SerializeField]
    [Tooltip("Message duration in seconds if two messages are in display queue.")]
    private float _messageDuration2 = 4;

    [SerializeField]
    [Tooltip("Message duration in seconds if three messages are in display queue.")]
    private float _messageDuration3 = 3;

    [SerializeField]
    [Tooltip("Message duration in seconds if four messages are in display queue.")]
    private float _messageDuration4 = 2;

    [SerializeField]
    [Tooltip("Message duration in seconds if five or more messages are in display queue.")]
    private float _messageDuration5 = 1;

    private float _displayTimer;

    // ================================
    /// <summary>
    /// Queue holding all messages from oldest to newest.
    /// </summary>
    public Queue<GameMessage> MessageQueue { get; private set; }

    public event Action<GameMessage> OnShowMessage;
    public event Action OnHideMessage;
    public event Action OnNewMessage;

    // ================================
    public static MessageManager instance
    {
        get { return Instance(SINGLETON_GAME_OBJECT_TAG); }
    }

    public static MessageManager tryInstance
    {
        get { return TryInstance(SINGLETON_GAME_OBJECT_TAG); }
    }

    public static bool instanceExists
    {
        get { return InstanceExists(SINGLETON_GAME_OBJECT_TAG); }
    }

    // ================================
    protected override void AwakeSingleton()
    {
        MessageQueue = new Queue<GameMessage>(_messageQueueSize);
        _DisplayQueue = new Queue<GameMessage>();
    }

    void Update()
    {
        // The display timer does not advance while loading or saving, so messages are not skipped
        // during that time.
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        // Display time shrinks as the backlog grows. With the defaults, 2 queued gives 4 s each
        // and 5 or more gives 1 s each.
        switch (_DisplayQueue.Count)
        {
            case 0: // No messages to display
                return;
            // The last message is hidden and dequeued rather than followed by another.
            case 1:
                if (_displayTimer >= _messageDuration1)
                {
                    if (OnHideMessage != null)
                    {
                        OnHideMessage();
                    }
                    _DisplayQueue.Dequeue();
                    _displayTimer = 0;
                }
                break;
            case 2:
                if (_displayTimer >= _messageDuration2)
                {
                    ShowNextMessage();
                }
                break;
            case 3:
                if (_displayTimer >= _messageDuration3)
                {
                    ShowNextMessage();
                }
                break;
            case 4:
                if (_displayTimer >= _messageDuration4)
                {
                    ShowNextMessage();
                }
                break;
            default:
                if (_displayTimer >= _messageDuration5)
                {
                    ShowNextMessage();
                }
                break;
        }

        // Added after the check, so a timer that was just reset starts counting from this frame.
        _displayTimer += Time.deltaTime;
    }

    /// <summary>
    /// Adds a message to the queue.
    /// Message is not displayed immediately.
    /// Old messages are displayed first.
    /// </summary>
    public void AddMessage(string title, string description, GameObject GameObject, Sprite icon)
    {
        AddMessageInner(title, description, GameObject, null, icon);
    }

    /// <summary>
    /// Adds a message to the queue with interactive icon that focuses the camera towards the position.
    /// Message is not displayed immediately.
    /// Old messages are displayed first.
    /// </summary>
    public void AddMessage(string title, string description, Vector3 position, Sprite icon)
    {
        AddMessageInner(title, description, null, position, icon);
    }

    /// <summary>
    /// Adds a message to the queue.
    /// Message is not displayed immediately.
    /// Old messages are displayed first.
    /// </summary>
    public void AddMessage(string title, string description, Sprite icon)
    {
        AddMessageInner(title, description, null, null, icon);
    }

    private void AddMessageInner(string title, string description, GameObject GameObject, Vector3? position, Sprite icon)
    {
        GameMessage message = new GameMessage(title, description, GameLogic.instance.playTime, GameObject, position, icon);

        // If queue is full, dequeue the oldest message
        if (MessageQueue.Count >= _messageQueueSize)
        {

            // Only the history is capped; the display queue grows without limit.
            MessageQueue.Dequeue();
        }

        // Enqueue message
        MessageQueue.Enqueue(message);
        _DisplayQueue.Enqueue(message);

        // Display message if display queue is empty, message is displayed immediately
        if (_DisplayQueue.Count == 1)
        {
            if (OnShowMessage != null)
            {
                OnShowMessage(message);
            }

            _displayTimer = 0;

            GameLogic.instance.uiTipsonManager.FireAction(UITipsonManager.ETipsonAction.WaveUpLeft);
        }

        if (OnNewMessage != null)
        {
            OnNewMessage();
        }
    }

    public void ClearHistory()
    {
        MessageQueue.Clear();
        _DisplayQueue.Clear();
        if (OnHideMessage != null) OnHideMessage();
        _displayTimer = 0;
    }

    private void ShowNextMessage()
    {
        // Called only when at least two messages are queued, so Peek after Dequeue always has an
        // element.
        _DisplayQueue.Dequeue();

        if (OnShowMessage != null)
            OnShowMessage(_DisplayQueue.Peek());

        _displayTimer = 0;
    }

}
