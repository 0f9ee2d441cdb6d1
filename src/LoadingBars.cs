/*
 * Shows the first amount child objects as bars and hides the rest, so 0 hides them all.
 */
using UnityEngine;

public class LoadingBars : MonoBehaviour
{
  public int GetLoadingBarsCount()
  {
    return transform.childCount;
  }

  public void ShowLoadingBars(int amount)
  {
    var max = transform.childCount;
    for (int i = 0; i < max; ++i)
    {
      transform.GetChild(i).gameObject.SetActive(amount > i);
    }
  }
}
