/*
 * Decides whether this machine's BIOS serial number is listed for an update, and reports the
 * result as the process exit code. Main takes a global named mutex so that only one instance runs.
 * It then picks a check by its first argument: "csv" matches the serial exactly against the lines
 * of FixpackSN.csv, and anything else tests it against Start~End ranges in FixpackSN.txt. Both
 * checks get the serial through GetSN and look for their file in the current working directory.
 * They return 0 when the serial is listed, 1 when it is not, 2 when the file is missing and 3 when
 * no serial was found.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;

namespace ConsoleSNCheck
{
    class Program
    {
        /// <summary>
        /// Kept in a static field so the named mutex stays referenced until the process exits.
        /// </summary>
        static Mutex mutex = null;
        //Const string
        static readonly string sALUSN = "AlririoLiveUpdateGetEmptySN";
        static readonly string sParaCSV = "csv";
        static readonly string sFixpackCSV = "FixpackSN.csv";
        static readonly string sFixpackTXT = "FixpackSN.txt";

        static int Main(string[] args)
        {
            string pParaName = string.Empty;
            bool isCreated = false;

            // The Global\ prefix puts the mutex in the machine-wide namespace, so an instance
            // already running in another session also makes isCreated false.
            string Unique_Mutex_Name = @"Global\" + Assembly.GetExecutingAssembly().GetName().Name;

            try
            {
                mutex = new Mutex(initiallyOwned: false, name: Unique_Mutex_Name, out isCreated);
            }
            catch (Exception)
            {
                return 1;
            }


            // A false isCreated means another process already owns this name, and this instance
            // exits with 1, the same code as "not in list".
            if (!isCreated)
            {
                return 1;
            }

            if (args.Length > 0)
            {
                pParaName = args[0];
            }

            int nRet;

            if (pParaName == sParaCSV)
            {
                // Read text and CSV by SN
                nRet = SNCheckCSV();
            }
            else
            {
                // Read text only by SN
                nRet = SNCheck();
            }
            return nRet;
        }//Main

        public static string GetSN()
        {
            string oSN = string.Empty;
            string oModel = string.Empty;

            string sScope = string.Concat(@"\\", System.Environment.MachineName, @"\root\cimv2"); //computer name

            // Model name
            ManagementClass mc = new ManagementClass(sScope + ":Win32_ComputerSystem");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                oModel = mo.Properties["Model"].Value.ToString();
            }

            //Serail number
            mc = new ManagementClass(sScope + ":Win32_BIOS");
            moc = mc.GetInstances();
            // If SerialNumber is null, ToString throws and the catch leaves the serial empty,
            // which becomes the sentinel below.
            try
            {
                //serial number not one of hardware property has nonempty instance
                foreach (ManagementObject mo in moc)
                {
                    oSN = mo.Properties["SerialNumber"].Value.ToString();
                }
            }
            catch
            {
                oSN = string.Empty;
            }
            oSN = oSN.Trim();
            if (oSN == string.Empty)
            {
                oSN = sALUSN;
            }

            return oSN;
        }

        /// <summary>
        /// A "-" end means the range is open above. Shorter strings count as smaller, and only
        /// equal lengths fall through to String.Compare: "999" &lt;= "1000" is true by length
        /// alone.
        /// </summary>
        private static bool StrLessEqThan(string _sn, string _snend)
        {
            // sn less or equal than snend
            if (_snend == "-")
            {
                return true;
            }

            if (_sn.Length > _snend.Length)
            {
                return false;
            }
            if (_sn.Length < _snend.Length)
            {
                return true;
            }
            return String.Compare(_sn, _snend) <= 0;
        }

        /// <summary>
        /// Mirror of StrLessEqThan: a "-" start is open below, and a longer serial is greater
        /// before any character comparison.
        /// </summary>
        private static bool StrGreaterEqThan(string _sn, string _snstart)
        {
            //sn greater or equal than snstart
            if (_snstart == "-")
            {
                return true;
            }

            if (_sn.Length < _snstart.Length)
            {
                return false;
            }
            if (_sn.Length > _snstart.Length)
            {
                return true;
            }
            return String.Compare(_sn, _snstart) >= 0;
        }

        public static bool InSnRange(string _sn, string _snrange)
        {
            // Ranges are separated by ';', trimmed, with empty entries dropped. For example, with
            // "A100~A199; B500~-" and serial "A150", the first range matches and the loop stops.
            string[] pSNRangeList = _snrange.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            string[] pSNStartEnd;
            string pSnStart;
            string pSnEnd;
            bool bInRange = false;
            foreach (string pSnRange in pSNRangeList)
            {
                // check each range
                pSNStartEnd = pSnRange.Split('~');  //Start~End
                pSnStart = pSNStartEnd[0];
                pSnEnd = pSNStartEnd[1];
                if (StrGreaterEqThan(_sn, pSnStart) && StrLessEqThan(_sn, pSnEnd))
                {
                    // in the range, break the loop
                    bInRange = true;
                    break;
                }
            }
            return bInRange;
        }

        public static bool InSnRangeCSV(string _sn, string _snrange)
        {
            // All spaces are stripped first, so "A 100" in the file matches the serial "A100".
            _snrange = _snrange.Replace(" ", String.Empty);

            // Splits on CR and LF with empty entries removed, so both CRLF and LF files give one
            // entry per line. Each line is compared to the serial as a whole, with case-sensitive
            // equality.
            string[] pSNRangeList = _snrange.Split(new Char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            bool bInRange = false;
            foreach (string pSnRange in pSNRangeList)
            {
                // check each range
                if (_sn == pSnRange)
                {
                    // in the range, break the loop
                    bInRange = true;
                    break;
                }
            }
            return bInRange;
        }

        public static int SNCheck()
        {

            string SN = Program.GetSN();

            // no SN( emtpy SN )
            if (SN == sALUSN)
            {
                return 3;
            }

            // AU text path
            string Path = System.IO.Directory.GetCurrentDirectory();

            string AU_text = System.IO.Path.Combine(Path, sFixpackTXT);
            if (!File.Exists(AU_text))
            {
                return 2; //Our Update Fail
            }

            //Read text to place in each line
            StreamReader STR = new StreamReader(AU_text);
            string ReadSN = STR.ReadToEnd();
            STR.Close();

            bool inRange = InSnRange(SN, ReadSN);

            if (inRange)
            {
                //Our Updatee Pass
                return 0;
            }
            else
            {
                //pSN is not in list
                return 1;
            }
        }//SNCheck

        public static int SNCheckCSV()
        {
            //return value
            /// 0: our update pass
            /// 1: out of list
            /// 2: AU file check fail
            string SN = Program.GetSN();

            if (SN == sALUSN)
            {
                return 3;
            }

            // AU text path
            string Path = System.IO.Directory.GetCurrentDirectory();

            string AU_CSV = System.IO.Path.Combine(Path, sFixpackCSV);
            if (!File.Exists(AU_CSV))
            {
                return 2; //Our Update Fail
            }

            //Read text to place in each line
            StreamReader STR = new StreamReader(AU_CSV);
            string ReadSN = STR.ReadToEnd();
            STR.Close();

            bool isInList = InSnRangeCSV(SN, ReadSN);
            if (isInList)
            {
                // find in the list
                // return flag 0
                return 0;
            }
            else
            {
                // no in the list
                // return flag 1
                return 1;
            }

        }//Check CSV
    }//Program
} //Console SN Check
