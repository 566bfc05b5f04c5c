/*
 * Reads the MsPosConnectionString entry from the application configuration for the API's data
 * contexts.
 */
using System.Configuration;

namespace SeldaVia.BotHelpers
{
    public static class CommonHelper
    {
        public static string GetConnectionString()
        {
            return ConfigurationManager.ConnectionStrings["MsPosConnectionString"].ConnectionString;
        }
    }
}
