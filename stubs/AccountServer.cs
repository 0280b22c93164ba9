// Stand-in for the account service's server: an HttpListener on a loopback URL that keeps accounts in memory
// and answers signup, login, loginfb2 and signupfb with JSON.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

/// <summary>
/// Accounts by email with their passwords, and the emails by Facebook token.
/// </summary>
public class AccountServer {
  private readonly HttpListener listener = new HttpListener();
  private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
  private readonly Dictionary<string, string> facebookEmails = new Dictionary<string, string>();

  public AccountServer(string url)
  {
    listener.Prefixes.Add(url);
    listener.Start();
    Task.Run(Serve);
  }

  private void Serve()
  {
    while (true)
    {
      HttpListenerContext context = listener.GetContext();
      NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
      byte[] reply = Encoding.UTF8.GetBytes(Answer(context.Request.Url.AbsolutePath.Trim('/'), form));
      context.Response.ContentType = "application/json";
      context.Response.OutputStream.Write(reply, 0, reply.Length);
      context.Response.Close();
    }
  }

  private string Answer(string api, NameValueCollection form)
  {
    string email = form["email"], token = form["token"];
    switch (api)
    {
      case "login":
        if (!passwords.ContainsKey(email)) return Reply("error", "not found");
        if (passwords[email] != form["password"]) return Reply("error", "Password Mismatch");
        break;
      case "loginfb2":
        if (!facebookEmails.ContainsKey(token)) return "{}";
        break;
      case "signup":
      case "signupfb":
        if (passwords.ContainsKey(email)) return Reply("error", "This email is already registered");
        passwords[email] = form["password"];
        if (api == "signupfb") facebookEmails[token] = email;
        break;
      default:
        return Reply("error", "no such api: " + api);
    }
    return Reply("access_token", Guid.NewGuid().ToString("N"));
  }

  private static string Reply(string key, string value)
  {
    return new JObject(new JProperty(key, value)).ToString();
  }
}
