/*
 * Runs the login panel as a console program: it starts the in-memory account server, builds the
 * scene, and then, for each line read from standard input, performs one action on the panel and
 * prints what shows. The tests reuse BuildScene. Print reads the message and loading panels
 * through Calbevia.Instance, which is set when its component is added.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;

using UnityEngine.UI;

using Facebook;

/// <summary>
/// Does Unity's part: runs the panel from standard input, one action a line, and prints it after each.
/// </summary>
public static class Example {

  public static void Main(string[] args)
  {
    // Must end with a slash, since the api name is added straight after it.
    string url = args.Length > 0 ? args[0] : "http://localhost:8765/";
    // If the listener cannot start here, for instance because another copy holds the address, the
    // panel still posts to whatever answers there.
    try
    {
      new AccountServer(url);
    }
    catch (HttpListenerException)
    {
      Console.WriteLine("account server already at " + url);
    }
    PnlLogin panel = BuildScene(url);
    Console.WriteLine(Print(panel));
    string line;
    while ((line = Console.ReadLine()) != null)
    {
      Act(panel, line);
      Console.WriteLine(Print(panel));
    }
  }

  /// <summary>
  /// The scene's objects, set and wired, and the login panel opened.
  /// </summary>
  public static PnlLogin BuildScene(string url)
  {
    // AddComponent runs Awake, which sets Calbevia.Instance.
    Calbevia calbevia = new GameObject("Calbevia").AddComponent<Calbevia>();
    calbevia.url = url;
    calbevia.gameId = "example";
    calbevia.platform = "desktop";
    calbevia.signupPremiumCurrencyReward = 50;
    calbevia.pnlMain = new GameObject("pnlMain");
    calbevia.pnlLoading = new GameObject("pnlLoading").AddComponent<PnlLoading>();
    // Objects start active, so these two panels are hidden here to open with neither shown.
    calbevia.pnlLoading.ShowPanel(false);
    calbevia.pnlMessage = new GameObject("pnlMessage").AddComponent<PnlMessage>();
    calbevia.pnlMessage.gameObject.SetActive(false);
    calbevia.pnlMessage.txtMessage = new GameObject("txtMessage").AddComponent<Text>();
    calbevia.OnLoginFunc = () => Console.WriteLine("logged in: " + calbevia.token);
    calbevia.OnCalbeviaFBLoginFunc = () => Console.WriteLine("Facebook logged in");

    PnlLogin panel = new GameObject("pnlLogin").AddComponent<PnlLogin>();
    // Each public Component field gets its own object named after the field, so Act and Print can
    // find controls by name.
    foreach (FieldInfo field in typeof(PnlLogin).GetFields())
    {
      if (!field.FieldType.IsSubclassOf(typeof(Component))) continue;
      GameObject ui = new GameObject(field.Name);
      field.SetValue(panel, ui.AddComponent(field.FieldType));
      if (field.FieldType == typeof(Button)) ui.AddComponent<Image>();
    }
    panel.UpdateLocale();
    panel.DisplayLogin();
    return panel;
  }

  /// <summary>
  /// Types into a field, or clicks a button that shows and is interactable.
  /// </summary>
  private static void Act(PnlLogin panel, string action)
  {
    // Splits at the first space only: "inputEmail a b" types "a b", and a bare name types an empty
    // text.
    string[] words = action.Split(' ', 2);
    string text = words.Length > 1 ? words[1] : string.Empty;
    Dictionary<string, Action> clicks = new Dictionary<string, Action> {
      { "tabSignIn", panel.DisplaySignIn }, { "tabSignUp", panel.DisplaySignUp },
      { "btnSignIn", panel.Login }, { "btnSignUp", panel.Signup }, { "btnFacebook", panel.LoginToFacebook } };
    FieldInfo field = typeof(PnlLogin).GetField(words[0]);
    object ui = field == null ? null : field.GetValue(panel);
    if (ui is InputField input) input.text = text;
    if (ui is Button button && button.interactable && button.gameObject.activeSelf)
    {
      // With no text after the name there is no profile, so the login is refused.
      if (button == panel.btnFacebook) FB.profile = words.Length > 1 ? text : null;
      clicks[words[0]]();
    }
  }

  private static string Print(PnlLogin panel)
  {
    StringBuilder print = new StringBuilder();
    foreach (FieldInfo field in typeof(PnlLogin).GetFields())
    {
      Component ui = field.GetValue(panel) as Component;
      if (ui == null || !ui.gameObject.activeSelf) continue;
      print.Append(field.Name);
      // Colours print as rounded hex, so red (1, 0, 0) prints as #FF0000, and line breaks print as
      // \n to keep each control on one line.
      if (ui is Text label) print.AppendFormat(" #{0:X2}{1:X2}{2:X2}: {3}", (int)(label.color.r * 255 + 0.5f), (int)(label.color.g * 255 + 0.5f), (int)(label.color.b * 255 + 0.5f), label.text.Replace("\n", "\\n"));
      if (ui is InputField input) print.Append(": " + input.text);
      if (ui is Button button && !button.interactable) print.Append(" disabled");
      print.AppendLine();
    }
    if (Calbevia.Instance.pnlMessage.gameObject.activeSelf) print.AppendLine("message: " + Calbevia.Instance.pnlMessage.txtMessage.text);
    print.Append("loading: " + (Calbevia.Instance.pnlLoading.gameObject.activeSelf ? "shows" : "hidden"));
    return print.ToString();
  }
}
