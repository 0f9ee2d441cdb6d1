using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The alert strip for game messages: shows the message MessageManager puts on screen and hides
/// when it is taken off. Its toggle opens the message log (UIManager wires that), and a badge
/// counts the messages that came while the log was closed. A message about a place or an object
/// gets a button that moves the camera there.
/// </summary>
public class UIMessageAlert : MonoBehaviour
{
    public Toggle tglMessageLogWindow;

    [SerializeField]
    GameObject _pnlAlert;
    [SerializeField]
    TextMeshProUGUI _TxtTitle;
    [SerializeField]
    TextMeshProUGUI _TxtDescription;
    [SerializeField]
    Image _ImgIcon;
    [SerializeField]
    [Tooltip("Moves the camera to the message's place; shown only for messages that have one.")]
    Button _BtnFocus;
    [SerializeField]
    GameObject _pnlUnread;
    [SerializeField]
    TextMeshProUGUI _TxtUnread;

    GameMessage _shownMessage;
    int _unreadCount;
    bool _initialized;

    public void Init()
    {
        if (_initialized)
            return;
        _initialized = true;

        MessageManager messageManager = MessageManager.instance;
        messageManager.OnShowMessage += OnShowMessage_Handler;
        messageManager.OnHideMessage += OnHideMessage_Handler;
        messageManager.OnNewMessage += OnNewMessage_Handler;

        if (_BtnFocus != null)
            _BtnFocus.onClick.AddListener(btnFocus_OnClick);

        // Opening the log marks everything as read.
        tglMessageLogWindow.onValueChanged.AddListener(tglMessageLogWindow_OnValueChanged);

        OnHideMessage_Handler();
        SetUnreadCount(0);
    }

    private void OnDestroy()
    {
        if (_initialized && MessageManager.instanceExists)
        {
            MessageManager messageManager = MessageManager.instance;
            messageManager.OnShowMessage -= OnShowMessage_Handler;
            messageManager.OnHideMessage -= OnHideMessage_Handler;
            messageManager.OnNewMessage -= OnNewMessage_Handler;
        }
    }

    private void OnShowMessage_Handler(GameMessage message)
    {
        _shownMessage = message;

        if (_TxtTitle != null)
            _TxtTitle.text = message.title;
        if (_TxtDescription != null)
            _TxtDescription.text = message.description;
        if (_ImgIcon != null)
        {
            _ImgIcon.sprite = message.icon;
            _ImgIcon.enabled = message.icon != null;
        }
        if (_BtnFocus != null)
            _BtnFocus.gameObject.SetActive(HasPlace(message));

        if (_pnlAlert != null)
            _pnlAlert.SetActive(true);
    }

    private void OnHideMessage_Handler()
    {
        _shownMessage = null;
        if (_pnlAlert != null)
            _pnlAlert.SetActive(false);
    }

    private void OnNewMessage_Handler()
    {
        if (!tglMessageLogWindow.isOn)
            SetUnreadCount(_unreadCount + 1);
    }

    private void tglMessageLogWindow_OnValueChanged(bool isOn)
    {
        if (isOn)
            SetUnreadCount(0);
    }

    private void SetUnreadCount(int count)
    {
        _unreadCount = count;
        if (_pnlUnread != null)
            _pnlUnread.SetActive(count > 0);
        if (_TxtUnread != null)
            _TxtUnread.text = count.ToString();
    }

    private void btnFocus_OnClick()
    {
        FocusCamera(_shownMessage);
    }

    /// <summary>
    /// A message about an object that is gone (destroyed since) has no place any more.
    /// </summary>
    private static bool HasPlace(GameMessage message)
    {
        return message != null && (message.GameObject != null || message.position.HasValue);
    }

    private static void FocusCamera(GameMessage message)
    {
        if (!HasPlace(message) || GameLogic.instance == null || GameLogic.instance.mainCamera == null)
            return;

        Vector3 position = message.GameObject != null ? message.GameObject.transform.position : message.position.Value;
        GameLogic.instance.mainCamera.SetPointOfInterestPosition(position);
    }
}
