/*
 * Upload service contract that combines the base and upload service contracts with disposal and
 * with loading of the patch and update lists.
 */
using System;
using Lanratra.AutoUpdate.Base.ServiceContracts;
using SolneDor.UpdateServer.ServiceContracts;

namespace Lanratra.AutoUpdate.UpdateServer.Services
{
    public interface IUploadManagerService : IBaseServiceContract, IUploadManagerContract, IDisposable
    {
        void LoadPatchListInformation();
        void LoadUpdateListInformation();
    }
}
