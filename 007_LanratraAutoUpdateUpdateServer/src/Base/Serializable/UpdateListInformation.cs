/*
 * Root object of the update file; UpdateManager replaces entries sharing bundle and product.
 */
using System.Collections.Generic;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    public class UpdateListInformation
    {
        public List<UpdateInformation> UpdateList { get; set; } = new List<UpdateInformation>();
    }
}
