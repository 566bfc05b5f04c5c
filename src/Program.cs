using System;
using System.Threading;
using System.Web.Http.SelfHost;
using Dallerel.Helper.Setting;

namespace SeldaVia.Accounting
{
    public static class Program
    {
        public static void Main()
        {
            var config = new HttpSelfHostConfiguration(SettingHelper.SettingModel.BaseAddress);
            WebApiConfig.Register(config);
            using (var server = new HttpSelfHostServer(config))
            {
                server.OpenAsync().Wait();
                Console.WriteLine("Listening on " + SettingHelper.SettingModel.BaseAddress);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
