/*
 * Exercises the two order menu buttons through TestFront.Run, where each button line is followed
 * by the order number the button asks for. Sending a sale by hand and printing share one front
 * instance, so later steps depend on the receipts that earlier steps produced.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace UniversalCommunicatorPlugin.Tests
{
    public class ButtonTests
    {
        private const string SendSale = "menu UC: Отправить чек продажи вручную";
        private const string Print = "menu UC: Печать фискальных данных заказа";

        [Fact]
        public void SendSaleFiscalizesAnOrderOutsideTheFiscalHoursOnce()
        {
            using var front = new TestFront();
            // Paying order 7 here is refused, which leaves it unfiscalized for the manual send
            // below. Nothing else has been fiscalized yet, so its receipt becomes number 1.
            Assert.Contains("ERROR: Заказ не был фискализирован", front.Run("open", "pay 7"));

            var sent = front.Run(SendSale, "7");
            Assert.Contains("Номер чека\" right=\"№ 1\"", sent);
            Assert.Contains("NOTIFY: Чек продажи заказа №7 успешно отправлен", sent);
            Assert.Contains("Номер чека\" right=\"№ 1\"", front.Run(Print, "7"));

            Assert.Contains("ERROR: Не удалось отправить чек продажи: Заказ №7 уже фискализирован", front.Run(SendSale, "7"));
            Assert.Contains("ERROR: Не удалось отправить чек продажи: Заказ №999 не найден", front.Run(SendSale, "999"));
        }

        [Fact]
        public void PrintShowsThePaidReceiptAgain()
        {
            using var front = new TestFront();
            var paid = front.Run("open", "pay 1", "pay 2");
            var printed = front.Run(Print, "2", Print, "1");
            Assert.Contains("right=\"№ 2\" />", printed);
            Assert.Contains("right=\"№ 1\" />", printed);
            // Every fiscal sign printed at payment time must reappear in the reprints.
            foreach (Match sign in Regex.Matches(paid, "Фискальный признак\" right=\"(\\d+)\""))
                Assert.Contains(sign.Groups[1].Value, printed);

            // Order 3 was never paid on this front, so printing it is refused.
            Assert.Contains("ERROR: Не удалось напечатать фискальные данные: Заказ №3 не был фискализирован", front.Run(Print, "3"));
            Assert.Contains("ERROR: Не удалось напечатать фискальные данные: Заказ №999 не найден", front.Run(Print, "999"));
        }
    }
}
