// Stand-in for TaxCollectData.Library (the tax organisation's client library): the client
// properties given to TaxApiService.Init.
using TaxCollectData.Library.Enums;

namespace TaxCollectData.Library.Dto.Properties
{
    public class NormalProperties
    {
        public NormalProperties(ClientType clientType)
        {
            ClientType = clientType;
        }

        public ClientType ClientType { get; }
    }
}
