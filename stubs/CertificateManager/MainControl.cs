// Stand-in for the certificate manager's control: it keeps the trade accounts that need a
// certificate, as the AppManager hands them over.
using System.Collections.Generic;

namespace CertificateManager
{
    public class MainControl
    {
        private static readonly List<string> needCertAccounts = new List<string>();

        /// <summary>The accounts ("BrokerID-Account") that need a certificate, replacing the previous list.</summary>
        public static void UpdateNeedCertAccountList(List<string> list)
        {
            lock (needCertAccounts)
            {
                needCertAccounts.Clear();
                if (list != null) needCertAccounts.AddRange(list);
            }
        }
    }
}
