// UserManager.cs names this namespace; nothing in it is called.
namespace common.Network
{
}
