using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The message log window: every message MessageManager keeps, newest first, one row each with its
/// play time, title, text and icon. Rows are copies of a template row and are reused; a row of a
/// message about a place or an object has a button that moves the camera there. While the window
/// is open new messages are added as they come.
/// </summary>
public class UIMessageLog : MonoBehaviour
{
    public Button btnClose;

    [Header("Row template (its parts below are found again in each copy)")]
    [SerializeField]
    GameObject _RowTemplate;
    [SerializeField]
    TextMeshProUGUI _TxtTitle;
    [SerializeField]
    TextMeshProUGUI _TxtDescription;
    [SerializeField]
    TextMeshProUGUI _TxtTime;
    [SerializeField]
    Image _ImgIcon;
    [SerializeField]
    Button _BtnFocus;

    [SerializeField]
    [Tooltip("Shown instead of the rows while there are no messages; optional.")]
    GameObject _pnlEmpty;

    class Row
    {
        public GameObject gameObject;
        public TextMeshProUGUI txtTitle, txtDescription, txtTime;
        public Image imgIcon;
        public Button btnFocus;
        public GameMessage message;
    }

    readonly List<Row> _Rows = new List<Row>();
    bool _initialized;

    public void Init()
    {
        if (_initialized)
            return;
        _initialized = true;

        _RowTemplate.SetActive(false);
        MessageManager.instance.OnNewMessage += OnNewMessage_Handler;
        Refresh();
    }

    private void OnDestroy()
    {
        if (_initialized && MessageManager.instanceExists)
            MessageManager.instance.OnNewMessage -= OnNewMessage_Handler;
    }

    private void OnEnable()
    {
        if (_initialized)
            Refresh();
    }

    private void OnNewMessage_Handler()
    {
        if (gameObject.activeInHierarchy)
            Refresh();
    }

    private void Refresh()
    {
        // The history runs from oldest to newest; the log shows it the other way round.
        List<GameMessage> messages = new List<GameMessage>(MessageManager.instance.MessageQueue);
        messages.Reverse();

        for (int i = 0; i < messages.Count; i++)
        {
            Row row = i < _Rows.Count ? _Rows[i] : CreateRow();
            SetRow(row, messages[i]);
            row.gameObject.transform.SetSiblingIndex(_RowTemplate.transform.GetSiblingIndex() + 1 + i);
        }

        // Rows left over from a longer history are hidden, not destroyed.
        for (int i = messages.Count; i < _Rows.Count; i++)
        {
            _Rows[i].message = null;
            _Rows[i].gameObject.SetActive(false);
        }

        if (_pnlEmpty != null)
            _pnlEmpty.SetActive(messages.Count == 0);
    }

    private Row CreateRow()
    {
        GameObject copy = Instantiate(_RowTemplate, _RowTemplate.transform.parent, false);
        Row row = new Row();
        row.gameObject = copy;
        row.txtTitle = FindPart(copy, _TxtTitle);
        row.txtDescription = FindPart(copy, _TxtDescription);
        row.txtTime = FindPart(copy, _TxtTime);
        row.imgIcon = FindPart(copy, _ImgIcon);
        row.btnFocus = FindPart(copy, _BtnFocus);
        if (row.btnFocus != null)
            row.btnFocus.onClick.AddListener(() => FocusCamera(row.message));
        _Rows.Add(row);
        return row;
    }

    private static void SetRow(Row row, GameMessage message)
    {
        row.message = message;
        if (row.txtTitle != null)
            row.txtTitle.text = message.title;
        if (row.txtDescription != null)
            row.txtDescription.text = message.description;
        if (row.txtTime != null)
            row.txtTime.text = FormatTextUtils.FormatTime_HHmmss(message.gameTime);
        if (row.imgIcon != null)
        {
            row.imgIcon.sprite = message.icon;
            row.imgIcon.enabled = message.icon != null;
        }
        if (row.btnFocus != null)
            row.btnFocus.gameObject.SetActive(HasPlace(message));
        row.gameObject.SetActive(true);
    }

    /// <summary>
    /// The copy's part at the same place under the row as templatePart is under the template.
    /// </summary>
    private T FindPart<T>(GameObject copy, T templatePart) where T : Component
    {
        if (templatePart == null)
            return null;
        if (templatePart.gameObject == _RowTemplate)
            return copy.GetComponent<T>();

        string path = templatePart.transform.name;
        Transform parent = templatePart.transform.parent;
        while (parent != null && parent != _RowTemplate.transform)
        {
            path = parent.name + "/" + path;
            parent = parent.parent;
        }

        Transform found = copy.transform.Find(path);
        return found != null ? found.GetComponent<T>() : null;
    }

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
