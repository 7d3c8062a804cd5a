/*
 * Entry point the host discovers through MEF as an ITerminal for the PAX S300; it holds one
 * terminal's settings, logger, callbacks and status. ConnectAsync must run first: it stores the
 * callbacks and logger that every status change and log call use, builds the settings, and moves
 * the status from Offline through Busy to Ready, or back to Offline on failure. Capture, void,
 * transaction and batch close each require Ready, switch to Processing, run the matching
 * Processing class synchronously and return an already completed Task, then go back to Ready even
 * when they throw. Reset alone runs on a background Task and reports its end through
 * ResetCallback.
 */
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.Terminal.PAX.S300.Models;
using TORDALOR.Terminal.PAX.S300.Processing;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace TORDALOR.Terminal.PAX.S300
{
    [Export(typeof(ITerminal))]
    [TerminalAttribute("TORDALOR.PAX.S300")]
    public class TerminalService : IPartialTerminal
    {

        /// <summary>
        /// Guards only Reset against an overlapping second call; the other operations rely on the
        /// status check, which Reset's Busy status also blocks.
        /// </summary>
        private bool TransInProgress = false;
        public Action StatusChangedCallback;
        public Action ResetCallback;
        private TerminalSettings TerminalSettings;
        private ILogService LogService;

        /// <summary>
        /// Object returned by Status and updated by UpdateStatus; it reads Offline until
        /// ConnectAsync succeeds.
        /// </summary>
        private TerminalStatus TerminalStatus = new TerminalStatus()
        {
            StatusCode = TerminalStatusCode.Offline,
            Message = "Offline"
        };

        /// <summary>
        /// Logs the outcome of a finished Task: an info line when there is no exception, otherwise
        /// each flattened inner exception's message, preceded by its own inner exception's message
        /// when it has one, all joined with leading commas; e.g. one failure "X" wrapping "Y" logs
        /// "Reset task failed : ,Y,X".
        /// </summary>
        private void LogTask(string method, AggregateException exception)
        {
            if (exception != null)
            {
                var flattened = exception.Flatten();
                var msgs = string.Empty;
                if (flattened.InnerExceptions != null)
                {
                    foreach (Exception inner in flattened.InnerExceptions)
                    {
                        var msg = inner.InnerException == null ? inner.Message : inner.InnerException.Message + "," + inner.Message;
                        msgs = msgs + ',' + msg;
                    }
                }

                LogService.LogError(method + " task failed : " + msgs);

            }
            else
            {
                LogService.LogInfo(method + " task complete");
            }
        }

        /// <summary>
        /// Only logs; no link is closed and the status is left as it is.
        /// </summary>
        public void Disconnect()
        {
            LogService.LogInfo("PAX S300 does not have a disconnect process.");
        }

        #region ITerminal Interface

        public TerminalStatus Status => TerminalStatus;

        /// <summary>
        /// A call made while a reset is running is ignored. The reset runs on a thread-pool Task
        /// and its continuation is scheduled on the caller's SynchronizationContext, so Reset must
        /// be called from a thread that has one, such as a UI thread, or
        /// FromCurrentSynchronizationContext throws.
        /// </summary>
        public void Reset()
        {
            if (!TransInProgress)
            {
                TransInProgress = true;
                UpdateStatus(TerminalStatusCode.Busy);
                Task.Run(() =>
                {
                    var Request = new ResetTransaction(LogService);
                    Request.Process(TerminalSettings);
                }).ContinueWith(t =>
                {
                    LogTask("Reset", t.Exception);
                    TransInProgress = false;
                    // TransInProgress is cleared first; a faulted reset leaves the status Offline,
                    // which the other operations reject until a later Reset or ConnectAsync sets
                    // Ready again.
                    UpdateStatus(t.IsFaulted ? TerminalStatusCode.Offline : TerminalStatusCode.Ready);
                    // ResetCallback is invoked after every reset, whether it succeeded or failed.
                    ResetCallback.Invoke();

                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// Runs the batch close synchronously on the calling thread and wraps the result in a
        /// completed Task; an error is logged and rethrown with the original as inner exception,
        /// and the finally block returns the status to Ready in both cases.
        /// </summary>
        public Task<IBatchResponse> CloseBatchAsync()
        {
            // This check sits outside the try, so a call in the wrong state throws without
            // changing the status.
            if (Status.StatusCode != TerminalStatusCode.Ready)
            {
                throw new Exception("Terminal is not in Ready status");
            }

            try
            {
                UpdateStatus(TerminalStatusCode.Processing);
                LogService.LogInfo("API has started batch close");
                var Request = new Processing.Batch(LogService);
                return Task.FromResult<IBatchResponse>(Request.Process(TerminalSettings));

            }
            catch (Exception ex)
            {
                var Msg = "Error during batch close. ";
                LogService.LogError(Msg + ex.ToString());
                throw new Exception(Msg, ex);
            }
            finally
            {
                UpdateStatus(TerminalStatusCode.Ready);
                LogService.LogInfo("Batch close completed");
            }
        }


        /// <summary>
        /// Same pattern as CloseBatchAsync; the error message names the transaction type and the
        /// requested amount, formatted after a dollar sign.
        /// </summary>
        public Task<ITransactionResponse> ProcessTransactionAsync(ITransactionRequest request, FullTransactionCode transactionType)
        {
            if (Status.StatusCode != TerminalStatusCode.Ready)
            {
                throw new Exception("Terminal is not in Ready status");
            }

            try
            {
                UpdateStatus(TerminalStatusCode.Processing);
                var Request = new Transaction(LogService);
                return Task.FromResult<ITransactionResponse>(Request.Process(request, transactionType, TerminalSettings));
            }
            catch (Exception ex)
            {
                var Msg = string.Format("Exception during transaction processing of {0} for ${1}. ", transactionType.ToString(), request.Amount);
                LogService.LogError(Msg + ex.ToString());
                throw new Exception(Msg, ex);
            }
            finally
            {
                UpdateStatus(TerminalStatusCode.Ready);
                LogService.LogInfo("Transaction complete");
            }
        }

        /// <summary>
        /// When no message is given, Processing, Ready and Busy get a default text, while any other
        /// code, such as Offline, keeps the previous text. StatusChangedCallback is invoked after
        /// the code changes, so it must already be set by ConnectAsync, or Invoke throws on the
        /// null delegate.
        /// </summary>
        private void UpdateStatus(TerminalStatusCode Code, string Msg = "")
        {
            if (string.IsNullOrEmpty(Msg))
            {
                switch (Code)
                {
                    case TerminalStatusCode.Processing:
                        {
                            TerminalStatus.Message = "Processing....";
                            break;
                        }
                    case TerminalStatusCode.Ready:
                        {
                            TerminalStatus.Message = "Ready";
                            break;
                        }
                    case TerminalStatusCode.Busy:
                        {
                            TerminalStatus.Message = "Busy....";
                            break;
                        }
                }
            }
            else
            {
                TerminalStatus.Message = Msg;
            }

            TerminalStatus.StatusCode = Code;
            StatusChangedCallback.Invoke();
        }

        /// <summary>
        /// Order matters: the callbacks and logger are stored before the first UpdateStatus, which
        /// invokes StatusChangedCallback, and SetCashBack runs only after Connect has succeeded. On
        /// failure the status becomes Offline with the message "Unable to connect." and the
        /// exception is thrown directly rather than carried in the returned Task.
        /// </summary>
        public Task ConnectAsync(Action statusChangedCallback, Action resetCallback, ISettings terminalSettings, ILogService logService)
        {
            StatusChangedCallback = statusChangedCallback;
            ResetCallback = resetCallback;
            LogService = logService;
            UpdateStatus(TerminalStatusCode.Busy);
            logService.LogInfo("Connect started...");

            //  Construct the Terminal Settings
            try
            {
                TerminalSettings = new TerminalSettings(terminalSettings, logService);
                new Connection().Connect(TerminalSettings, logService);
                TerminalSettings.SetCashBack(terminalSettings);
                UpdateStatus(TerminalStatusCode.Ready);
            }
            catch (Exception ex)
            {
                var Msg = "Unable to connect. ";
                logService.LogError(Msg + ex.ToString());
                UpdateStatus(TerminalStatusCode.Offline, Msg);
                throw new Exception(Msg, ex);
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Same pattern as CloseBatchAsync, with the capture reference in the error message; a
        /// declined capture is not an exception and comes back as an ordinary CaptureResponse.
        /// </summary>
        public Task<ICaptureResponse> ProcessCaptureAsync(ICaptureRequest request)
        {
            if (Status.StatusCode != TerminalStatusCode.Ready)
            {
                throw new Exception("Terminal is not in Ready status");
            }

            try
            {
                UpdateStatus(TerminalStatusCode.Processing);
                var Request = new Processing.Capture();
                return Task.FromResult<ICaptureResponse>(Request.Process(request, LogService, TerminalSettings));

            }
            catch (Exception ex)
            {
                var Msg = string.Format("Exception during capture processing for {0}.", request.Reference);
                LogService.LogError(Msg + ex.ToString());
                throw new Exception(Msg, ex);
            }
            finally
            {
                UpdateStatus(TerminalStatusCode.Ready);
                LogService.LogInfo("Capture complete.");
            }
        }

        /// <summary>
        /// Same Ready, Processing, Ready pattern; the start of each void is logged with its
        /// reference, and the ECR reference number from the connected settings is passed along with
        /// the settings themselves.
        /// </summary>
        public Task<IVoidResponse> ProcessVoidAsync(string reference)
        {
            if (Status.StatusCode != TerminalStatusCode.Ready)
            {
                throw new Exception("Terminal is not in Ready status");
            }

            try
            {
                UpdateStatus(TerminalStatusCode.Processing);
                LogService.LogInfo(string.Format("Void Request for {0} started...", reference));
                var Request = new Processing.VoidTransaction();
                return Task.FromResult(Request.Process(reference, TerminalSettings.ECRRefNum, LogService, TerminalSettings));
            }
            catch (Exception ex)
            {
                var Msg = string.Format("Exception during VOID for {0}. ", reference);
                LogService.LogError(Msg + ex.ToString());
                throw new Exception(Msg, ex);
            }
            finally
            {
                UpdateStatus(TerminalStatusCode.Ready);
                LogService.LogInfo("Void complete");
            }
        }

        #endregion
    }
}
