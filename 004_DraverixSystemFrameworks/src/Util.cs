using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Xml;
using System.Configuration;
using System.Text;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;


using Draverix.SystemFrameworks.Web.Util;

namespace Draverix.SystemFrameworks
{
	/// <summary>
	/// Summary description for Util.
	/// </summary>
	public class Util 
	{
		private Util() {}

        /// <summary>
        /// Reads an element from the configuration file
        /// </summary>
        /// <param name="node">the node to read from (must be of type
        /// ClientSetting)</param>
        /// <param name="attributeName">the attribute to read, e.g.
        /// "Enabled"</param>
        /// <param name="defaultValue">the default value if the attribute or
        /// element does not exist, or if any kind of exception occurs during reading.</param>
        /// <returns>the value of the attribute in the node</returns>
        public static string ReadSetting(XmlNode node, string attributeName, string defaultValue)
        {
            try
            {
                XmlAttribute xma = node.Attributes[attributeName];
                return xma == null ? defaultValue : xma.Value;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads an element from the configuration file
        /// </summary>
        /// <param name="node">the node to read from (must be of type
        /// ClientSetting)</param>
        /// <param name="attributeName">the attribute to read, e.g.
        /// "Enabled"</param>
        /// <param name="defaultValue">the default value if the attribute or
        /// element does not exist, or if any kind of exception occurs during reading.</param>
        /// <returns>the value of the attribute in the node</returns>
        public static bool ReadSetting(XmlNode node, string attributeName, bool defaultValue)
        {
            try
            {
                XmlAttribute xma = node.Attributes[attributeName];
                if (xma == null || xma.Value == null)
                {
                    return defaultValue;
                }
                else
                {
                    // Only "ON" and "OFF", in any case, are recognised; anything else, such as
                    // "true", yields the default.
                    switch (xma.Value.ToUpper())
                    {
                        case "ON" :
                            return true;
                        case "OFF" :
                            return false;
                        default :
                            return defaultValue;
                    }
                }
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads an element from the configuration file
        /// </summary>
        /// <param name="node">the node to read from (must be of type
        /// ClientSetting)</param>
        /// <param name="attributeName">the attribute to read, e.g.
        /// "Enabled"</param>
        /// <param name="defaultValue">the default value if the attribute or
        /// element does not exist, or if any kind of exception occurs during reading.</param>
        /// <returns>the value of the attribute in the node</returns>
        public static int ReadSetting(XmlNode node, string attributeName, int defaultValue)
        {
            try
            {
                XmlAttribute xma = node.Attributes[attributeName];
                // A value that does not parse as an integer is caught below and yields the
                // default.
                return xma == null ? defaultValue : Int32.Parse(xma.Value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads an element from the configuration file
        /// </summary>
        /// <param name="node">the node to read from (must be of type
        /// ClientSetting)</param>
        /// <param name="attributeName">the attribute to read, e.g.
        /// "Enabled"</param>
        /// <param name="defaultValue">the default value if the attribute or
        /// element does not exist, or if any kind of exception occurs during reading.</param>
        /// <returns>the value of the attribute in the node</returns>
        public static TraceLevel ReadSetting(XmlNode node, string attributeName,
            TraceLevel defaultValue)
        {
            try
            {
                XmlAttribute xma = node.Attributes[attributeName];
                // The attribute holds the numeric TraceLevel value, for example "3", not the name;
                // an out-of-range number is cast without a check.
                return xma == null ? defaultValue : (TraceLevel)Int32.Parse(xma.Value);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static string DateTimeToString(DateTime dateTime)
        {
            // Produces day/month/year without zero padding, e.g. 5 March 2007 gives "5/3/2007";
            // StringToDateTime reads this format back.
            return dateTime.Day + "/" + dateTime.Month + "/" + dateTime.Year;

        }

        /// <summary>
        /// Method to read all the configuration values at application level
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string ReadConfigValue(string name, string defaultValue)
        {
            string retValue = System.Configuration.ConfigurationSettings.AppSettings[name];

            // An empty setting is treated the same as a missing one and yields the default.
            if (retValue != null && retValue.Length > 0)
            {
                return retValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// converts a string formated +dd/MM/yyyy to datatime
        /// </summary>
        /// <param name="sDateTime">string formated +dd/MM/yyyy</param>
        /// <returns></returns>
        public static DateTime StringToDateTime(string sDateTime)
        {
            DateTime dateTime;
            try
            {
                // Expects day/month/year; any parse or range failure, including too few parts, is
                // rethrown as ApplicationException with the input text.
                string[] dateParts = sDateTime.Split('/');
                int day = Int32.Parse(dateParts[0]);
                int month = Int32.Parse(dateParts[1]);
                int year = Int32.Parse(dateParts[2]);

                dateTime = new DateTime(year, month, day);
            }
            catch(Exception)
            {
                throw new ApplicationException("Invalid date format: '" + sDateTime + "'");
            }

            return dateTime;
        }


        /// <summary>
        /// Converts from a number to a string.
        /// Example: from 1 it returns A and from 30 it returns AE
        /// </summary>
        /// <param name="noToConv">the number to convert</param>
        /// <returns>corresponding string</returns>
        public static String ExcelGetCapCharsFromNumber(int noToConv)
        {
            // Zero and negative numbers have no column letters, so null is returned.
            if (noToConv <= 0)
                return null;

            byte[] serial = new byte[100];
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            int index = 0;

            // Bijective base 26: decrementing first maps 1..26 to A..Z with no zero digit.
            // Example: 30 gives 29 % 26 = 3 (D), then 29 / 26 = 1 gives 0 (A), read right to left
            // as "AD".
            while (true)
            {
                noToConv--;
                int remainder = noToConv % 26;
                // Letters are written from the end of the buffer backwards, so the used tail is
                // already in left-to-right order.
                serial[99 - index++] = byte.Parse((remainder+65).ToString());
                //Transform 0-25 in 65-90
                noToConv = noToConv / 26;
                if (noToConv == 0)
                {
                    break;
                }
            }

            

            return asciiEncoding.GetString(serial, 100 - index, index);
        }


        /// <summary>
        /// Revert from the excel cell id (hude A-Z) to the corresponding number
        /// e.g. D = 4
        /// </summary>
        /// <param name="chars">The cell identifier</param>
        /// <returns>the corresponding number</returns>
        public static int ExcelGetNumberFromChars(String chars)
        {
            // The length check comes before Trim, so a blank-only string is not caught here and
            // yields 0.
            if (chars.Length == 0)
                return -1;

            chars = chars.ToUpper().Trim();

            byte[] serial;
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            serial = asciiEncoding.GetBytes(chars);

            int retValue = 0;

            for(int i = 0; i < serial.Length; i++)
            {
                //serial[serial.Length - i - 1] parseaza pe rand de la dreapta la stanga
                //apoi 64 transforma din A-Z in 1-26
                int remainder = serial[serial.Length - i - 1] - 64;  

                // Each letter is weighted by 26 to the power of its position from the right.
                // Example: "AD" gives 4 * 1 + 1 * 26 = 30.
                retValue += remainder * (int)Math.Pow(26, i);
            }


            return retValue;
        }


        /// <summary>
        /// Excel file cell reading provides excel ranges. We need to convert to number
        /// </summary>
        /// <param name="range">the range to convert</param>
        /// <param name="rowTop">output for the top row of the given range</param>
        /// <param name="cellLeft">output for the left cell of the given range</param>
        /// <param name="rowBottom">output for the bottom row of the given range</param>
        /// <param name="cellRight">output for the right cell of the given range</param>
        /// <returns>is the conversion is succesfull</returns>
        /// <exception>the function assumed that its inputs are correct ranges, exception is thrown otherwise</exception>
        public static bool ExcelConvertRangeToNumbers(String range, out int rowTop, out int cellLeft, out int rowBottom,
            out int cellRight)
        {
            String[] phaseOne = range.Split(':');
            if (phaseOne.Length <= 0 || phaseOne.Length > 2)
            {
                throw new ApplicationException("Util : ExcelConvertRangeToNumbers : Incorrect range");
            }

            // Each end must be absolute, as "$AD$12"; splitting on '$' gives an empty first part,
            // the column and the row.
            String[] phaseOneLeft = phaseOne[0].Split('$');
            if (phaseOneLeft.Length != 3)
            {
                throw new ApplicationException("Util : ExcelConvertRangeToNumbers : Incorrect range");
            }

            cellLeft = ExcelGetNumberFromChars(phaseOneLeft[1]);
            rowTop = Int32.Parse(phaseOneLeft[2]);

            // A single cell yields a range whose two corners are the same cell.
            if (phaseOne.Length == 1)
            {
                rowBottom = rowTop;
                cellRight = cellLeft;
                return true;
            }

            String[] phaseOneRight = phaseOne[1].Split('$');
            if (phaseOneRight.Length != 3)
            {
                throw new ApplicationException("Util : ExcelConvertRangeToNumbers : Incorrect range");
            }

            cellRight = ExcelGetNumberFromChars(phaseOneRight[1]);
            rowBottom = Int32.Parse(phaseOneRight[2]);

            return true;
        }

        static public String GetStackTrace()
        {
            if (ApplicationConfiguration.AppSettings.SaveStackTrace)
            {
                return System.Environment.StackTrace;
            }
            else
            {
                // Returned in place of a trace so the caller sees how to enable it.
                return "put <add key='SaveStackTrace' value='true' /> in appSettings";
            }
        }
    }
}
