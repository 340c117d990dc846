namespace APPManager
{
    /// <summary>
    /// The trade risk disclosure (RiskDisclosure_&lt;culture&gt;.txt beside the program or under
    /// Files), shown from the help page (type 1).
    /// </summary>
    public class RiskDisclosureWindow : TextFileWindow
    {
        public RiskDisclosureWindow(int type) : base("RiskDisclosure", "RiskDisclosureWindow.Title", "Risk Disclosure") { }
    }
}
