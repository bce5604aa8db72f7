/*
 * Carries a key, a text value and an order identifier together as one external-data entry.
 */
using System;

namespace UniversalCommunicatorPlugin.App.Models
{
    public class SendExternalData
    {
        public string Key { get; set; }
        public string ExternalData { get; set; }
        public Guid Order { get; set; }
    }
}
