using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The message panel that tells the player what went wrong.
/// </summary>
public class PnlMessage : MonoBehaviour {

  public Text txtMessage;

  public void DisplayErrorMessage(string message)
  {
    txtMessage.text = message;
    this.gameObject.SetActive(true);
  }
}
