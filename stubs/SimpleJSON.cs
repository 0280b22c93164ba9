// Stand-in for SimpleJSON: a parsed JSON value read by key, parsing handed on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
  /// <summary>
  /// A JSON value; a missing key reads as null.
  /// </summary>
  public class JSONNode {
    private readonly JToken token;

    private JSONNode(JToken token)
    {
      this.token = token;
    }

    public static JSONNode Parse(string json)
    {
      return new JSONNode(JToken.Parse(json));
    }

    public JSONNode this[string key]
    {
      get
      {
        JToken value = token[key];
        return value == null ? null : new JSONNode(value);
      }
    }

    public static implicit operator string(JSONNode node)
    {
      return node == null ? null : node.token.ToString();
    }
  }
}
