// The POS front stand-in's start: FrontHost [configs folder] [orders file], then the cashier's actions on standard input.
using System;
using System.IO;
using System.Text;

namespace FrontStub
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Console.InputEncoding = new UTF8Encoding(false);
            Console.OutputEncoding = new UTF8Encoding(false);
            var configsDirectory = args.Length > 0 ? args[0] : "configs";
            var ordersFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "orders.json");
            using var host = new FrontHost(configsDirectory, ordersFile, Console.Out);
            host.Run(Console.In);
        }
    }
}
