/*
 * Feeds hand-built orders and two orders from the test data to the converter the plug-in binds,
 * then checks the sale request it builds. Order sums come out multiplied by 100, so 10000 becomes
 * 1000000. Certificate and bonus payments are spread over the items in proportion to their sums,
 * with the rounding remainder on the last item. Orders that cannot be fiscalized must fail with an
 * ArgumentException whose message starts with the reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrontStub;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin.App;
using Xunit;

namespace UniversalCommunicatorPlugin.Tests
{
    /// <summary>The converter's rules, with the converter the plug-in binds and the menu it downloads.</summary>
    public class OrderConverterTests
    {
        private static readonly Guid Cola = new Guid("10000000-0000-0000-0000-000000000003");

        /// <summary>
        /// Every item is the same menu product at the given cost and result sum, with 12 percent
        /// tax. An id missing from the downloaded menu makes conversion fail, as the last refusal
        /// shows.
        /// </summary>
        private static IOrder Order(int items, decimal cost, decimal resultSum, params Payment[] payments) => new Order
        {
            Number = 100,
            Payments = payments.ToList(),
            Products = Enumerable.Range(0, items)
                .Select(_ => new ProductItem { Product = new Product { Id = Cola, Name = "Кола" }, Cost = cost, ResultSum = resultSum, TaxPercent = 12 })
                .ToList()
        };

        private static Payment Pay(string name, PaymentTypeKind kind, decimal sum) => new Payment { Name = name, Kind = kind, Sum = sum };

        private static SaleRequest Convert(TestFront front, IOrder order, bool isForce = false) =>
            front.Converter.GetSaleRequest(ref order, isForce);

        [Fact]
        public void CertificateAndSailPlayAreSpreadOverTheItems()
        {
            using var front = new TestFront();

            var certificate = Convert(front, Order(3, 10000, 10000, Pay("Сертификат #7", PaymentTypeKind.Unknown, 10000), Pay("Карта", PaymentTypeKind.Card, 20000)));
            // The 10000 certificate becomes 1000000, split three ways as 333333, 333333 and the
            // remaining 333334 on the last item. The card's 20000 becomes 2000000.
            Assert.Equal(new long[] { 333333, 333333, 333334 }, certificate.SaleParams.Items.Select(item => item.Other));
            Assert.Equal(2000000, certificate.SaleParams.ReceivedCard);

            var sailPlay = Convert(front, Order(3, 10000, 10000, Pay("SailPlay бонусы", PaymentTypeKind.External, 10000), Pay("Карта", PaymentTypeKind.Card, 20000)));
            // The bonus payment is spread as a discount instead of Other.
            Assert.Equal(new long[] { 333333, 333333, 333334 }, sailPlay.SaleParams.Items.Select(item => item.Discount));
            Assert.All(sailPlay.SaleParams.Items, item => Assert.Equal(0, item.Other));

            // Although this payment has the External kind like the bonus, the test expects the
            // certificate name to put it in Other.
            var externalCertificate = Convert(front, Order(3, 10000, 10000, Pay("Сертификат #8", PaymentTypeKind.External, 10000), Pay("Карта", PaymentTypeKind.Card, 20000)));
            Assert.Equal(new long[] { 333333, 333333, 333334 }, externalCertificate.SaleParams.Items.Select(item => item.Other));

            IOrder quantities = new Order
            {
                Payments = { Pay("SailPlay бонусы", PaymentTypeKind.External, 9000), Pay("Карта", PaymentTypeKind.Card, 21000) },
                Products = { new ProductItem { Product = new Product { Id = Cola, Name = "Кола" }, Amount = 2, Cost = 20000, ResultSum = 20000, TaxPercent = 12 },
                    new ProductItem { Product = new Product { Id = Cola, Name = "Кола" }, Amount = 0.5m, Cost = 10000, ResultSum = 10000, TaxPercent = 12 } }
            };
            // The split follows item sums, not quantities. The 9000 bonus is 900000; the item of
            // 20000 out of 30000 takes 600000, and the item of 10000 takes 300000.
            Assert.Equal(new long[] { 600000, 300000 }, Convert(front, quantities).SaleParams.Items.Select(item => item.Discount));
        }

        [Fact]
        public void SurchargeRaisesThePriceAndCashIsRoundedToTheItems()
        {
            using var front = new TestFront();

            var surcharge = Convert(front, Order(1, 15000, 16000, Pay("Карта", PaymentTypeKind.Card, 16000))).SaleParams.Items.Single();
            // A result sum of 16000 above the 15000 cost becomes the price, 1600000, with no
            // discount.
            Assert.Equal(1600000, surcharge.Price);
            Assert.Equal(0, surcharge.Discount);

            var change = Convert(front, Order(1, 15000, 12000, Pay("Наличные", PaymentTypeKind.Cash, 20000))).SaleParams;
            // Cash of 20000 counts only up to the order's 12000, and the 3000 below cost becomes a
            // 300000 discount.
            Assert.Equal(1200000, change.ReceivedCash);
            Assert.Equal(300000, change.Items.Single().Discount);
        }

        [Fact]
        public void FiscalHoursStopACashPickUpUnlessForced()
        {
            using var front = new TestFront();
            IOrder pickUp = front.Host.Operations.FindOrder("7");

            // Outside fiscal hours, order 7 throws TimeException. With isForce it converts to
            // 15000 of cash.
            Assert.Throws<TimeException>(() => Convert(front, pickUp));
            Assert.Equal(1500000, Convert(front, pickUp, isForce: true).SaleParams.ReceivedCash);
            // Order 8 converts without force, paid 80000 by card.
            Assert.Equal(8000000, Convert(front, front.Host.Operations.FindOrder("8")).SaleParams.ReceivedCard);
        }

        /// <summary>
        /// Lists the three refusals: a payment name ending in "*", a card payment of 10000 on a
        /// 15000 order, and a product missing from the menu.
        /// </summary>
        public static IEnumerable<object[]> Refusals() => new[]
        {
            new object[] { Order(1, 15000, 15000, Pay("Карта*", PaymentTypeKind.Card, 15000)), "Заказ не был фискализирован" },
            new object[] { Order(1, 15000, 15000, Pay("Карта", PaymentTypeKind.Card, 10000)), "Типы оплат должны полностью покрывать стоимость заказа" },
            new object[] { new Order { Payments = { Pay("Карта", PaymentTypeKind.Card, 100) },
                Products = { new ProductItem { Product = new Product { Id = Guid.NewGuid(), Name = "Нет в меню" }, Cost = 100, ResultSum = 100 } } },
                "Не удалось получить данные для Нет в меню" }
        };

        [Theory]
        [MemberData(nameof(Refusals))]
        public void OrdersThatCannotBeFiscalizedAreRefused(IOrder order, string reason)
        {
            using var front = new TestFront();
            // ThrowsAny also accepts exceptions derived from ArgumentException.
            Assert.StartsWith(reason, Assert.ThrowsAny<ArgumentException>(() => Convert(front, order)).Message);
        }
    }
}
