namespace DRAVANIX.Client.View.Utilities
{
}
