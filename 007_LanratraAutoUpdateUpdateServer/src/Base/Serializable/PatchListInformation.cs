/*
 * Root object of the patch file; PatchManager adds entries per bundle.
 */
using System.Collections.Generic;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    public class PatchListInformation
    {
        public List<PatchInformation> PatchList { get; set; } = new List<PatchInformation>();
    }
}
