/*
 * Checks a stored license number and key code against key codes made by native KeyCode.dll
 * routines, then checks the expiry encoded in the key. validateLicense first pulls an options
 * string out of the stored key. It builds an option string from a type letter, this assembly's
 * version and those options, regenerates a key from the license number, and compares. If that
 * fails, it tries again with the minor version forced to 0. On a match, the first four characters
 * of the options decide whether and when the license expires.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Alvavan.LoggingFramework;

namespace Alvavan.Providers.DrataviaProvider
{

    public class Validator
    {
        /// <summary>
        /// Native routine whose StringBuilder arguments are output buffers marshalled as ANSI
        /// strings; callers here allocate them with capacity 256 before calling.
        /// </summary>
        [DllImport( "KeyCode.dll" )]
        private static extern void generateKeyCode([MarshalAs(UnmanagedType.LPStr)]StringBuilder keycode, [MarshalAs(UnmanagedType.LPStr)]string serial, [MarshalAs(UnmanagedType.LPStr)]string option, [MarshalAs(UnmanagedType.U4)] uint c_type);
        /// <summary>
        /// Native routine that writes into the option buffer the options it reads from the given
        /// key code.
        /// </summary>
        [DllImport( "KeyCode.dll" )]
        private static extern void getOptionsFromKeyCode([MarshalAs(UnmanagedType.LPStr)]StringBuilder option, [MarshalAs(UnmanagedType.LPStr)]string keycode);

        /// <summary>
        /// Every message this class writes is tagged with the "[DRATAVIA] " prefix at verbose trace
        /// level.
        /// </summary>
        private LogWriter log = new LogWriter(TraceLevel.Verbose, "[DRATAVIA] ");

        /// <summary>
        /// Returns true only when the stored key matches a regenerated key and the encoded expiry
        /// has not passed. Otherwise it returns false.
        /// </summary>
        public bool validateLicense(string retrievedLicense, string retrievedKey)
        {
            bool boRv = false;
            char cType = 'B'; //CCM
            char cProto = 'X'; //SIP
            string assemblyVersionMajor; string assemblyVersionMinor;
            string sOption; string sOptionPrev;
            bool boRetVal = true;

            StringBuilder generatedKey = new StringBuilder(256);
            StringBuilder retKeyBuff = new StringBuilder(256);
            StringBuilder retOptionKeyBuff = new StringBuilder(256);
            log.Write(TraceLevel.Info, " [validateLicense()] Retrieve license number and key code from database");

            // The extracted options feed both option strings below, and their first four
            // characters are later read as the expiry field.
            getOptionsFromKeyCode(retOptionKeyBuff, retrievedKey);
            //from the assembly
            System.Reflection.Assembly aa = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyName an = aa.GetName();
            assemblyVersionMajor = an.Version.Major.ToString();
            assemblyVersionMinor = an.Version.Minor.ToString();
            // For assembly version 3.2 and options "2105AB", sOption is "B3.22105AB" and
            // sOptionPrev below is "B3.02105AB".
            sOption = cType + assemblyVersionMajor + "." + assemblyVersionMinor + retOptionKeyBuff.ToString();
            log.Write(TraceLevel.Info, " [validateLicense()] License Options for this version = " + sOption);
            sOptionPrev = cType + assemblyVersionMajor + ".0" + retOptionKeyBuff.ToString();
            log.Write(TraceLevel.Info, " [validateLicense()] License Options for version 1.0 = " + sOptionPrev);
            // The char cProto is widened implicitly to its character code for the uint parameter.
            generateKeyCode(generatedKey, retrievedLicense, sOption, cProto);
            log.Write(TraceLevel.Info, " [validateLicense()] generated Key Code for v1.1");
            // If the current-version key matches, boRetVal stays true and the fallback to the ".0"
            // option string is skipped.
            if (!generatedKey.ToString().Equals(retrievedKey))
            {
                log.Write(TraceLevel.Error, " [validateLicense()] License Key Failed for v1.1! Keys does not match!");
                boRetVal = false;
                generateKeyCode(retKeyBuff, retrievedLicense, sOptionPrev, cProto);
                if (!retKeyBuff.ToString().Equals(retrievedKey))
                {
                    log.Write(TraceLevel.Error, " [validateLicense()] License Key Failed for v1.0! Keys does not match!");
                    boRetVal = false;
                } else {
                    log.Write(TraceLevel.Info, " [validateLicense()] Key matched!");
                    boRetVal = true;
                }
            }

            // The expiry check runs only after one of the two key comparisons has succeeded.
            if (boRetVal)
            {
                // Substring throws if the options hold fewer than four characters.
                if( retOptionKeyBuff.ToString().Substring( 0, 4 ).Equals( "0000" ) )
                {
                    log.Write( TraceLevel.Info, " [validateLicense()] No expiration date. License Key Validation Passed!" );
                    boRv = true;
                } else {
                    //Check the expiration date. Expiration date: 2byte hex value (=decimal integer) + 1byte(=number of days)
                    string sDayOfYear = System.DateTime.Today.DayOfYear.ToString();
                    string sCurrentYear = System.DateTime.Today.Year.ToString().Substring(2,2);

                    //1.The first 4byte is a hex value of the expiration date of the license. It is YYDDD
                    uint uRetOptionKeyBuff = Convert.ToUInt32( retOptionKeyBuff.ToString().Substring( 0, 4 ), 16 );
                    string sExpDate = uRetOptionKeyBuff.ToString( "D" );
                    log.Write( TraceLevel.Info, " [validateLicense()] Eexpiration Date = " + sExpDate );

                    //2. Compare YYs(year of today and registration)
                    int iYear = Convert.ToInt32( sCurrentYear );
                    int iExpYear = Convert.ToInt32( sExpDate.Substring( sExpDate.Length-2, 2 ) );
                    // Years are compared as two-digit numbers, so a later expiry year passes
                    // without checking the day.
                    if ( iExpYear > iYear )
                    {
                        log.Write( TraceLevel.Info, " [validateLicense()] License Key Validation Passed! Expiration year" +     sExpDate.Substring(sExpDate.Length-2, 2) );
                        boRv = true;
                    } else if ( iExpYear < iYear ) {
                        log.Write( TraceLevel.Error, " [validateLicense()] License HAS expired! Expired year " + sExpDate.Substring(sExpDate.Length-2, 2) );
                        boRv = false;
                    } else { //If ExpYear == Year
                        //3. Compare iDay of Today and ExpDay
                        int iDayOfYear = Convert.ToInt32( sDayOfYear );
                        int iExpDay = Convert.ToInt32( sExpDate.Substring( 0, sExpDate.Length-2 ) );
                        log.Write( TraceLevel.Info, " [validateLicense()] iDayOfYear= " + iDayOfYear + " iExpDay= " + iExpDay );
                        // The check is inclusive, so the license still passes on its expiry day.
                        if ( (iExpDay > iDayOfYear ) || ( iExpDay == iDayOfYear ) )
                        {
                            log.Write( TraceLevel.Info, " [validateLicense()] License Key Validation Passed!" +
                                "Expiration Day = " + sExpDate.Substring(0, sExpDate.Length-2) );
                            boRv = true;
                        } else{
                            log.Write( TraceLevel.Error, " [validateLicense()] License HAS expired!" + "Expired Day = " + sExpDate.Substring(0, sExpDate.Length-2) );
                            boRv = false;
                        }
                    }
                }
            }     
            // boRv is still false when no key matched, because the expiry block was skipped.
            return boRv;
        }
    }
}
