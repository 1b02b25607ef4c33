/*
 * Holds a business object value that may name several objects separated by semicolons, and splits
 * it into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrateVia.Models.Interop
{
    public class CardMetadataModel
    {
        public string BusinessObject { get; set; }

        public List<string> GetMultipleBOS()
        {
            if (!string.IsNullOrEmpty(BusinessObject) &&
                BusinessObject.Contains(';'))
            {
                // For example "A;B" gives "A" and "B".
                return BusinessObject.Split(';').ToList();
            }
            else
            {
                // A null or empty value still yields a one-entry list.
                return new List<string>() { BusinessObject };
            }
        }
    }
}
