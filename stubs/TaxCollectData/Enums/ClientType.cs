// Stand-in for TaxCollectData.Library (the tax organisation's client library): the kind of client
// that talks to the tax system.
namespace TaxCollectData.Library.Enums
{
    public enum ClientType
    {
        Hardware
    }
}
