// The client-side helpers namespace that TaskQueue names; it holds nothing the package calls.
namespace ZENRIVAN.WSSDeploy.Client.Utilities
{
}
