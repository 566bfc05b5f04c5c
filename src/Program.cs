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
            using (var server = Open())
            {
                Console.WriteLine("Listening on " + SettingHelper.SettingModel.BaseAddress);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private static HttpSelfHostServer Open()
        {
            for (var attempt = 1; ; attempt++)
            {
                var config = new HttpSelfHostConfiguration(SettingHelper.SettingModel.BaseAddress);
                // Mono runs each pending receive on a pool thread that blocks until a request comes;
                // the default (100 per processor) starves the pool until the host hangs.
                config.MaxConcurrentRequests = 8;
                WebApiConfig.Register(config);
                var server = new HttpSelfHostServer(config);
                try
                {
                    server.OpenAsync().Wait();
                    return server;
                }
                catch (AggregateException e) when (attempt < 5 && e.InnerException is NullReferenceException)
                {
                    // Mono's self-host now and then fails to start accepting on a listener it has
                    // just opened; once that listener is closed, a new server on a new configuration starts.
                    Console.Error.WriteLine("Self-host did not start, trying again: " + e.InnerException.Message);
                    server.CloseAsync().Wait();
                }
            }
        }
    }
}
