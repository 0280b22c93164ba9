using UnityEngine;

/// <summary>
/// The loading panel shown while a request runs.
/// </summary>
public class PnlLoading : MonoBehaviour {

  public void ShowPanel(bool show)
  {
    this.gameObject.SetActive(show);
  }
}
