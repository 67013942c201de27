// Stand-in for the maker's message broker: Send appends the message as one JSON line to
// <StandIns:OutputFolder>/<queue>.jsonl and delivers it in-process to the brokers subscribed to
// that queue. Not the real library.
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public class BrokerMessage : EventArgs
    {
        public BrokerMessage(string queue, string body) { Queue = queue; Body = body; }

        public string Queue { get; }

        /// <summary>
        /// The message as JSON.
        /// </summary>
        public string Body { get; }
    }

    public interface IMessageBroker
    {
        string Name { get; set; }

        event EventHandler<BrokerMessage> MessageReceived;

        void Subscribe(IEnumerable<string> queues);

        void Send(string queue, object message);
    }

    public class FileMessageBroker : IMessageBroker
    {
        private static readonly ConcurrentDictionary<string, ConcurrentBag<FileMessageBroker>> subscribers = new ConcurrentDictionary<string, ConcurrentBag<FileMessageBroker>>();
        private static readonly object fileLock = new object();
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
        private readonly string outputFolder;

        public FileMessageBroker(StandInConfig config)
        {
            outputFolder = config.OutputFolder;
        }

        public string Name { get; set; }

        public event EventHandler<BrokerMessage> MessageReceived;

        public void Subscribe(IEnumerable<string> queues)
        {
            foreach (var queue in queues)
            {
                subscribers.GetOrAdd(queue, _ => new ConcurrentBag<FileMessageBroker>()).Add(this);
            }
        }

        public void Send(string queue, object message)
        {
            var body = JsonSerializer.Serialize(message, message?.GetType() ?? typeof(object), jsonOptions);
            lock (fileLock)
            {
                Directory.CreateDirectory(outputFolder);
                File.AppendAllText(Path.Combine(outputFolder, queue + ".jsonl"), body + Environment.NewLine);
            }

            Logger.Info($"Sent {message?.GetType().Name} to {queue}", Name);
            if (subscribers.TryGetValue(queue, out var brokers))
            {
                foreach (var broker in brokers.Distinct())
                {
                    broker.MessageReceived?.Invoke(broker, new BrokerMessage(queue, body));
                }
            }
        }
    }
}
