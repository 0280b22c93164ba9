using UnityEngine;
using System;

using UniRx;

using SimpleJSON;

/// <summary>
/// The account service's hub: its settings, the session's account and the calls to the account server.
/// </summary>
public class Calbevia : MonoBehaviour {

  public static Calbevia Instance;

  public static readonly Color BLACK_COLOR = new Color(0f, 0f, 0f, 1f);
  public static readonly Color RED_COLOR = new Color(1f, 0f, 0f, 1f);

  /// <summary>
  /// The account server's address, ending with a slash; the api names are added to it.
  /// </summary>
  public string url;
  public string gameId, platform;
  public int signupPremiumCurrencyReward;

  public GameObject pnlMain;
  public PnlLoading pnlLoading;
  public PnlMessage pnlMessage;

  public Action OnLoginFunc, OnCalbeviaFBLoginFunc;

  public bool isLoginThisSession;
  public string token;
  public string facebookToken, facebookEmail, facebookName, facebookGender;

  private void Awake()
  {
    Instance = this;
  }

  public IObservable<string> CreatePost(string api, WWWForm post)
  {
    return ObservableWWW.Post(url + api, post);
  }

  public void ErrorResponse(Exception ex, string title)
  {
    pnlLoading.ShowPanel(false);
    pnlMessage.DisplayErrorMessage(title + ": " + ex.Message);
  }

  /// <summary>
  /// The reply's error text, or null when it has none.
  /// </summary>
  public string HasError(string reply)
  {
    return JSONNode.Parse(reply)["error"];
  }
}
