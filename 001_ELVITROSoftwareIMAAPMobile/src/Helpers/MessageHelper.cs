using System;
using Serilog;

namespace ELVITRO.Software.IMAAPMobile.Helpers
{
    /// <summary>
    /// Writes failures to the app log.
    /// </summary>
    public static class MessageHelper
    {
        public static void LogException(Exception ex)
        {
            Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
        }
    }
}
