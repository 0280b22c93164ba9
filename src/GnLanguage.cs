using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's texts in the current language, read from Resources/&lt;language&gt;.txt, one KEY=text a line.
/// </summary>
public static class GnLanguage {

  public enum Language { English }

  public static Language currentLanguage = Language.English;

  private static Dictionary<string, string> texts;

  public static string Get(string key)
  {
    if (texts == null)
    {
      texts = new Dictionary<string, string>();
      foreach (string line in Resources.Load<TextAsset>(currentLanguage.ToString()).text.Split('\n'))
      {
        int separator = line.IndexOf('=');
        if (separator > 0) texts[line.Substring(0, separator)] = line.Substring(separator + 1).TrimEnd('\r');
      }
    }
    return texts[key];
  }
}
