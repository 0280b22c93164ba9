// Stand-in for the Facebook SDK: a plain sign-in that is logged in as the /me profile the host sets
// (a JSON object) and answers /me with it; with no profile set, the login is refused.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook
{
  public delegate void InitDelegate();

  public delegate void FacebookDelegate(FBResult result);

  public enum HttpMethod { GET }

  /// <summary>
  /// A reply's text, or its error.
  /// </summary>
  public class FBResult {
    public string Text, Error;
  }

  /// <summary>
  /// The Facebook calls, answered at once.
  /// </summary>
  public static class FB {
    /// The /me profile of the player the host signs in, or null to refuse the login.
    public static string profile;

    public static bool IsInitialized { get; private set; }

    public static bool IsLoggedIn { get; private set; }

    public static void Init(InitDelegate onInitComplete)
    {
      IsInitialized = true;
      onInitComplete();
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
      IsLoggedIn = profile != null;
      callback(new FBResult { Text = profile, Error = IsLoggedIn ? null : "login refused" });
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback)
    {
      callback(new FBResult { Text = profile, Error = IsLoggedIn ? null : "not logged in" });
    }
  }
}

namespace Facebook.MiniJSON
{
  public static class Json {
    public static object Deserialize(string json)
    {
      return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
    }
  }
}
