/*
 * Prepares the POSLink serial link by building a CommSetting from the terminal settings and
 * calling saveFile on it; any failure is logged with its full exception text and rethrown as
 * "Unable to connect." with the original as inner exception, which TerminalService.ConnectAsync
 * catches and turns into Offline status.
 */
using POSLink;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.Terminal.PAX.S300.Models;
using System;

namespace TORDALOR.Terminal.PAX.S300.Processing
{
    public class Connection
    {
        public void Connect(TerminalSettings settings, ILogService logService)
        {
            try
            {
                var CommSettings = new CommSetting()
                {
                    CommType = Constants.CommType,
                    TimeOut = settings.Timeout,
                    SerialPort = settings.SerialPort,
                    BaudRate = settings.BaudRate
                };
                CommSettings.saveFile();

            }
            catch (Exception ex)
            {
                var Msg = "Unable to connect. ";
                logService.LogError(Msg + ex.ToString());
                throw new Exception(Msg, ex);
            }
        }


    }
}
