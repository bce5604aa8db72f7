/*
 * Holds a collection of Bellissimo product records together with the moment they were updated.
 */
using Clients.Bellissimo.Models;
using System;
using System.Collections.Generic;

namespace UniversalCommunicatorPlugin.App.Models
{
    public class NomenclatureData
    {
        public DateTimeOffset UpdateAt { get; set; }
        public ICollection<ProductDto> Data { get; set; }
    }
}
