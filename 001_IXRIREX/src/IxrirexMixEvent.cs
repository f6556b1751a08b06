/*
 * Data holder for one mix event: its type, key, a bag of extra property values and an appearing
 * flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXRIREX
{
    public class IxrirexMixEvent
    {
        public IxrirexMixEventType EventType { get; set; }
        public string Key { get; set; }
        public Dictionary<string, object> Properties { get; set; }
        public bool IsAppearing { get; set; }
    }
}
