// Stand-in for the certificate manager's control: the AppManager hands it the trade accounts that
// need a certificate; no certificate store is had here, so nothing is done with them.
using System.Collections.Generic;

namespace CertificateManager
{
    public class MainControl
    {
        /// <summary>The accounts ("BrokerID-Account") that need a certificate, replacing the previous list.</summary>
        public static void UpdateNeedCertAccountList(List<string> list) { }
    }
}
