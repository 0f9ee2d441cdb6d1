/*
 * Shows an info text beside a looping loading-bar animation that lights one more bar each interval
 * of unscaled time and wraps back to one after the maximum.
 */
using UnityEngine;
using TMPro;

public class UITextBox : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI txtInfo;
    [SerializeField]
    private LoadingBars _LoadingBars;
    private int _maxLoadingBarsCount;
    private int _loadingBarsShown;
    [SerializeField][Tooltip("Time in seconds between updating the loading bars count.")]
    private float _loadingBarUpdateTime = 1f;
    private float _timer;

    private void Start()
    {
        _maxLoadingBarsCount = _LoadingBars.GetLoadingBarsCount();
    }

    private void Update()
    {
        // Unscaled time keeps the bars moving even when the time scale is zero.
        _timer += Time.unscaledDeltaTime;
        if( _timer >= _loadingBarUpdateTime ) {
            _timer = 0;
            // With three bars the shown count runs 1, 2, 3, 1, and so on.
            if( ++_loadingBarsShown > _maxLoadingBarsCount ) {
                _loadingBarsShown = 1;
            }
            _LoadingBars.ShowLoadingBars( _loadingBarsShown );
        }
    }

    public void Show( string infoText )
    {
        _timer = 0;
        _loadingBarsShown = 1;
        txtInfo.text = infoText;
        gameObject.SetActive( true );
        _LoadingBars.ShowLoadingBars( _loadingBarsShown );
    }

    public void Hide()
    {
        // An inactive object gets no Update calls, so the animation stops until Show restarts it
        // at one bar.
        gameObject.SetActive( false );
    }
}
