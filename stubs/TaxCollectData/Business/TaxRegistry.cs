// Stand-in for the tax organisation's server: its register of fiscal memories and taxpayers,
// read from registry.json, which Stubs.csproj embeds as the resource Stubs.TaxCollectData.registry.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TaxCollectData.Library.Models;

namespace TaxCollectData.Library.Business
{
    internal class TaxRegistry
    {
        private const string ResourceName = "Stubs.TaxCollectData.registry.json";

        /// <summary>By memory id.</summary>
        public Dictionary<string, FiscalInformationModel> FiscalMemories { get; set; }

        /// <summary>By economic code.</summary>
        public Dictionary<string, EconomicCodeModel> Taxpayers { get; set; }

        public static TaxRegistry Load()
        {
            using (var stream = typeof(TaxRegistry).Assembly.GetManifestResourceStream(ResourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException("The tax registry resource is missing.", ResourceName);
                using (var reader = new StreamReader(stream))
                {
                    return JsonConvert.DeserializeObject<TaxRegistry>(reader.ReadToEnd());
                }
            }
        }
    }
}
