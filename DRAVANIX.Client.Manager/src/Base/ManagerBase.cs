/*
 * Keeps the injected IUnitOfWork in a protected property, so any derived manager can reach it.
 */
using DRAVANIX.Core.Contracts.Repository;

namespace DRAVANIX.Client.Manager.Base
{
    public class ManagerBase
    {
        protected IUnitOfWork UnitOfWork { get; set; }

        public ManagerBase(IUnitOfWork unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }
    }
}
