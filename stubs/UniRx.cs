// Stand-in for UniRx's ObservableWWW: posts a form and hands the reply on as a System.Reactive observable.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using UnityEngine;

namespace UniRx
{
  /// <summary>
  /// Web requests as observables; the request runs when subscribed, and its reply or failure goes to the subscriber.
  /// </summary>
  public static class ObservableWWW {
    private static readonly HttpClient client = new HttpClient();

    public static IObservable<string> Post(string url, WWWForm content)
    {
      return Observable.Defer(() => Observable.Return(Send(url, content)));
    }

    private static string Send(string url, WWWForm content)
    {
      ByteArrayContent body = new ByteArrayContent(content.data);
      body.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
      HttpResponseMessage reply = client.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = body });
      return reply.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
    }
  }
}
