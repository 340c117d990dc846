// Stand-in for the trading core's topic service: TopicSub/TopicUnsub/TopicPublish of every COM
// client stand-in meet here, and each subscriber gets the publish through its OnSetTopic event;
// the core answers the trade password change (TRADE.CHANGE_PASSWORD) itself.
using System.Collections.Generic;

namespace TCoreSim
{
    public delegate void TopicReceiver(string strTopic, int lParam, string strParam, ref object pvParam);

    public static class Topics
    {
        private static readonly Dictionary<string, List<TopicReceiver>> subscribers = new Dictionary<string, List<TopicReceiver>>();

        // The topics the core itself serves.
        static Topics() => Subscribe("TRADE.CHANGE_PASSWORD", TradeCore.ChangePassword);

        public static void Subscribe(string topic, TopicReceiver receiver)
        {
            lock (subscribers)
            {
                if (!subscribers.TryGetValue(topic, out var list)) subscribers[topic] = list = new List<TopicReceiver>();
                if (!list.Contains(receiver)) list.Add(receiver);
            }
        }

        public static void Unsubscribe(string topic, TopicReceiver receiver)
        {
            lock (subscribers)
            {
                if (subscribers.TryGetValue(topic, out var list)) list.Remove(receiver);
            }
        }

        /// <summary>Delivers the topic to its subscribers in order; a subscriber may answer through pvParam.</summary>
        public static int Publish(string topic, int lParam, string strParam, ref object pvParam)
        {
            TopicReceiver[] targets;
            lock (subscribers)
            {
                if (!subscribers.TryGetValue(topic, out var list)) return 0;
                targets = list.ToArray();
            }
            foreach (var receiver in targets) receiver(topic, lParam, strParam, ref pvParam);
            return targets.Length;
        }
    }
}
