namespace QuanoDex
{
    /// <summary>
    /// One line of a downloaded web order, as read from its Item element.
    /// </summary>
    public class Item
    {
        public string ItemName;
        public string MPN;
        public string Upc;
        public string GTIN;
        public string Quantity;
        public string Price;
        public string Description;
        public string Taxable;
    }
}
