/*
 * Binds BaseSerializer to each persisted type: server configuration, update list, patch list and
 * group list. Only the group serializer changes the default used when its file is missing or
 * unreadable.
 */
using System.IO.Abstractions;
using Lanratra.AutoUpdate.Base.Serializable;

namespace Lanratra.AutoUpdate.Base.Serializer
{
    /// <summary>
    /// Its defaults come from ServerConfiguration's initializers, for example port 8443.
    /// </summary>
    public class ServerConfigurationSerializer : BaseSerializer<ServerConfiguration>
    {
        public ServerConfigurationSerializer(IFileSystem fileSystem, string fileName) : base(fileSystem, fileName) { }
    }

    public class UpdateListInformationSerializer : BaseSerializer<UpdateListInformation>
    {
        public UpdateListInformationSerializer(IFileSystem fileSystem, string fileName) : base(fileSystem, fileName) { }
    }

    public class PatchListInformationSerializer : BaseSerializer<PatchListInformation>
    {
        public PatchListInformationSerializer(IFileSystem fileSystem, string fileName) : base(fileSystem, fileName) { }
    }

    /// <summary>
    /// Unlike the others, a missing or bad file here yields one group rather than an empty list,
    /// through its CreateDefault override.
    /// </summary>
    public class GroupSerializer : BaseSerializer<GroupListInformation>
    {
        public GroupSerializer(IFileSystem fileSystem, string fileName) : base(fileSystem, fileName) { }

        /// <summary>
        /// A new group list holds the group "default", which takes every unknown client.
        /// </summary>
        protected override GroupListInformation CreateDefault() =>
            new GroupListInformation { GroupList = { new GroupInformation { GroupName = "default" } } };
    }
}
