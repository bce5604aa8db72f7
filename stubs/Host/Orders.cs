// Part of the POS front stand-in: the orders that its operation service holds, read from a JSON file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace FrontStub
{
    /// <summary>
    /// Orders and delivery orders are merged into one list, with delivery orders last. ResultSum is
    /// only the sum of the ResultSum values of the items, components and modifiers read from the
    /// file.
    /// </summary>
    public class OrdersFile
    {
        public List<Order> Orders { get; set; } = new();
        public List<DeliveryOrder> DeliveryOrders { get; set; } = new();

        /// <summary>Each load gives the orders new ids, as orders of a new front would have.</summary>
        public static List<Order> Load(string path)
        {
            var file = JsonConvert.DeserializeObject<OrdersFile>(File.ReadAllText(path));
            return file.Orders.Concat(file.DeliveryOrders).ToList();
        }
    }

    public class Order : IOrder, IOrderType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
        public List<Payment> Payments { get; set; } = new();
        public List<ProductItem> Products { get; set; } = new();
        public List<CompoundItem> Compounds { get; set; } = new();
        public ConcurrentDictionary<string, string> ExternalData { get; set; } = new();

        public decimal ResultSum =>
            Products.Sum(item => item.ResultSum + item.Modifiers.Sum(modifier => modifier.ResultSum))
            + Compounds.Sum(item => (item.Primary?.ResultSum ?? 0) + (item.Secondary?.ResultSum ?? 0) + item.Modifiers.Sum(modifier => modifier.ResultSum));

        IOrderType IOrder.OrderType => this;
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
        IReadOnlyList<IOrderRootItem> IOrder.Items => Products.Cast<IOrderRootItem>().Concat(Compounds).ToList();
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public string OriginName { get; set; }
    }

    public class Payment : IPaymentItem, IPaymentType
    {
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
        public decimal Sum { get; set; }

        IPaymentType IPaymentItem.Type => this;
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Component : IOrderItemComponent
    {
        public Product Product { get; set; }
        public decimal Cost { get; set; }
        public decimal ResultSum { get; set; }
        public decimal? TaxPercent { get; set; }

        IProduct IOrderItemComponent.Product => Product;
    }

    public class Modifier : Component, IOrderModifierItem
    {
        public decimal Amount { get; set; } = 1;
    }

    public class ProductItem : Modifier, IOrderProductItem
    {
        public List<Modifier> Modifiers { get; set; } = new();

        IReadOnlyList<IOrderModifierItem> IOrderProductItem.AssignedModifiers => Modifiers;
    }

    public class CompoundItem : IOrderCompoundItem
    {
        public decimal Amount { get; set; } = 1;
        public Component Primary { get; set; }
        public Component Secondary { get; set; }
        public List<Modifier> Modifiers { get; set; } = new();

        IOrderItemComponent IOrderCompoundItem.PrimaryComponent => Primary;
        IOrderItemComponent IOrderCompoundItem.SecondaryComponent => Secondary;
        IReadOnlyList<IOrderModifierItem> IOrderCompoundItem.CommonModifiers => Modifiers;
    }
}
