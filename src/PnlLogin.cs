/*
 * Runs the account panel that signs a player up or in with email and password, or through
 * Facebook. The two tabs share one email and password form, and the confirm field and sign-up
 * button show only on the sign-up tab. Facebook login is a chain of steps: SDK init, then Facebook
 * login, then a Graph request for the user's details, then a post to the game server. Each step is
 * guarded by a flag and a delayed timeout, and the details it gathers are stored on the Calbevia
 * singleton for later posts. Every successful server reply ends in getToken or its Facebook twin,
 * which store the access token and call OnLoginFunc.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine.UI;

using UniRx;

using SimpleJSON;
using Facebook;
using Facebook.MiniJSON;

/// <summary>
/// @brief sign up/in panel.
/// </summary>
public class PnlLogin : MonoBehaviour {

  /// <summary>
  /// Delays in seconds passed to Invoke for the init, login and Graph API timeouts.
  /// </summary>
  public const float FB_TIMEOUT_TIME = 10f;
  public const float FB_API_TIMEOUT_TIME = 10f;

  public Button tabSignIn, tabSignUp, btnFacebook;
  public InputField inputEmail, inputPassword, inputPasswordConfirm;

  public Button btnSignIn, btnSignUp;

  public Text txtError;
  public Text txtLoginInfo;
  public Text txtFacebook;
  public Text txtTabLogin, txtTabSignup;
  public Text txtPlaceholderEmail, txtPlaceholderPassword, txtPlaceholderConfirmPassword;
  public Text txtBtnLogin, txtBtnSignup;



  /// <summary>
  /// Set once the server answers a Facebook login without an access token. Signup then posts to
  /// "signupfb" with the stored Facebook details instead of "signup". Being private, only this
  /// class can change it, and it never resets it.
  /// </summary>
  private bool isSignupWithFb;

  /// <summary>
  /// Each flag is true while its Facebook step is pending. A timeout clears the flag so that a late
  /// callback is ignored, and a callback cancels the timeout so that it cannot fire afterwards.
  /// </summary>
  private bool isInitingFb, isLoggingInFb, isCallingFbApi;

  public void Init()
  {

  }

  /// <summary>
  /// Hides the main panel and opens this one, always on the sign-up tab.
  /// </summary>
  public void DisplayLogin()
  {
    Calbevia.Instance.pnlMain.gameObject.SetActive(false);
    this.gameObject.SetActive(true);
    DisplaySignUp();
  }

  public void DisplaySignUp()
  {
    // The active tab and the inactive tab swap fill and text colour pairs. DisplaySignIn applies
    // the same four colours the other way round.
    tabSignUp.GetComponent<Image>().color = new Color32(129, 212, 226, 255);
    txtTabSignup.color = new Color32(255, 255, 255, 255);
    tabSignIn.GetComponent<Image>().color = new Color32(255, 255, 225, 255);
    txtTabLogin.color = new Color32(32, 191, 213, 255);
    inputPasswordConfirm.gameObject.SetActive(true);
    btnSignUp.gameObject.SetActive(true);
    btnSignIn.gameObject.SetActive(false);
    txtError.text = string.Empty;
  }

  public void DisplaySignIn()
  {
    tabSignUp.GetComponent<Image>().color = new Color32(255, 255, 225, 255);
    txtTabSignup.color = new Color32(32, 191, 213, 255);
    tabSignIn.GetComponent<Image>().color = new Color32(129, 212, 226, 255);
    txtTabLogin.color = new Color32(255, 255, 255, 255);
    inputPasswordConfirm.gameObject.SetActive(false);
    btnSignUp.gameObject.SetActive(false);
    btnSignIn.gameObject.SetActive(true);
    txtError.text = string.Empty;
  }

  /// <summary>
  /// The loading panel stays up from LoginToFacebook until loginToCalbeviaWithFbResult or
  /// ErrorResponse handles the reply.
  /// </summary>
  private void loginToCalbeviaWithFb()
  {

    WWWForm post = new WWWForm();
    post.AddField("client_id", Calbevia.Instance.gameId);
    post.AddField("token", Calbevia.Instance.facebookToken);
    post.AddField("email", Calbevia.Instance.facebookEmail);
    post.AddField("platform", Calbevia.Instance.platform);

    txtError.text = string.Empty;
    txtError.color = Calbevia.BLACK_COLOR;
    Calbevia.Instance.CreatePost("loginfb2", post).Subscribe(x => {
      loginToCalbeviaWithFbResult(x);
    }, ex => {
      Calbevia.Instance.ErrorResponse(ex, "Error Sign In with Facebook");
    });


  }

  private void loginToCalbeviaWithFbResult(string res)
  {
    Calbevia.Instance.pnlLoading.ShowPanel(false);
    JSONNode dataNode = JSONNode.Parse(res);
    string errorMsg;
    if ((errorMsg = Calbevia.Instance.HasError(res)) != null)
    {
      // The two raw server messages for a bad account become one localized text. Any other message
      // is shown as sent.
      if (errorMsg == "not found" || errorMsg == "Password Mismatch")
      {
        txtError.text = GnLanguage.Get("INCORRECT_EMAIL_PASSWORD");
      }
      else
      {
        txtError.text = errorMsg;
      }
      txtError.color = Calbevia.RED_COLOR;
      return;
    }

    // No access token means the Facebook account has no game account yet. The panel switches to
    // sign-up with the Facebook email filled in and marks the next Signup as a Facebook one, so
    // the player only has to choose a password.
    if (dataNode["access_token"] == null)
    {
      isSignupWithFb = true;
      btnFacebook.interactable = false;
      inputEmail.text = Calbevia.Instance.facebookEmail;
      DisplaySignUp();
      txtError.text = GnLanguage.Get("PLEASE_FILL_IN_ALL_FIELDS");
      txtError.color = Calbevia.RED_COLOR;
      return;
    }

    Calbevia.Instance.isLoginThisSession = true;
    Calbevia.Instance.token = dataNode["access_token"];
    if (Calbevia.Instance.OnLoginFunc != null) Calbevia.Instance.OnLoginFunc();
  }

  /// <summary>
  /// Entry point of the Facebook chain. If the SDK is already initialized, SetFbInit runs at once
  /// without a timeout being scheduled.
  /// </summary>
  public void LoginToFacebook()
  {
    Calbevia.Instance.pnlLoading.ShowPanel(true);
    Resources.UnloadUnusedAssets();

    isInitingFb = true;
    if (!FB.IsInitialized)
    {
      Invoke("onFBInitTimeout", FB_TIMEOUT_TIME);

      Debug.Log("calbevia fb init called");
      FB.Init(SetFbInit);
    }
    else
    {
      SetFbInit();
    }
  }

  private void onFBInitTimeout()
  {
    isInitingFb = false;
    Calbevia.Instance.pnlMessage.DisplayErrorMessage(GnLanguage.Get("REQUEST_FAILED_CHECK_INTERNET"));
    Calbevia.Instance.pnlLoading.ShowPanel(false);
  }

  private void SetFbInit()
  {
    // Cancelling is harmless when no timeout was scheduled. If the init timeout already fired,
    // isInitingFb is false and nothing further happens.
    CancelInvoke("onFBInitTimeout");
    if (isInitingFb)
    {
      isInitingFb = false;
      // A new Facebook login is asked for when there is no SDK session, or when no business token
      // has been stored yet. Otherwise the chain goes straight to the Graph request.
      if (!FB.IsLoggedIn || Calbevia.Instance.facebookToken == null)
      {
        isLoggingInFb = true;
        Invoke("onFBLoginTimeout", FB_TIMEOUT_TIME);

        FB.Login("email,user_friends,publish_actions", FbLoginCallback);
      }
      else
      {
        GetFbUserDetail();
      }
    }
  }

  private void onFBLoginTimeout()
  {
    isLoggingInFb = false;
    Calbevia.Instance.pnlMessage.DisplayErrorMessage(GnLanguage.Get("REQUEST_FAILED_CHECK_INTERNET"));
    Calbevia.Instance.pnlLoading.ShowPanel(false);
  }

  private void FbLoginCallback(FBResult result)
  {
    CancelInvoke("onFBLoginTimeout");
    if (isLoggingInFb)
    {
      isLoggingInFb = false;
      if (FB.IsLoggedIn)
      {
        // OnCalbeviaFBLoginFunc runs right after GetFbUserDetail starts its request, without
        // waiting for the server login.
        GetFbUserDetail();

        if (Calbevia.Instance.OnCalbeviaFBLoginFunc != null) Calbevia.Instance.OnCalbeviaFBLoginFunc();
      }
      else
      {
        Calbevia.Instance.pnlMessage.DisplayErrorMessage(GnLanguage.Get("REQUEST_FAILED_CHECK_INTERNET"));
        Calbevia.Instance.pnlLoading.ShowPanel(false);
      }
    }
  }

  private void GetFbUserDetail()
  {
    // Same guard pattern as init and login: the flag and the timeout are both set before FB.API is
    // called.
    isCallingFbApi = true;
    Invoke("onFBApiTimeout", FB_API_TIMEOUT_TIME);

    FB.API("/me?fields=name,email,id,gender,token_for_business,verified", HttpMethod.GET, GetFbUserDetailCallback);
  }

  private void onFBApiTimeout()
  {
    isCallingFbApi = false;
    Calbevia.Instance.pnlMessage.DisplayErrorMessage(GnLanguage.Get("REQUEST_FAILED_CHECK_INTERNET"));
    Calbevia.Instance.pnlLoading.ShowPanel(false);
  }

  private void GetFbUserDetailCallback(FBResult result)
  {
    CancelInvoke("onFBApiTimeout");
    if (isCallingFbApi)
    {
      isCallingFbApi = false;
      if (result.Error != null)
      {
        Calbevia.Instance.pnlMessage.DisplayErrorMessage(result.Error);
        Calbevia.Instance.pnlLoading.ShowPanel(false);
        return;
      }

      Dictionary<string, object> data = Json.Deserialize(result.Text) as Dictionary<string, object>;
      // The name and token_for_business are read without a key check, whereas email may be absent
      // and is then stored as an empty string.
      Calbevia.Instance.facebookToken = (string)data["token_for_business"];
      Calbevia.Instance.facebookName = (string)data["name"];
      if (data.ContainsKey("email"))
        Calbevia.Instance.facebookEmail = (string)data["email"];
      else
        Calbevia.Instance.facebookEmail = string.Empty;
      // Any value other than "male", including a missing gender, is stored as "F".
      if (data.ContainsKey("gender") && (string)data["gender"] == "male")
        Calbevia.Instance.facebookGender = "M";
      else
        Calbevia.Instance.facebookGender = "F";

      loginToCalbeviaWithFb();
    }
  }

  public void Signup()
  {

    // The loading panel is shown first, so each failed check below must hide it again before
    // returning.
    txtError.text = string.Empty;
    txtError.color = Calbevia.BLACK_COLOR;
    Calbevia.Instance.pnlLoading.ShowPanel(true);

    // Sign-up and Login both trim the fields, so a password is sent without spaces around it.
    string password = inputPassword.text.Trim();
    string email = inputEmail.text.Trim();
    if (email == string.Empty || password == string.Empty)
    {
      txtError.text = GnLanguage.Get("PLEASE_FILL_IN_ALL_FIELDS");
      txtError.color = Calbevia.RED_COLOR;
      Calbevia.Instance.pnlLoading.ShowPanel(false);
      return;
    }

    if (email.Length < 5)
    {
      txtError.text = GnLanguage.Get("INVALID_EMAIL_ADDRESS");
      txtError.color = Calbevia.RED_COLOR;
      Calbevia.Instance.pnlLoading.ShowPanel(false);
      return;
    }
    // Case-insensitive email pattern: a dot-separated local part, then "@", then one or more
    // labels that end in a dot, then a final label. No label may start or end with a hyphen.
    bool validMail = Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
    if (!validMail)
    {
      txtError.text = GnLanguage.Get("INVALID_EMAIL_ADDRESS");
      txtError.color = Calbevia.RED_COLOR;
      Calbevia.Instance.pnlLoading.ShowPanel(false);
      return;
    }

    if (password.Length < 5)
    {
      txtError.text = GnLanguage.Get("MINIMUM_5_CHARACTER_FOR_PASSWORD");
      txtError.color = Calbevia.RED_COLOR;
      Calbevia.Instance.pnlLoading.ShowPanel(false);
      return;
    }

    // The confirmation is trimmed like the password before they are compared.
    if (password != inputPasswordConfirm.text.Trim())
    {
      txtError.text = GnLanguage.Get("BOTH_PASSWORD_FIELD_MUST_MATCH");
      txtError.color = Calbevia.RED_COLOR;
      Calbevia.Instance.pnlLoading.ShowPanel(false);
      return;
    }

    // Both branches send the trimmed form values, and both pass the reply to getToken. The
    // Facebook branch also sends the stored Facebook token, name and gender.
    if (!isSignupWithFb)
    {
      WWWForm post = new WWWForm();
      post.AddField("email", email);
      post.AddField("password", password);
      post.AddField("client_id", Calbevia.Instance.gameId);
      post.AddField("platform", Calbevia.Instance.platform);
      post.AddField("locale", GnLanguage.currentLanguage.ToString());
      Calbevia.Instance.CreatePost("signup", post).Subscribe(x => {
        getToken(x);
      }, ex => {
        Calbevia.Instance.ErrorResponse(ex, "Error Sign Up");
      });
    }
    else
    {
      WWWForm post = new WWWForm();
      post.AddField("client_id", Calbevia.Instance.gameId);
      post.AddField("token", Calbevia.Instance.facebookToken);
      post.AddField("name", Calbevia.Instance.facebookName);
      post.AddField("email", email);
      post.AddField("password", password);
      post.AddField("gender", Calbevia.Instance.facebookGender);
      post.AddField("platform", Calbevia.Instance.platform);
      post.AddField("locale", GnLanguage.currentLanguage.ToString());
      Calbevia.Instance.CreatePost("signupfb", post).Subscribe(x => {
        getToken(x);
      }, ex => {
        Calbevia.Instance.ErrorResponse(ex, "Error Sign In with Facebook");
      });
    }
  }

  /// <summary>
  /// Only checks that both fields are filled. The server judges the format and the credentials, and
  /// getToken shows its answer.
  /// </summary>
  public void Login()
  {
    txtError.text = string.Empty;
    txtError.color = Calbevia.BLACK_COLOR;
    Calbevia.Instance.pnlLoading.ShowPanel(true);

    string password = inputPassword.text.Trim();
    string email = inputEmail.text.Trim();
    if (email == string.Empty || password == string.Empty)
    {
      txtError.text = GnLanguage.Get("PLEASE_FILL_IN_ALL_FIELDS");
      txtError.color = Calbevia.RED_COLOR;
      Calbevia.Instance.pnlLoading.ShowPanel(false);
      return;
    }
    WWWForm post = new WWWForm();
    post.AddField("email", email);
    post.AddField("password", password);
    post.AddField("client_id", Calbevia.Instance.gameId);
    post.AddField("platform", Calbevia.Instance.platform);
    Calbevia.Instance.CreatePost("login", post).Subscribe(x => {
      getToken(x);
    }, ex => {
      Calbevia.Instance.ErrorResponse(ex, "Error Sign In");
    });
  }

  /// <summary>
  /// Shared reply handler for sign-up, Facebook sign-up and login. It uses the same error mapping
  /// as loginToCalbeviaWithFbResult, but a missing token here is shown as a fixed English error
  /// instead of a switch to sign-up.
  /// </summary>
  private void getToken(string res)
  {
    Calbevia.Instance.pnlLoading.ShowPanel(false);

    JSONNode dataNode = JSONNode.Parse(res);
    string errorMsg;
    if ((errorMsg = Calbevia.Instance.HasError(res)) != null)
    {
      if (errorMsg == "not found" || errorMsg == "Password Mismatch")
      {
        txtError.text = GnLanguage.Get("INCORRECT_EMAIL_PASSWORD");
      }
      else
      {
        txtError.text = errorMsg;
      }
      txtError.color = Calbevia.RED_COLOR;
      return;
    }

    if (dataNode["access_token"] == null)
    {
      txtError.text = "ERROR: no access token returned";
      txtError.color = Calbevia.RED_COLOR;
      return;
    }

    // The session flag and the token are set before OnLoginFunc runs, so the callback can rely on
    // them.
    Calbevia.Instance.isLoginThisSession = true;
    Calbevia.Instance.token = dataNode["access_token"];
    if (Calbevia.Instance.OnLoginFunc != null) Calbevia.Instance.OnLoginFunc();
  }

  public void UpdateLocale()
  {
    // The format arguments fill the localized text: {0} and {2} are line breaks and {1} is the
    // currency name.
    txtLoginInfo.text = string.Format(GnLanguage.Get("LOGIN_DESCRIPTION"), "\n", GnLanguage.Get("PREMIUM_CURRENCY"), "\n");
    txtFacebook.text = GnLanguage.Get("SIGN_UP_OR_LOGIN_WITH_FACEBOOK");
    //tab
    txtTabLogin.text = GnLanguage.Get("LOGIN_TAB_DESCRIPTION");
    // Here {0} is a line break, {1} is the sign-up reward amount and {2} is the currency name.
    txtTabSignup.text = string.Format(GnLanguage.Get("SIGNUP_TAB_DESCRIPTION"), "\n", Calbevia.Instance.signupPremiumCurrencyReward, GnLanguage.Get("PREMIUM_CURRENCY"));

    //input placeholder
    txtPlaceholderEmail.text = GnLanguage.Get("EMAIL");
    txtPlaceholderPassword.text = GnLanguage.Get("PASSWORD");
    txtPlaceholderConfirmPassword.text = GnLanguage.Get("CONFIRM_PASSWORD");
    txtBtnLogin.text = GnLanguage.Get("LOG_IN");
    txtBtnSignup.text = GnLanguage.Get("SIGN_UP");
  }
}
