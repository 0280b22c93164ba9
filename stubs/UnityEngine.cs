// Stand-in for Unity's engine (UnityEngine): only what the game's scripts and the example call.
// There is no player loop: Invoke keeps the pending calls and nothing fires them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  /// <summary>
  /// A scene object holding components.
  /// </summary>
  public class GameObject {
    public string name;
    private readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
      this.name = name;
    }

    public GameObject gameObject { get { return this; } }

    public bool activeSelf { get; private set; } = true;

    public void SetActive(bool value)
    {
      activeSelf = value;
    }

    public T AddComponent<T>() where T : Component
    {
      return (T)AddComponent(typeof(T));
    }

    /// Adds the component and calls its Awake, as Unity does.
    public Component AddComponent(Type type)
    {
      Component component = (Component)Activator.CreateInstance(type);
      component.gameObject = this;
      components.Add(component);
      MethodInfo awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      if (awake != null) awake.Invoke(component, null);
      return component;
    }

    public T GetComponent<T>()
    {
      return components.OfType<T>().FirstOrDefault();
    }
  }

  /// <summary>
  /// A part of a GameObject.
  /// </summary>
  public class Component {
    public GameObject gameObject { get; internal set; }

    public T GetComponent<T>()
    {
      return gameObject.GetComponent<T>();
    }
  }

  /// <summary>
  /// A script component; Invoke only records the call, to be cancelled or left pending.
  /// </summary>
  public class MonoBehaviour : Component {
    private readonly List<string> invoked = new List<string>();

    public void Invoke(string methodName, float time)
    {
      invoked.Add(methodName);
    }

    public void CancelInvoke(string methodName)
    {
      invoked.RemoveAll(name => name == methodName);
    }

    public bool IsInvoking()
    {
      return invoked.Count > 0;
    }
  }

  public record struct Color(float r, float g, float b, float a);

  public record struct Color32(byte r, byte g, byte b, byte a) {
    public static implicit operator Color(Color32 c)
    {
      return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }
  }

  public static class Debug {
    public static void Log(object message)
    {
      Console.WriteLine(message);
    }
  }

  /// <summary>
  /// Text assets read from the Resources folder beside the program.
  /// </summary>
  public static class Resources {
    public static void UnloadUnusedAssets()
    {
    }

    public static T Load<T>(string path) where T : TextAsset
    {
      string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*");
      return files.Length == 0 ? null : (T)new TextAsset { text = File.ReadAllText(files[0]) };
    }
  }

  public class TextAsset {
    public string text;
  }

  /// <summary>
  /// Form fields, url-encoded.
  /// </summary>
  public class WWWForm {
    private readonly List<string> fields = new List<string>();

    public void AddField(string fieldName, string value)
    {
      fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value));
    }

    public byte[] data { get { return System.Text.Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
  }
}

namespace UnityEngine.UI
{
  public class Button : MonoBehaviour {
    public bool interactable = true;
  }

  public class InputField : MonoBehaviour {
    public string text = string.Empty;
  }

  public class Text : MonoBehaviour {
    public string text = string.Empty;
    public Color color;
  }

  public class Image : MonoBehaviour {
    public Color color;
  }
}
