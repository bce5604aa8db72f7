/*
 * Pays orders on a fresh front and reads the receipts out of the printed text. Receipts turns each
 * printed receipt into "№ N sign". StoredData polls the order until the fiscal data loop has
 * written its record. Together they check both the printout and what ends up stored on the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using FrontStub;
using Ninject;
using Plugin.Extension;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Models;
using Xunit;

namespace UniversalCommunicatorPlugin.Tests
{
    public class ChequeTests
    {
        /// <summary>
        /// Matches a receipt number and the fiscal sign that directly follows it. Receipt "№ 1"
        /// with sign 123 becomes "№ 1 123", so Split(' ')[2] elsewhere yields the sign.
        /// </summary>
        private static string[] Receipts(string output) =>
            Regex.Matches(output, "Номер чека\" right=\"(№ \\d+)\" />\\s*<pair left=\"Фискальный признак\" right=\"(\\d+)\"")
                .Cast<Match>().Select(match => match.Groups[1].Value + " " + match.Groups[2].Value).ToArray();

        /// <summary>The order's external data, once the fiscal data loop has written it (waits up to 15 s).</summary>
        private static string StoredData(TestFront front, string number)
        {
            var stored = "";
            // Makes 30 tries of 500 ms each. If the record never appears, the last lookup is
            // returned and the caller's assertion fails.
            for (var i = 0; i < 30 && !stored.Contains("UniversalCommunicator = "); i++)
            {
                Thread.Sleep(500);
                stored = front.Run("order " + number);
            }
            return stored;
        }

        [Fact]
        public void PaidOrdersPrintFiscalDataOnceAndStoreItOnTheOrder()
        {
            using var front = new TestFront();
            var output = front.Run("open", "pay 1", "pay 2", "pay 3", "pay 4", "pay 5", "pay 6");
            Assert.DoesNotContain("ERROR", output);
            Assert.Equal(6, Receipts(output).Distinct().Count());
            Assert.Contains("Номер версии ВК\" right=\"0300\"", output);

            // Paying order 1 a second time must print exactly the receipt from the first payment,
            // not a new one.
            Assert.Equal(Receipts(output)[0], Receipts(front.Run("pay 1")).Single());

            Assert.Contains(Receipts(output)[0].Split(' ')[2], StoredData(front, "1"));
        }

        [Fact]
        public void FiscalDataIsStillWrittenAfterAnOrderLookupFailed()
        {
            using var front = new TestFront();
            // an order that cannot be read makes the lookup of an order not in the list throw
            ((List<Order>)front.Host.Operations.GetOrders()).Add(null);
            // Queues fiscal data for a random order id that is not in the list, so its lookup
            // reaches the null entry. The loop below waits up to 15 s for the logged write
            // failure.
            ServiceProvider.Container.Get<IFiscalDataService>().AddFiscalInfo(new SendExternalData { Key = "UniversalCommunicator", ExternalData = "{}", Order = Guid.NewGuid() });
            for (var i = 0; i < 30 && !front.Output.Contains("При попытки записи данных фискализации в заказ"); i++)
                Thread.Sleep(500);

            var receipt = Receipts(front.Run("open", "pay 1")).Single();
            Assert.Contains(receipt.Split(' ')[2], StoredData(front, "1"));
        }

        [Fact]
        public void DeliveryWithChangedPaymentIsRefundedAndSoldAgain()
        {
            using var front = new TestFront();
            var first = front.Run("open", "pay 8");
            var second = front.Run("pay 8");
            Assert.DoesNotContain("Возврат", first);
            // Only the second payment of order 8 triggers a refund, and the resale takes the next
            // receipt number.
            Assert.Contains("NOTIFY: Возврат успешно выполнен", second);
            Assert.StartsWith("№ 1 ", Receipts(first).Single());
            Assert.StartsWith("№ 2 ", Receipts(second).Single());
        }

        [Fact]
        public void RefusedOrdersPrintWithoutFiscalDataAndShowTheReason()
        {
            using var front = new TestFront();
            // Before the shift is open, the order is still printed, only without fiscal data.
            var output = front.Run("pay 1");
            Assert.Contains("ERROR: Заказ не был фискализирован: Смена не открыта", output);
            Assert.Contains("CHEQUE: order 1", output);

            // The assertions read the combined output, so they hold whichever of orders 9, 10 and
            // 7 gives which reason.
            output += front.Run("open", "pay 9", "pay 10", "pay 7");
            Assert.Contains("ERROR: Заказ не был фискализирован: Заказ поступил не из фискализируемого источника", output);
            Assert.Contains("ERROR: Заказ не был фискализирован: К заказу не был добавлен ни один из типов оплаты", output);
            Assert.Contains("ERROR: Заказ не был фискализирован: Заказ не был фискализирован", output);
            Assert.Empty(Receipts(output));
        }
    }
}
