/*
 * Builds a fiscal SaleRequest receipt from a front-office order. GetSaleRequest first rejects
 * orders from non-fiscal delivery sources, orders with no payments, and cash orders outside the
 * organization's fiscal time window unless forced, then totals the payments by kind or by name
 * fragment. Each order line and its modifiers become SaleItems built from nomenclature data, each
 * carrying its share of the certificate amount. Surcharges are then folded into price, any loyalty
 * discount is spread over the items and the certificate shares are reconciled. Finally any excess
 * received money is taken off cash, and the method throws unless payments exactly match the items'
 * net total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Models;
using Clients.Bellissimo.Interfaces;
using Clients.Bellissimo.Models;
using LazyCache;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorClientLibrary.Interfaces;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Extensions;
using ProductDto = Clients.Bellissimo.Models.ProductDto;
using Serilog;
using Plugin.Extension;

namespace UniversalCommunicatorPlugin.App.Services;

internal class OrderConverter : IOrderConverter
{
    private readonly INomenclatureService _nomenclatureService;
    private readonly IOrganizationClient _organization;
    private readonly IBellissimoConfig _ixtanoConfig;
    private readonly IUniversalCommutatorConfig _universalCommutatorConfig;
    private readonly IAppCache _cache;
    private readonly IOperationService _operationService;
    private readonly ILogger _logger;
    /// <summary>
    /// Dependencies are injected and stored in readonly fields, and the converter holds no
    /// per-order state, so each GetSaleRequest call works only on its arguments and fresh lookups.
    /// </summary>
    public OrderConverter(INomenclatureService nomenclatureService, IOperationService operationService, IOrganizationClient organization, IBellissimoConfig ixtanoConfig, IAppCache cache, IUniversalCommutatorConfig universalCommutatorConfig, ILogger logger)
    {
        _nomenclatureService = nomenclatureService;

        _organization = organization;
        _ixtanoConfig = ixtanoConfig;
        _universalCommutatorConfig = universalCommutatorConfig;
        _cache = cache;
        _logger = logger;
        _operationService = operationService;
    }


    public SaleRequest GetSaleRequest(ref IOrder order, bool isForce = false)
    {
        _logger.Information("Запущен метод сбора фискальных данных по заказу [{OrderNum}:{OrderId}]", order.Number, order.Id);
        // The organization is looked up by the configured terminal id; its INN, name and address
        // head the receipt, and its fiscal time lists are used later by CheckAvailableTime.
        var company = _organization.GetOrganization(_ixtanoConfig.TerminalId) ?? throw new ArgumentException($"Для теминала {_ixtanoConfig.TerminalId} не удалось получить данные по организации из сервиса Беллисимо");

        if (order is IDeliveryOrder deliveryOrder)
        {
            // The config is cached under a fixed key for ten minutes. NotFiscalSource is a
            // semicolon-separated list matched case-insensitively against the delivery origin, so
            // "App;Kiosk" rejects an order whose origin is "app".
            if (PluginContext.AppCache.GetOrAdd<UniversalCommutatorConfig>("UniversalCommutatorConfig", UniversalCommunicatorConfigHelper.Load, TimeSpan.FromMinutes(10))
                .NotFiscalSource.Split(';').Contains(deliveryOrder.OriginName, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Заказ поступил не из фискализируемого источника");
            }
        }
        if (order.Payments.Count == 0)
            throw new ArgumentException("К заказу не был добавлен ни один из типов оплаты");
        // An asterisk anywhere in a payment type name rejects the whole order before any receipt
        // is built.
        if (order.Payments.Any(paymentItem => paymentItem.Type.Name.Contains("*")))
            throw new ArgumentException("Заказ не был фискализирован", "TimeException");
        // Only orders with at least one cash payment are checked against the time window, and
        // isForce skips that check.
        if (order.Payments.Any(x => x.Type.Kind == PaymentTypeKind.Cash) && !isForce)
            if (!CheckAvailableTime(ref order, ref company))
                throw new TimeException($"Заказ не был фискализирован");

        var cheque = new SaleRequest() { CompanyInn = company.Inn, CompanyName = company.Name, CompanyAddress = company.Address, SaleParams = new SaleParams() };
        cheque.SaleParams.Items = new List<SaleItem>();
        var amountCard = GetAmountPaymentType(order, PaymentTypeKind.Card);
        var amountCash = GetAmountPaymentType(order, PaymentTypeKind.Cash);
        // Certificates are found by a "#" in the payment type name, whatever their kind. The
        // discount amount needs both External kind and "SailPlay" in the name.
        var amountCert = GetAmountPaymentType(order, containsName: "#");
        var amountDiscount = GetAmountPaymentType(order, PaymentTypeKind.External, containsName: "SailPlay");

        foreach (var rootItem in order.Items)
        {
            // GetSaleItem returns null for zero-cost positions, and those nulls are dropped here.
            cheque.SaleParams.Items.AddRange(GetSaleItem(rootItem, order.ResultSum, amountCert).Where(q => q != null));
        }
        cheque.SaleParams.ReceivedCard = amountCard.toTiins();
        cheque.SaleParams.ReceivedCash = amountCash.toTiins();
        // Negative discounts act as surcharges and are folded into the price. For example, price
        // 500 with discount -50 becomes price 550 with discount 0, so later discount spreading and
        // totals see only non-negative discounts.
        foreach (var item in cheque.SaleParams.Items.Where(q => q.Discount < 0))
        {
            item.Price -= item.Discount;
            item.Discount = 0;
        }
        if (amountDiscount > 0)
        {
            // The loyalty discount is spread only after surcharges are normalised, because the
            // spreading weights each item by price minus discount.
            SpreadDiscountOnOrder(ref cheque, amountDiscount.toTiins());
        }
        if (amountCert > 0)
        {
            DeductionCertificateFromOrder(ref cheque, amountCert.toTiins());
        }
        long receivedSum = cheque.SaleParams.ReceivedCash + cheque.SaleParams.ReceivedCard;
        // The net total is price minus discount minus certificate share, summed over all items;
        // payments must end up equal to it.
        long factAmountPosition = cheque.SaleParams.Items.Sum(q => q.Price) - cheque.SaleParams.Items.Sum(q => q.Discount) - cheque.SaleParams.Items.Sum(q => q.Other);
        // Excess money is taken only from cash. For example, cash 1000, card 500 and net items
        // 1400 leave cash at 900. A shortfall is not corrected and leads to the exception below.
        if (receivedSum > factAmountPosition)
        {
            var forDown = receivedSum - factAmountPosition;
            cheque.SaleParams.ReceivedCash -= forDown;
            receivedSum = cheque.SaleParams.ReceivedCash + cheque.SaleParams.ReceivedCard;
        }
        if (receivedSum != factAmountPosition)
            throw new ArgumentException("Типы оплат должны полностью покрывать стоимость заказа", "Чек");
        return cheque;
    }
    private decimal GetAmountPaymentType(in IOrder order, PaymentTypeKind? kind = null, string? containsName = null) =>
        order.Payments
            .AsQueryable()
            .If(kind.HasValue, item => item.Type.Kind == kind)
            .If(!string.IsNullOrEmpty(containsName), item => item.Type.Name.Contains(containsName!))
            .Sum(payment => payment.Sum);
    /// <summary>
    /// Repeatedly adjusts the last item with a positive certificate share by the gap between the
    /// summed shares and amountCert. For example, shares 30 and 40 against 69 reduce the 40 to 39,
    /// and the loop then stops.
    /// </summary>
    private void DeductionCertificateFromOrder(ref SaleRequest cheque, long amountCert)
    {
        while (amountCert != cheque.SaleParams.Items.Sum(item => item.Other))
        {
            cheque.SaleParams.Items.FindLast(item => item.Other > 0).Other -= cheque.SaleParams.Items.Sum(item => item.Other) - amountCert;
        }
    }
    private void SpreadDiscountOnOrder(ref SaleRequest cheque, long totalDiscount)
    {
        // The weight of each item is its price minus discount, taken before this discount is
        // added.
        var costPosition = cheque.SaleParams.Items.Sum(item => item.Price - item.Discount);
        long remainder = 0;
        foreach (var item in cheque.SaleParams.Items)
        {
            // Each share is truncated toward zero. For example, net items 600 and 400 with a
            // discount of 333 get 199 and 133. The one left over is handed out by the loop below.
            var thisDiscount = (long)Math.Truncate((item.Price - item.Discount) / (decimal)costPosition * totalDiscount);
            item.Discount += thisDiscount;
            remainder += thisDiscount;
        }
        var delta = totalDiscount - remainder;
        // A negative leftover is only logged, and the while loop below then does nothing.
        if (delta < 0)
            _logger.Fatal("Остаточная скидка была равной {RemDiscount}", delta);
        while (delta > 0)
        {
            // Leftover discount goes to the last item that still has room below its price, and
            // each item takes at most that room, so no item's discount exceeds its price.
            var firstItemWithMaxDiscount = cheque.SaleParams.Items.FindLast(item => item.Discount < item.Price);
            if (firstItemWithMaxDiscount is null)
            {
                _logger.Fatal("Не удалось распределить оставшуюся скидку, т.к. все позиции в списке уже имеют максимально возможную для них скидку");
                break;
            }
            var additionalDiscount = Math.Min(delta, firstItemWithMaxDiscount.Price - firstItemWithMaxDiscount.Discount);
            firstItemWithMaxDiscount.Discount += additionalDiscount;
            delta -= additionalDiscount;
        }
    }
    private ProductDto? GetProduct(Guid productId) =>
        _nomenclatureService.GetProduct(productId);
    /// <summary>
    /// Converts one raw position into a SaleItem. A position whose full amount is zero yields null,
    /// and a missing package code throws.
    /// </summary>
    private SaleItem? GetSaleItem(SaleItemRawValue value)
    {
        if (value.FullAmountPosition == 0) return null;
        // Amount is scaled by 1000, so 1.5 units becomes 1500. The discount is the full position
        // amount minus its result amount.
        SaleItem result = new SaleItem()
        {
            Amount = (value.Amount * 1000M).TryToInt32Parse(),
            Barcode = value.Barcode ?? string.Empty,
            PackageCode = value.PackageCode ?? throw new ArgumentNullException("PackageCode", $"Значение packageCode для {value.Name}, не было получено от сервиса Ixtano"),
            Name = value.Name,
            Price = value.FullAmountPosition.toTiins(),
            VatPercent = value.VatPercent.TryToInt32Parse(),
            ClassCode = value.Ikpu,
            Discount = (value.FullAmountPosition - value.ResultAmount).toTiins(),
            Vat = (value.ResultAmount * 100).GetVatSum(value.VatPercent)
        };

        // The certificate share is proportional to the position's part of the order. For example,
        // a certificate of 100, a position of 300 and an order of 1000 give 30 before toTiins. A
        // non-positive order total gives no share.
        if (value.FullAmountOrder > 0)
            result.Other = (value.AmountCert * (value.FullAmountPosition / value.FullAmountOrder)).toTiins();
        else
            result.Other = 0;
        // When a certificate covers part of the position, VAT is computed on the result amount
        // less that share.
        if (result.Other > 0)
            result.Vat = ((value.ResultAmount * 100) - result.Other).GetVatSum(value.VatPercent);
        return result;
    }
    /// <summary>
    /// Expands one root order item into receipt lines. A product item gives its own line plus one
    /// per assigned modifier. A compound item gives its primary and secondary components, each with
    /// the compound's amount, plus its common modifiers. Any other root kind yields nothing.
    /// </summary>
    private IEnumerable<SaleItem?> GetSaleItem(in IOrderRootItem rootItem, decimal fullAmountOrder, decimal amountCert)
    {
        if (rootItem is IOrderProductItem productItem)
        {
            var list = new List<SaleItem?>();
            // Every line needs nomenclature data; a product the service cannot return aborts the
            // whole receipt.
            ProductDto menuItem = GetProduct(productItem.Product.Id) ?? throw new ArgumentNullException("Позиция", $"Не удалось получить данные для {productItem.Product.Name} из сервиса Беллисимо");
            list.Add(GetSaleItem(new SaleItemRawValue()
            {
                Name = productItem.Product.Name,
                Amount = productItem.Amount,
                PackageCode = menuItem.PackageCode,
                Barcode = menuItem.Barcode,
                Ikpu = menuItem.Ikpu,
                FullAmountPosition = productItem.Cost,
                ResultAmount = productItem.ResultSum,
                VatPercent = productItem.TaxPercent,
                FullAmountOrder = fullAmountOrder,
                AmountCert = amountCert
            }));
            if (productItem.AssignedModifiers.Any())
            {
                // The Select is lazy, but AddRange enumerates it at once, so a missing modifier
                // product throws here and the reassigned menuItem is used only inside each lambda
                // call.
                list.AddRange(productItem.AssignedModifiers.Select((item) =>
                {
                    menuItem = GetProduct(item.Product.Id) ?? throw new ArgumentNullException("Позиция", $"Не удалось получить данные для {item.Product.Name} из сервиса Беллисимо");
                    return GetSaleItem(new SaleItemRawValue()
                    {
                        Name = item.Product.Name,
                        Amount = item.Amount,
                        PackageCode = menuItem.PackageCode,
                        Barcode = menuItem.Barcode,
                        Ikpu = menuItem.Ikpu,
                        FullAmountPosition = item.Cost,
                        ResultAmount = item.ResultSum,
                        VatPercent = item.TaxPercent,
                        FullAmountOrder = fullAmountOrder,
                        AmountCert = amountCert
                    });
                }));
            }
            return list;
        }
        else if (rootItem is IOrderCompoundItem compoundItem)
        {
            var list = new List<SaleItem?>();
            if (compoundItem.PrimaryComponent is not null)
            {
                ProductDto menuItem = GetProduct(compoundItem.PrimaryComponent.Product.Id) ?? throw new ArgumentNullException("Позиция", $"Не удалось получить данные для {compoundItem.PrimaryComponent.Product.Name} из сервиса Беллисимо");
                list.Add(GetSaleItem(new SaleItemRawValue()
                {
                    Name = compoundItem.PrimaryComponent.Product.Name,
                    Amount = compoundItem.Amount,
                    PackageCode = menuItem.PackageCode,
                    Barcode = menuItem.Barcode,
                    Ikpu = menuItem.Ikpu,
                    FullAmountPosition = compoundItem.PrimaryComponent.Cost,
                    ResultAmount = compoundItem.PrimaryComponent.ResultSum,
                    VatPercent = compoundItem.PrimaryComponent.TaxPercent,
                    FullAmountOrder = fullAmountOrder,
                    AmountCert = amountCert
                }));
            }
            if (compoundItem.SecondaryComponent is not null)
            {
                ProductDto menuItem = GetProduct(compoundItem.SecondaryComponent.Product.Id) ?? throw new ArgumentNullException("Позиция", $"Не удалось получить данные для {compoundItem.SecondaryComponent.Product.Name} из сервиса Беллисимо");
                list.Add(GetSaleItem(new SaleItemRawValue()
                {
                    Name = compoundItem.SecondaryComponent.Product.Name,
                    Amount = compoundItem.Amount,
                    PackageCode = menuItem.PackageCode,
                    Barcode = menuItem.Barcode,
                    Ikpu = menuItem.Ikpu,
                    FullAmountPosition = compoundItem.SecondaryComponent.Cost,
                    ResultAmount = compoundItem.SecondaryComponent.ResultSum,
                    VatPercent = compoundItem.SecondaryComponent.TaxPercent,
                    FullAmountOrder = fullAmountOrder,
                    AmountCert = amountCert
                }));
            }
            if (compoundItem.CommonModifiers.Count > 0)
            {
                list.AddRange(compoundItem.CommonModifiers.Select((item) =>
                {
                    ProductDto menuItem = GetProduct(item.Product.Id) ?? throw new ArgumentNullException("Позиция", $"Не удалось получить данные для {item.Product.Name} из сервиса Беллисимо");
                    return GetSaleItem(new SaleItemRawValue()
                    {
                        Name = item.Product.Name,
                        Amount = item.Amount,
                        PackageCode = menuItem.PackageCode,
                        Barcode = menuItem.Barcode,
                        Ikpu = menuItem.Ikpu,
                        FullAmountPosition = item.Cost,
                        ResultAmount = item.ResultSum,
                        VatPercent = item.TaxPercent,
                        FullAmountOrder = fullAmountOrder,
                        AmountCert = amountCert
                    });
                }));
            }
            return list;
        }
        return Enumerable.Empty<SaleItem?>();
    }
    /// <summary>
    /// Chooses the fiscal time list by order type: pick-up delivery orders use the pick-up times,
    /// other delivery orders use the delivery times, and non-delivery orders use the dine-in times.
    /// </summary>
    private bool CheckAvailableTime(ref IOrder order, ref OrganizationDto organization)
    {
        if (order is IDeliveryOrder deliveryOrder)
        {
            if (deliveryOrder.OrderType.OrderServiceType == OrderServiceTypes.DeliveryPickUp)
                return BellissimoAcceptFiscalDayHelper.AcceptFiscalChequeToday(organization.PickUpFiscalTimes);
            return BellissimoAcceptFiscalDayHelper.AcceptFiscalChequeToday(organization.DeliveryFiscalTimes);
        }

        return BellissimoAcceptFiscalDayHelper.AcceptFiscalChequeToday(organization.DineInFiscalTimes);
    }
}
