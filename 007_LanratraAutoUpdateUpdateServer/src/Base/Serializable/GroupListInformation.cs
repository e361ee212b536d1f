/*
 * Root object that GroupSerializer reads from and writes to the group file.
 */
using System.Collections.Generic;

namespace Lanratra.AutoUpdate.Base.Serializable
{
    public class GroupListInformation
    {
        public List<GroupInformation> GroupList { get; set; } = new List<GroupInformation>();
    }
}
