// Replacement for the SocketIOPlus asset's client: a component that hands the work to the NuGet package SocketIOClient.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using SocketIOClient.Transport;
using UnityEngine;
using SocketIO = SocketIOClient.SocketIO;
using SocketIOOptions = SocketIOClient.SocketIOOptions;
using SocketIOResponse = SocketIOClient.SocketIOResponse;

namespace Firesplash.GameDevAssets.SocketIOPlus
{
    /// <summary>
    /// A socket.io connection owned by a component. Received events and acks are queued on the
    /// socket's thread and called on the main thread in Update.
    /// </summary>
    public class SocketIOClient : MonoBehaviour
    {
        public string serverAddress = "http://localhost:3000"; // set by the scene

        private readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
        private readonly object sendLock = new object();
        private Task sendChain = Task.CompletedTask; // sends run one after the other
        private long lastSendTime; // Environment.TickCount64 when the last send went out
        private volatile SocketIO socket;
        private volatile bool closing;
        private SocketIONamespace defaultNamespace;

        /// <summary>The default namespace.</summary>
        public SocketIONamespace D
        {
            get
            {
                if (defaultNamespace == null)
                {
                    defaultNamespace = new SocketIONamespace(this);
                }
                return defaultNamespace;
            }
        }

        /// <summary>
        /// Starts connecting. A server that is not there is retried endlessly, without error.
        /// </summary>
        public void Connect()
        {
            SocketIO s;
            lock (sendLock)
            {
                if (socket != null && !closing)
                {
                    return;
                }
                closing = false;
                var options = new SocketIOOptions
                {
                    EIO = 4,
                    Transport = TransportProtocol.WebSocket,
                    Reconnection = true,
                    ReconnectionAttempts = int.MaxValue,
                    ReconnectionDelay = 1500,
                    ReconnectionDelayMax = 2000
                };
                s = new SocketIO(serverAddress, options);
                socket = s;
            }

            SocketIONamespace ns = D;
            s.OnConnected += (sender, e) =>
            {
                if (closing || socket != s)
                {
                    _ = s.DisconnectAsync(); // connected while closing: close again
                    return;
                }
                mainThreadQueue.Enqueue(() => ns.Dispatch("connect", null));
            };
            s.OnDisconnected += (sender, reason) =>
            {
                JsonElement data = JsonSerializer.SerializeToElement(reason);
                mainThreadQueue.Enqueue(() => ns.Dispatch("disconnect", data));
            };
            s.OnAny((eventName, response) =>
            {
                if (!closing)
                {
                    JsonElement? data = response.Count > 0 ? response.GetValue(0).Clone() : (JsonElement?)null;
                    mainThreadQueue.Enqueue(() => ns.Dispatch(eventName, data));
                }
            });

            Task.Run(() => KeepConnecting(s));
        }

        // ConnectAsync retries by itself and returns once connected; should it give up with an
        // exception, it is started again.
        private async Task KeepConnecting(SocketIO s)
        {
            while (!closing && socket == s)
            {
                try
                {
                    await s.ConnectAsync();
                    return;
                }
                catch (Exception)
                {
                    await Task.Delay(1500);
                }
            }
        }

        /// <summary>Stops retrying and closes the connection once pending sends are out.</summary>
        public void Disconnect()
        {
            Close();
        }

        private Task Close()
        {
            lock (sendLock)
            {
                SocketIO s = socket;
                if (s == null || closing)
                {
                    return sendChain;
                }
                closing = true;
                s.Options.Reconnection = false;
                s.Options.ReconnectionAttempts = 0;
                sendChain = sendChain.ContinueWith(async previous =>
                {
                    // The server ignores events that reach it together with the disconnect, so the
                    // last sends get a moment to arrive on their own.
                    long settle = 100 - (Environment.TickCount64 - lastSendTime);
                    if (settle > 0)
                    {
                        await Task.Delay((int)settle);
                    }
                    try
                    {
                        await s.DisconnectAsync();
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        s.Dispose(); // also ends a connect loop still waiting for the server
                    }
                    catch (Exception)
                    {
                    }
                }).Unwrap();
                return sendChain;
            }
        }

        internal void Emit(string eventName, object payload, Action<object[]> ack)
        {
            SocketIO s = socket;
            if (s == null || closing || !s.Connected)
            {
                return; // dropped while disconnected
            }
            JsonElement data = JsonSerializer.SerializeToElement(payload);
            lock (sendLock)
            {
                sendChain = sendChain.ContinueWith(async previous =>
                {
                    try
                    {
                        if (ack == null)
                        {
                            await s.EmitAsync(eventName, data);
                        }
                        else
                        {
                            await s.EmitAsync(eventName, (SocketIOResponse response) =>
                            {
                                var values = new object[response.Count];
                                for (int i = 0; i < values.Length; i++)
                                {
                                    values[i] = SocketIONamespace.ToObject(response.GetValue(i));
                                }
                                mainThreadQueue.Enqueue(() => ack(values));
                            }, data);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    lastSendTime = Environment.TickCount64;
                }).Unwrap();
            }
        }

        private void Update()
        {
            int count = mainThreadQueue.Count;
            for (int i = 0; i < count && mainThreadQueue.TryDequeue(out Action action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
        }

        private void OnDestroy()
        {
            Close().Wait(1000);
        }
    }

    /// <summary>A namespace of the connection: emits events and holds the handlers of received ones.</summary>
    public class SocketIONamespace
    {
        private readonly SocketIOClient client;
        private readonly Dictionary<string, List<Action<JsonElement?>>> handlers = new Dictionary<string, List<Action<JsonElement?>>>();

        internal SocketIONamespace(SocketIOClient client)
        {
            this.client = client;
        }

        public void Emit(string eventName, object payload)
        {
            client.Emit(eventName, payload, null);
        }

        public void Emit(string eventName, object payload, Action<object[]> ack)
        {
            client.Emit(eventName, payload, ack);
        }

        public void On(string eventName, Action callback)
        {
            Add(eventName, data => callback());
        }

        public void On(string eventName, Action<string> callback)
        {
            Add(eventName, data => callback(data == null ? null : AsString(data.Value)));
        }

        public void On(string eventName, Action<Dictionary<string, string>> callback)
        {
            Add(eventName, data => callback(data == null ? new Dictionary<string, string>() : AsDictionary(data.Value)));
        }

        private void Add(string eventName, Action<JsonElement?> handler)
        {
            if (!handlers.TryGetValue(eventName, out List<Action<JsonElement?>> list))
            {
                list = new List<Action<JsonElement?>>();
                handlers.Add(eventName, list);
            }
            list.Add(handler);
        }

        // Main thread: calls each handler of the event; one that throws does not stop the others.
        internal void Dispatch(string eventName, JsonElement? data)
        {
            if (!handlers.TryGetValue(eventName, out List<Action<JsonElement?>> list))
            {
                return;
            }
            foreach (Action<JsonElement?> handler in list.ToArray())
            {
                try
                {
                    handler(data);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
        }

        internal static object ToObject(JsonElement value)
        {
            return value.ValueKind == JsonValueKind.Object ? AsDictionary(value) : AsString(value);
        }

        private static string AsString(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Null:
                case JsonValueKind.Undefined:
                    return null;
                default:
                    return value.GetRawText();
            }
        }

        private static Dictionary<string, string> AsDictionary(JsonElement value)
        {
            var result = new Dictionary<string, string>();
            if (value.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty property in value.EnumerateObject())
                {
                    result[property.Name] = AsString(property.Value);
                }
            }
            return result;
        }
    }
}
