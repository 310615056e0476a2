// Stand-in for the ShopifySharp library's entities: only the members that QuanoDex reads or
// sets. JSON names are these names in snake_case, as the Admin REST API has them.
using System;
using System.Collections.Generic;

namespace ShopifySharp
{
    public class Product
    {
        /// <summary>
        /// Product declares Id itself here. In ShopifySharp it comes from the ShopifyObject base
        /// class, as it does for the other entities with an Id.
        /// </summary>
        public long? Id { get; set; }
        public string Title { get; set; }
        public string Vendor { get; set; }
        public string Status { get; set; }
        public IEnumerable<ProductVariant> Variants { get; set; }
    }

    public class ProductVariant
    {
        public long? Id { get; set; }
        public string SKU { get; set; }
        public decimal? Price { get; set; }
        public string Barcode { get; set; }
        public long? InventoryItemId { get; set; }
        public long? InventoryQuantity { get; set; }
    }

    public class Location
    {
        public long? Id { get; set; }
        public string Name { get; set; }
    }

    public class InventoryLevel
    {
        public long? InventoryItemId { get; set; }
        public long? Available { get; set; }
    }

    public class PriceRule
    {
        public string ValueType { get; set; }
        public decimal Value { get; set; }
        public DateTimeOffset? StartsAt { get; set; }
        public DateTimeOffset? EndsAt { get; set; }
        public IEnumerable<long> EntitledProductIds { get; set; }
        public IEnumerable<long> EntitledCollectionIds { get; set; }
    }

    public class MetaField
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }

    public class Address
    {
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string Zip { get; set; }
    }

    public class Customer
    {
        public long? Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Address DefaultAddress { get; set; }
    }

    public class Price
    {
        /// <summary>
        /// ShopifySharp's Price also has CurrencyCode. This stub drops it, so the currency the shop
        /// sends is not read.
        /// </summary>
        public decimal? Amount { get; set; }
    }

    public class PriceSet
    {
        /// <summary>
        /// Unlike ShopifySharp's PriceSet, this one has no PresentmentMoney.
        /// </summary>
        public Price ShopMoney { get; set; }
    }

    public class LineItem
    {
        public long? Id { get; set; }
        public long? ProductId { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public decimal? Price { get; set; }
        public int? Quantity { get; set; }
        public bool? Taxable { get; set; }
    }

    public class ShippingLine
    {
        public string Title { get; set; }
        public string Code { get; set; }
        public decimal? Price { get; set; }
        public PriceSet PriceSet { get; set; }
    }

    public class TaxLine
    {
        public string Title { get; set; }
        public decimal? Price { get; set; }
        public PriceSet PriceSet { get; set; }
    }

    public class Order
    {
        public Customer Customer { get; set; }
        public string Email { get; set; }
        public string Note { get; set; }
        public Address BillingAddress { get; set; }
        public Address ShippingAddress { get; set; }
        public IEnumerable<LineItem> LineItems { get; set; }
        public IEnumerable<ShippingLine> ShippingLines { get; set; }
        public IEnumerable<TaxLine> TaxLines { get; set; }
        public decimal? SubtotalPrice { get; set; }
        public PriceSet SubtotalPriceSet { get; set; }
        public decimal? TotalDiscounts { get; set; }
        public PriceSet TotalDiscountsSet { get; set; }
    }
}
