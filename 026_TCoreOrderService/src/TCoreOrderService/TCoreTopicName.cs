/*
 * Holds the topic-name strings the order service publishes and subscribes to, grouped into nested
 * static classes by role. Subscirbe.AllSubTopicName collects the subscription list from the other
 * groups' constants, so renaming a constant changes what is subscribed.
 */
using System.Collections.Generic;

namespace TCoreOrderService
{
    public static class TCoreTopicName
    {
        public static class Subscirbe
        {
            /// <summary>
            /// A new list is built on every read, so callers may modify it freely. It holds all six
            /// Publish_Query names and ReturnTopic's name, but not Publish_Execute's
            /// C_TradeUsedMargin.
            /// </summary>
            public static List<string> AllSubTopicName
            {
                get
                {
                    return new List<string>() {
                        TCoreTopicName.Publish_Query.C_ProcessMessageService,
                        TCoreTopicName.Publish_Query.C_AvgPriceShowDigitLength,
                        TCoreTopicName.Publish_Query.C_MarginIsInteger,
                        TCoreTopicName.Publish_Query.C_ShortDollarGreeks,
                        TCoreTopicName.ReturnTopic.C_ReturnUsedMargin,
                        TCoreTopicName.Publish_Query.C_InvestGroupSettingChange,
                        TCoreTopicName.Publish_Query.C_OrderBoxClickType

                    };
                }
            }
        }

        public static class Publish_Execute
        {
            /// <summary>
            /// Because these are const fields, their values are compiled into any assembly that
            /// references them, so changing a value means rebuilding those assemblies as well.
            /// </summary>
            public const string C_TradeUsedMargin = "TRADE.USEDMARGIN";
        }

        public static class Publish_Query
        {
            /// <summary>
            /// Each Publish_Query name is also subscribed through AllSubTopicName, so adding one
            /// here is not enough to subscribe to it; it must be added to that list too.
            /// </summary>
            public const string C_ProcessMessageService = "ProcessMessageServiceTopicName";
            public const string C_AvgPriceShowDigitLength = "App_AvgPriceShowDigitLength";
            public const string C_MarginIsInteger = "App_MarginIsInteger";
            public const string C_ShortDollarGreeks = "App_ShortDollarGreeks";
            public const string C_InvestGroupSettingChange = "InvestGroupSettingChange";
            /// <summary>
            /// 這個app config, 用來決定下單框點擊的作用模式
            /// </summary>
            public const string C_OrderBoxClickType = "App_OrderBoxClickType";
           


        }
        public static class ReturnTopic
        {
            /// <summary>
            /// 儲存TradeUsedMargin的結果用的
            /// </summary>
            public const string C_ReturnUsedMargin = "RETURN_USEDMARGIN";

        }

    }
}
