/*
 * One product entry of the parsed update list, with its identifier and its published versions.
 */
using System.Collections.Generic;

namespace Update
{
    public class ProductInformation
    {
        public string ProductName { get; set; }
        public string ProductUid { get; set; }
        public List<UpdateFragment> Versions { get; set; }
    }
}
