/*
 * Checks the login panel on the scene that Example.BuildScene makes, against one in-memory account
 * server kept in a static field. xUnit makes a new instance for each test, so each test gets a
 * fresh scene, a Calbevia.Instance with no token and a login count of zero. Accounts persist on
 * the server across tests, which is why each test uses its own email. Assertions follow each call
 * directly, so the request and its handling are expected to be done by then.
 */
using UnityEngine;
using UnityEngine.UI;

using Facebook;
using Xunit;

/// <summary>
/// The panel's jobs on the example's scene, against the account server stand-in.
/// </summary>
public class PnlLoginTests {

  /// <summary>
  /// This is not the example's default port, so both can listen at once.
  /// </summary>
  private const string URL = "http://localhost:8766/";
  private static AccountServer server;

  private PnlLogin panel;
  private int logins;

  public PnlLoginTests()
  {
    // Started once, because a second listener on the same address would fail to start.
    if (server == null) server = new AccountServer(URL);
    panel = Scene();
  }

  private PnlLogin Scene()
  {
    PnlLogin scene = Example.BuildScene(URL);
    // Replaces the printing callback that BuildScene sets, so that logins are counted instead.
    Calbevia.Instance.OnLoginFunc = () => logins++;
    return scene;
  }

  private static bool Loading()
  {
    return Calbevia.Instance.pnlLoading.gameObject.activeSelf;
  }

  private void Fill(string email, string password, string passwordConfirm)
  {
    panel.inputEmail.text = email;
    panel.inputPassword.text = password;
    panel.inputPasswordConfirm.text = passwordConfirm;
  }

  [Fact]
  public void OpenLabelsThePanelAndShowsSignUp()
  {
    Assert.Equal("Sign up to keep your progress safe.\nNew players get free Gems!\nPlay on any device.", panel.txtLoginInfo.text);
    Assert.Equal("Sign up\nand get 50 Gems", panel.txtTabSignup.text);
    // pnlMain is built active, so this shows that opening the panel turned it off.
    Assert.False(Calbevia.Instance.pnlMain.activeSelf);
    Assert.False(panel.btnSignIn.gameObject.activeSelf);
  }

  [Fact]
  public void SwitchTabsSwapsColoursFieldsAndButtons()
  {
    panel.txtError.text = "old";
    panel.DisplaySignIn();
    Assert.Equal<Color>(new Color32(129, 212, 226, 255), panel.tabSignIn.GetComponent<Image>().color);
    Assert.Equal<Color>(new Color32(32, 191, 213, 255), panel.txtTabSignup.color);
    Assert.False(panel.inputPasswordConfirm.gameObject.activeSelf);
    Assert.True(panel.btnSignIn.gameObject.activeSelf);
    Assert.Equal(string.Empty, panel.txtError.text);
    panel.DisplaySignUp();
    Assert.True(panel.inputPasswordConfirm.gameObject.activeSelf);
  }

  [Fact]
  public void SignUpStoresTheTokenAndShowsAServerError()
  {
    Fill("signup@example.com", "abcde ", "abcde ");
    panel.Signup();
    Assert.NotNull(Calbevia.Instance.token);
    Assert.Equal(1, logins);
    Assert.False(Loading());
    // A second signup with the same email gets the server's error text as it is, with no new
    // login.
    panel.Signup();
    Assert.Equal("This email is already registered", panel.txtError.text);
    Assert.Equal(Calbevia.RED_COLOR, panel.txtError.color);
    Assert.Equal(1, logins);
  }

  [Theory]
  [InlineData("", "abcde", "abcde", "PLEASE_FILL_IN_ALL_FIELDS")]
  [InlineData("a@b", "abcde", "abcde", "INVALID_EMAIL_ADDRESS")]
  [InlineData("not an email", "abcde", "abcde", "INVALID_EMAIL_ADDRESS")]
  [InlineData("short@example.com", "abcd", "abcd", "MINIMUM_5_CHARACTER_FOR_PASSWORD")]
  [InlineData("differ@example.com", "abcde", "abcdf", "BOTH_PASSWORD_FIELD_MUST_MATCH")]
  public void SignUpRefusesBadFieldsWithoutPosting(string email, string password, string passwordConfirm, string key)
  {
    // Each case fails a check before any post: the token stays null and loading never shows.
    Fill(email, password, passwordConfirm);
    panel.Signup();
    Assert.Equal(GnLanguage.Get(key), panel.txtError.text);
    Assert.Equal(Calbevia.RED_COLOR, panel.txtError.color);
    Assert.False(Loading());
    Assert.Null(Calbevia.Instance.token);
  }

  [Fact]
  public void LogInStoresTheTokenOrShowsIncorrectEmailPassword()
  {
    Fill("login@example.com", "abcde ", "abcde ");
    // There is no account yet, so the server answers "not found" here and "Password Mismatch"
    // below; both are expected to show as the same text.
    panel.Login();
    Assert.Equal(GnLanguage.Get("INCORRECT_EMAIL_PASSWORD"), panel.txtError.text);
    Assert.False(Calbevia.Instance.isLoginThisSession);
    panel.Signup();
    panel.DisplaySignIn();
    panel.inputPassword.text = "wrong";
    panel.Login();
    Assert.Equal(GnLanguage.Get("INCORRECT_EMAIL_PASSWORD"), panel.txtError.text);
    Assert.Equal(Calbevia.RED_COLOR, panel.txtError.color);
    Assert.Equal(1, logins);
    // Cleared so that the check below proves this login set a new token.
    Calbevia.Instance.token = null;
    panel.inputPassword.text = "abcde ";
    panel.Login();
    Assert.NotNull(Calbevia.Instance.token);
    Assert.Equal(2, logins);
  }

  [Fact]
  public void FacebookSignsUpANewProfileThenLogsIn()
  {
    FB.profile = "{\"name\": \"Bo\", \"email\": \"bo@example.com\", \"token_for_business\": \"fb-bo\"}";
    panel.LoginToFacebook();
    Assert.Equal("F", Calbevia.Instance.facebookGender);
    Assert.Equal("bo@example.com", panel.inputEmail.text);
    Assert.False(panel.btnFacebook.interactable);
    Assert.Equal(0, logins);
    Fill("bo@example.com", "secret", "secret");
    panel.Signup();
    Assert.Equal(1, logins);
    // Scene() gives a new Calbevia with no token. Its Facebook login finds the account only if the
    // signup above registered token fb-bo, which the server does for signupfb alone.
    Scene().LoginToFacebook();
    Assert.NotNull(Calbevia.Instance.token);
    Assert.Equal(2, logins);
  }

  [Fact]
  public void RefusedFacebookLoginShowsTheMessage()
  {
    FB.profile = null;
    panel.LoginToFacebook();
    Assert.Equal(GnLanguage.Get("REQUEST_FAILED_CHECK_INTERNET"), Calbevia.Instance.pnlMessage.txtMessage.text);
    Assert.False(Loading());
    // Invoke only records calls in the stub, so this checks that the refused login left none
    // pending.
    Assert.False(panel.IsInvoking());
  }

  [Fact]
  public void FailedRequestShowsTheErrorInTheMessagePanel()
  {
    // Nothing listens on port 1, so the post fails and the error goes to the message panel.
    Calbevia.Instance.url = "http://localhost:1/";
    Fill("unreachable@example.com", "abcde", "abcde");
    panel.Login();
    Assert.True(Calbevia.Instance.pnlMessage.gameObject.activeSelf);
    Assert.StartsWith("Error Sign In: ", Calbevia.Instance.pnlMessage.txtMessage.text);
    Assert.False(Loading());
  }
}
