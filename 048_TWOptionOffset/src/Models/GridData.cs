namespace TWOptionOffset.Models
{
    /// <summary>
    /// Backing store for GridDataViewModel: one nettable option position.
    /// </summary>
    class GridData
    {
        public string Account;
        public string Symbol;
        public string Qty;
        public string ShowSymbol;
        public string ShowMonth;
        public string ShowPrice;
        public string ShowCallPut;
        public string ShowQty;
    }
}
