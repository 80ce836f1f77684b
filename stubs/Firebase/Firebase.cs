// Stands in for the Firebase Realtime Database client (FirebaseDatabase.net, not served by NuGet
// here): the members that PrinterCountersListener calls. FirebaseClient(base).Child(path)
// .AsObservable<T>() keeps GET <base><path>.json open with Accept: text/event-stream (the
// database's REST event stream) and turns each put and patch event into one FirebaseEvent per
// child key of the path: InsertOrUpdate with the value converted to T by Newtonsoft.Json, Delete
// for null data. When the stream ends it connects again, and the database then sends the whole
// child again. Compiled as source into the listener.
using System;
using System.IO;
using System.Net;
using System.Threading;
using Firebase.Query;
using Firebase.Streaming;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase
{
    public class FirebaseClient
    {
        public FirebaseClient(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/') + "/";
        }

        public string BaseUrl { get; }

        public ChildQuery Child(string path) => new ChildQuery(BaseUrl + path.Trim('/'));
    }
}

namespace Firebase.Query
{
    public class ChildQuery
    {
        private readonly string url;

        internal ChildQuery(string url)
        {
            this.url = url;
        }

        public IObservable<FirebaseEvent<T>> AsObservable<T>() => new EventStream<T>(url + ".json");
    }
}

namespace Firebase.Streaming
{
    public enum FirebaseEventType
    {
        InsertOrUpdate,
        Delete
    }

    public class FirebaseEvent<T>
    {
        public FirebaseEvent(string key, T obj, FirebaseEventType eventType)
        {
            Key = key;
            Object = obj;
            EventType = eventType;
        }

        public string Key { get; }
        public T Object { get; }
        public FirebaseEventType EventType { get; }
    }

    internal class EventStream<T> : IObservable<FirebaseEvent<T>>
    {
        private readonly string url;

        public EventStream(string url)
        {
            this.url = url;
        }

        public IDisposable Subscribe(IObserver<FirebaseEvent<T>> observer)
        {
            var subscription = new Subscription(url, observer);
            new Thread(subscription.Listen) { IsBackground = true }.Start();
            return subscription;
        }

        private class Subscription : IDisposable
        {
            private static readonly JsonSerializerSettings Json = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            private readonly string url;
            private readonly IObserver<FirebaseEvent<T>> observer;
            private volatile bool stopped;
            private WebResponse response;

            public Subscription(string url, IObserver<FirebaseEvent<T>> observer)
            {
                this.url = url;
                this.observer = observer;
            }

            public void Listen()
            {
                while (!stopped)
                {
                    try
                    {
                        var request = (HttpWebRequest)WebRequest.Create(url);
                        request.Accept = "text/event-stream";
                        // A connection of its own, so the open stream does not hold one of the
                        // few connections that other requests to the same host share.
                        request.ConnectionGroupName = Guid.NewGuid().ToString();
                        using (response = request.GetResponse())
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            string eventName = "", line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (line.StartsWith("event:")) eventName = line.Substring(6).Trim();
                                else if (line.StartsWith("data:") && (eventName == "put" || eventName == "patch"))
                                    Dispatch(JsonConvert.DeserializeObject<JObject>(line.Substring(5), Json), eventName == "patch");
                            }
                        }
                    }
                    catch (Exception) { }
                    if (!stopped) Thread.Sleep(1000);
                }
            }

            /// <summary>A put replaces the value at its path; a patch sets the children it names.</summary>
            private void Dispatch(JObject message, bool patch)
            {
                string path = (string)message["path"];
                JToken data = message["data"];
                if (!patch)
                    Changed(path, data);
                else
                    foreach (JProperty child in ((JObject)data).Properties())
                        Changed(path.TrimEnd('/') + "/" + child.Name, child.Value);
            }

            private void Changed(string path, JToken data)
            {
                string[] keys = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (keys.Length == 0)
                {
                    if (data is JObject children)
                        foreach (JProperty child in children.Properties()) Raise(child.Name, child.Value);
                    return;
                }
                // A change below a child gives that child's key with the changed part of it.
                for (int i = keys.Length - 1; i > 0; i--) data = new JObject(new JProperty(keys[i], data));
                Raise(keys[0], data);
            }

            private void Raise(string key, JToken value)
            {
                if (value.Type == JTokenType.Null)
                {
                    observer.OnNext(new FirebaseEvent<T>(key, default(T), FirebaseEventType.Delete));
                    return;
                }
                T obj;
                try
                {
                    obj = value.ToObject<T>();
                }
                catch (Exception ex)
                {
                    observer.OnError(ex);
                    return;
                }
                observer.OnNext(new FirebaseEvent<T>(key, obj, FirebaseEventType.InsertOrUpdate));
            }

            public void Dispose()
            {
                stopped = true;
                response?.Close();
            }
        }
    }
}
