// Stand-in for PAX's POSLink SDK, which no registry serves. It holds only the members that the
// PAX S300 module calls; every request is answered by the S300Device stand-in (S300Device.cs),
// which needs no serial port.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace POSLink
{
    public enum ProcessTransResultCode
    {
        OK,
        ERROR,
        TimeOut
    }

    public class ProcessTransResult
    {
        public ProcessTransResultCode Code { get; set; }
        public string Msg { get; set; }
    }

    /// <summary>
    /// Serial line settings. saveFile keeps them beside POSLink.dll, where a PosLink without its own
    /// CommSetting reads them.
    /// </summary>
    public class CommSetting
    {
        public string CommType { get; set; }
        public string TimeOut { get; set; }
        public string SerialPort { get; set; }
        public string BaudRate { get; set; }

        internal static string FilePath => Path.Combine(Path.GetDirectoryName(typeof(CommSetting).Assembly.Location), "CommSetting.ini");

        public void saveFile()
        {
            File.WriteAllLines(FilePath, new[] { "CommType=" + CommType, "TimeOut=" + TimeOut, "SerialPort=" + SerialPort, "BaudRate=" + BaudRate });
        }

        internal static CommSetting Load()
        {
            if (!File.Exists(FilePath))
                return null;
            var values = File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
            return new CommSetting { CommType = values["CommType"], TimeOut = values["TimeOut"], SerialPort = values["SerialPort"], BaudRate = values["BaudRate"] };
        }
    }

    /// <summary>
    /// Transaction and tender type names map to the numbers the request carries; an unknown name
    /// parses to -1, which the device refuses.
    /// </summary>
    internal static class Names
    {
        internal static int Parse(string name, params string[] names) => Array.IndexOf(names, name);
        internal static readonly string[] PaymentTypes = { "SALE", "RETURN", "AUTH", "POSTAUTH", "FORCEAUTH", "VOID" };
        internal static readonly string[] TenderTypes = { "CREDIT", "DEBIT" };
        internal static readonly string[] ManageTypes = { "RESET", "RESETMSR", "SETVAR", "GETSIGNATURE" };
        internal static readonly string[] BatchTypes = { "BATCHCLOSE" };
    }

    public class PaymentRequest
    {
        public int TenderType { get; set; }
        public int TransType { get; set; }
        public string Amount { get; set; }
        public string TaxAmt { get; set; }
        public string TipAmt { get; set; }
        public string ECRRefNum { get; set; }
        public string InvNum { get; set; }
        public string ExtData { get; set; }
        public string AuthCode { get; set; }
        public string OrigRefNum { get; set; }

        public int ParseTenderType(string name) => Names.Parse(name, Names.TenderTypes);
        public int ParseTransType(string name) => Names.Parse(name, Names.PaymentTypes);
    }

    public class PaymentResponse
    {
        public string ResultCode { get; set; }
        public string ResultTxt { get; set; }
        public string AuthCode { get; set; }
        public string ApprovedAmount { get; set; }
        public string RequestedAmount { get; set; }
        public string AvsResponse { get; set; }
        public string CvResponse { get; set; }
        public string BogusAccountNum { get; set; }
        public string CardType { get; set; }
        public string HostCode { get; set; }
        public string HostResponse { get; set; }
        public string Message { get; set; }
        public string RefNum { get; set; }
        public string Timestamp { get; set; }
        public string ExtData { get; set; }
    }

    public class ManageRequest
    {
        public int TransType { get; set; }
        public int EDCType { get; set; }
        public string VarName { get; set; }
        public string VarValue { get; set; }
        public string SigSavePath { get; set; }

        public int ParseTransType(string name) => Names.Parse(name, Names.ManageTypes);
        public int ParseEDCType(string name) => Names.Parse(name, Names.TenderTypes);

        /// <summary>
        /// Draws the strokes of a signature file written by GETSIGNATURE (one stroke a line, points
        /// as "x,y" separated by spaces) and saves the picture in the given format.
        /// </summary>
        public void ConvertSigToPic(string sigFile, string format, string picFile)
        {
            var strokes = File.ReadAllLines(sigFile)
                .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split(',')).Select(p => new Point(int.Parse(p[0]), int.Parse(p[1]))).ToArray())
                .Where(points => points.Length > 1).ToList();
            if (strokes.Count == 0)
                throw new InvalidDataException("The signature file holds no strokes: " + sigFile);

            int width = strokes.SelectMany(s => s).Max(p => p.X) + 10, height = strokes.SelectMany(s => s).Max(p => p.Y) + 10;
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.Black, 2))
            {
                graphics.Clear(Color.White);
                foreach (var stroke in strokes)
                    graphics.DrawLines(pen, stroke);
                bitmap.Save(picFile, format.Equals("jpg", StringComparison.OrdinalIgnoreCase) ? ImageFormat.Jpeg : ImageFormat.Bmp);
            }
        }
    }

    public class ManageResponse
    {
        public string ResultCode { get; set; }
        public string ResultTxt { get; set; }
        public string SigFileName { get; set; }
    }

    public class BatchRequest
    {
        public int TransType { get; set; }
        public int ParseTransType(string name) => Names.Parse(name, Names.BatchTypes);
    }

    public class BatchResponse
    {
        public string ResultCode { get; set; }
        public string ResultTxt { get; set; }
        public string AuthCode { get; set; }
        public string BatchNum { get; set; }
        public string HostCode { get; set; }
        public string HostResponse { get; set; }
        public string HostTraceNum { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public string CashCount { get; set; }
        public string CashAmount { get; set; }
        public string CHECKCount { get; set; }
        public string CHECKAmount { get; set; }
        public string CreditCount { get; set; }
        public string CreditAmount { get; set; }
        public string DebitCount { get; set; }
        public string DebitAmount { get; set; }
        public string EBTCount { get; set; }
        public string EBTAmount { get; set; }
        public string GiftCount { get; set; }
        public string GiftAmount { get; set; }
        public string LoyaltyCount { get; set; }
        public string LoyaltyAmount { get; set; }
    }

    /// <summary>
    /// One exchange with the terminal: set one request, call ProcessTrans, read the matching
    /// response.
    /// </summary>
    public class PosLink : IDisposable
    {
        public CommSetting CommSetting { get; set; }
        public PaymentRequest PaymentRequest { get; set; }
        public PaymentResponse PaymentResponse { get; private set; }
        public ManageRequest ManageRequest { get; set; }
        public ManageResponse ManageResponse { get; private set; }
        public BatchRequest BatchRequest { get; set; }
        public BatchResponse BatchResponse { get; private set; }

        public ProcessTransResult ProcessTrans()
        {
            var comm = CommSetting ?? CommSetting.Load();
            if (comm == null)
                return new ProcessTransResult { Code = ProcessTransResultCode.ERROR, Msg = "No communication settings" };
            if (comm.CommType != "UART" || string.IsNullOrEmpty(comm.SerialPort))
                return new ProcessTransResult { Code = ProcessTransResultCode.ERROR, Msg = "Cannot open port " + comm.SerialPort };

            try
            {
                // The real POSLink sends the request to a terminal over the configured link. This
                // stub never opens the port and gets its answer from S300Device in the same
                // process, so only CommType and SerialPort are checked.
                if (PaymentRequest != null)
                    PaymentResponse = S300Device.Payment(PaymentRequest);
                else if (ManageRequest != null)
                    ManageResponse = S300Device.Manage(ManageRequest);
                else if (BatchRequest != null)
                    BatchResponse = S300Device.Batch(BatchRequest);
                else
                    return new ProcessTransResult { Code = ProcessTransResultCode.ERROR, Msg = "No request" };
            }
            catch (ArgumentException ex)
            {
                return new ProcessTransResult { Code = ProcessTransResultCode.ERROR, Msg = ex.Message };
            }
            return new ProcessTransResult { Code = ProcessTransResultCode.OK, Msg = "OK" };
        }

        public void Dispose()
        {
        }
    }
}
