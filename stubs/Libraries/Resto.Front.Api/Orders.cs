// Stand-in for the POS front's API (Resto.Front.Api): orders, items and payments as the plug-in reads them.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Data.Common
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        decimal ResultSum { get; }
        IOrderType OrderType { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        string OriginName { get; }
    }

    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public enum OrderServiceTypes
    {
        Common,
        DeliveryByCourier,
        DeliveryPickUp
    }

    public interface IOrderRootItem
    {
        decimal Amount { get; }
    }

    /// <summary>A priced part of an item: a product, a modifier or a half of a compound item.</summary>
    public interface IOrderItemComponent
    {
        IProduct Product { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        decimal? TaxPercent { get; }
    }

    public interface IOrderModifierItem : IOrderItemComponent
    {
        decimal Amount { get; }
    }

    public interface IOrderProductItem : IOrderRootItem, IOrderItemComponent
    {
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        IOrderItemComponent PrimaryComponent { get; }
        IOrderItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentItem
    {
        IPaymentType Type { get; }
        decimal Sum { get; }
    }

    public interface IPaymentType
    {
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    /// <summary>Unknown (zero) is none of the kinds below: certificates, for one, are of that kind.</summary>
    public enum PaymentTypeKind
    {
        Unknown = 0,
        Cash,
        Card,
        External
    }
}
