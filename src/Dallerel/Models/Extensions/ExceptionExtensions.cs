using System;
using Dallerel.EltarelLoggerCore;
using Dallerel.Helper.Setting;

namespace Dallerel.Models.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Logs the exception under the given session name when server request logging is on, as the
        /// controllers do inline.
        /// </summary>
        public static void ShowClientRequestLogOnServer(this Exception exception, string sessionName)
        {
            if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                LogHelper.Instance.GetSmartSession(sessionName).LogException(sessionName, exception);
        }
    }
}
