/*
 * Pair of identifiers that GetEncodeValue serializes to JSON.
 */
namespace UniversalCommunicatorPlugin.App.Models
{
    public class FeedBackExternalData
    {
        public string OrderId { get; set; }
        public string OrganizationId { get; set; }

    }
}
