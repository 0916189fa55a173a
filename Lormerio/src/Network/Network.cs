// XPortDevice.cs imports Lormerio.Network; nothing in it is used yet, but the namespace has to exist.
namespace Lormerio.Network
{
}
