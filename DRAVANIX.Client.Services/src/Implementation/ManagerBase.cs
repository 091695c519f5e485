/*
 * Base for manager classes, holding a logger that may be null.
 */
using DRAVANIX.Core.Logger;

namespace DRAVANIX.Client.Services.Implementation
{
  public class ManagerBase
  {
    public ILogger Logger { get; private set; }

    public ManagerBase(ILogger logger = null)
    {
      Logger = logger;
    }
  }
}
