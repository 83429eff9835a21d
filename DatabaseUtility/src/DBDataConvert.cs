/*
 * Reads single values out of a DataRow or an IDataReader, by column name or position, and converts
 * them to string, int, long or nullable forms. Each Get method starts from a default, tests the
 * cell for DBNull, and only then converts. The plain variants default to "" or 0, while the Null
 * variants default to null, so callers can tell a SQL NULL from an empty string or zero. The
 * remaining methods go the other way and turn .NET values into database parameter values or SQL
 * literal text.
 */
using System;
using System.Data;

namespace DatabaseUtility
{
    public static class DBDataConvert
    {
        /// <summary>
        /// 获取数据集字段值(字符形式获取)
        /// </summary>
        /// <param name="row">数据集DataRow</param>
        /// <param name="strFieldName">字段名</param>
        public static string GetRowField2String(DataRow row, string strFieldName)
        {
            // The default covers only a NULL cell; an unknown column name makes the DataRow
            // indexer throw before any check runs.
            string strValue = "";

            if (!(row[strFieldName] is System.DBNull))
            {
                // Convert.ToString depends on the current culture, so a double 3.5 comes back as
                // "3,5" under a culture that uses comma decimals.
                strValue = Convert.ToString(row[strFieldName]);
            }
            return strValue;
        }

        public static string GetRowField2StringNull(DataRow row, string strFieldName)
        {
            // Returning null rather than "" lets callers map a NULL column back to a null string.
            string strValue = null;

            if (!(row[strFieldName] is System.DBNull))
            {
                strValue = Convert.ToString(row[strFieldName]);
            }
            return strValue;
        }

        /// <summary>
        /// 获取数据集字段值(字符形式获取)
        /// </summary>
        /// <param name="row">数据集DataRow</param>
        /// <param name="iIndex">顺序编号</param>
        public static string GetRowField2String(DataRow row, int iIndex)
        {
            string strValue = "";

            // iIndex is zero-based; an index past the row's last column throws instead of falling
            // back to the default.
            if (!(row[iIndex] is System.DBNull))
            {
                strValue = Convert.ToString(row[iIndex]);
            }
            return strValue;
        }

        public static string GetRowField2StringNull(DataRow row, int iIndex)
        {
            string strValue = null;

            if (!(row[iIndex] is System.DBNull))
            {
                strValue = Convert.ToString(row[iIndex]);
            }
            return strValue;
        }

       
        /// <summary>
        /// 获取数据集字段值(整数形式获取)
        /// </summary>
        /// <param name="row">数据集DataRow</param>
        /// <param name="strFieldName">字段名</param>
        public static int GetRowField2Int(DataRow row, string strFieldName)
        {
            int iValue = 0;

            if (!(row[strFieldName] is System.DBNull))
            {
                // Convert.ToInt32 rounds fractional values to the nearest even integer, so 2.5
                // becomes 2 and 3.5 becomes 4; values beyond the int range throw
                // OverflowException.
                iValue = Convert.ToInt32(row[strFieldName]);
            }
            return iValue;
        }

        /// <summary>
        /// 获取数据集字段值(整数形式获取)
        /// </summary>
        /// <param name="row">数据集DataRow</param>
        /// <param name="strFieldName">字段名</param>
        public static Int64 GetRowField2Int64(DataRow row, string strFieldName)
        {
            Int64 iValue = 0;

            if (!(row[strFieldName] is System.DBNull))
            {
                // Convert.ToInt64 accepts larger values, so a cell holding 3000000000 converts
                // here, while GetRowField2Int throws OverflowException on it.
                iValue = Convert.ToInt64(row[strFieldName]);
            }
            return iValue;
        }
        public static int? GetRowField2IntNull(DataRow row, string strFieldName)
        {
            // A NULL cell yields null rather than 0, so a stored 0 and a missing value stay
            // distinct.
            int? iValue = null;

            if (!(row[strFieldName] is System.DBNull))
            {
                iValue = Convert.ToInt32(row[strFieldName]);
            }
            return iValue;
        }

        /// <summary>
        /// 获取数据集字段值(整数形式获取)
        /// </summary>
        /// <param name="row">数据集DataRow</param>
        /// <param name="iIndex">顺序编号</param>
        public static int GetRowField2Int(DataRow row, int iIndex)
        {
            int iValue = 0;
            if (!(row[iIndex] is System.DBNull))
            {
                iValue = Convert.ToInt32(row[iIndex]);
            }

            return iValue;
        }

        public static int? GetRowField2IntNull(DataRow row, int iIndex)
        {
            int? iValue = null;

            if (!(row[iIndex] is System.DBNull))
            {
                iValue = Convert.ToInt32(row[iIndex]);
            }

            return iValue;
        }

        /// <summary>
        /// 获取IDataReader字段值(字符形式获取)
        /// </summary>
        /// <param name="sdr">IDataReader</param>
        /// <param name="strFieldName">字段名</param>
        public static string GetFieldValue2String(IDataReader sdr, string strFieldName)
        {
            string strValue = "";
            // Unlike the other reader accessors, this one swallows any exception, so a missing
            // column name or a failed conversion yields "" instead of throwing.
            try
            {
                // The null test treats an indexer result of null the same as DBNull; both leave
                // the "" default.
                if (sdr[strFieldName] != null && !(sdr[strFieldName] is System.DBNull))
                {
                    strValue = Convert.ToString(sdr[strFieldName]);
                }
            }
            catch (Exception)
            {
            }


            return strValue;
        }

        public static string GetFieldValue2StringNull(IDataReader sdr, string strFieldName)
        {
            string strValue = null;

            if (!(sdr[strFieldName] is System.DBNull))
            {
                strValue = Convert.ToString(sdr[strFieldName]);
            }


            return strValue;
        }

        /// <summary>
        /// 获取IDataReader字段值(字符形式获取)
        /// </summary>
        /// <param name="sdr">IDataReader</param>
        /// <param name="iIndex">顺序编号</param>
        public static string GetFieldValue2String(IDataReader sdr, int iIndex)
        {
            string strValue = "";

            if (!(sdr[iIndex] is System.DBNull))
            {
                strValue = Convert.ToString(sdr[iIndex]);
            }


            return strValue;
        }

        public static string GetFieldValue2StringNull(IDataReader sdr, int iIndex)
        {
            string strValue = null;

            if (!(sdr[iIndex] is System.DBNull))
            {
                strValue = Convert.ToString(sdr[iIndex]);
            }


            return strValue;
        }

        /// <summary>
        /// 获取IDataReader字段值(整数形式获取)
        /// </summary>
        /// <param name="sdr">IDataReader</param>
        /// <param name="strFieldName">字段名</param>
        public static int GetFieldValue2Int(IDataReader sdr, string strFieldName)
        {
            int iValue = 0;

            if (!(sdr[strFieldName] is System.DBNull))
            {
                // Convert.ToInt32 takes the value as is, so both 3.0 and the text "42" convert.
                iValue = Convert.ToInt32(sdr[strFieldName]);
            }


            return iValue;
        }

        public static int? GetFieldValue2IntNull(IDataReader sdr, string strFieldName)
        {
            int? iValue = null;

            if (!(sdr[strFieldName] is System.DBNull))
            {
                // Text that is not a whole number, such as "7.5" or "abc", throws FormatException
                // rather than yielding null.
                iValue = Convert.ToInt32(sdr[strFieldName]);
            }


            return iValue;
        }

        /// <summary>
        /// 获取IDataReader字段值(整数形式获取)
        /// </summary>
        /// <param name="sdr">IDataReader</param>
        /// <param name="iIndex">顺序编号</param>
        public static int GetFieldValue2Int(IDataReader sdr, int iIndex)
        {
            int iValue = 0;

            if (!(sdr[iIndex] is System.DBNull))
            {
                iValue = Convert.ToInt32(sdr[iIndex]);
            }


            return iValue;
        }

        public static int? GetFieldValue2IntNull(IDataReader sdr, int iIndex)
        {
            int? iValue = null;

            if (!(sdr[iIndex] is System.DBNull))
            {
                iValue = Convert.ToInt32(sdr[iIndex]);
            }


            return iValue;
        }
        /// <summary>
        /// 对象转换为数据库存储值
        /// </summary>
        public static object ConvertToDBValue(object obj)
        {
            // An empty string is stored as DBNull, the same as null, so "" cannot be written
            // through this path; whitespace such as " " is kept.
            if (obj is string && String.IsNullOrEmpty((string)obj))
                return DBNull.Value;

            // Other values, including 0 and false, pass through unchanged.
            if (obj != null)
                return obj;
            else
                return DBNull.Value;
        }


        /// <summary>
        /// 日期型转换到数据库SQL对应项
        /// </summary>
        public static string StringToDBDateTime(string strDateTime)
        {

            // Builds a literal for splicing into SQL text: null or "" becomes the bare keyword
            // NULL, and anything else is wrapped in single quotes.
            if (String.IsNullOrEmpty(strDateTime)) return "NULL";

            // Doubling each single quote keeps the value inside one literal, e.g. a'b becomes
            // 'a''b'. The date format itself is not checked.
            return String.Format("'{0}'", strDateTime.Replace("'", "''"));

        }


        /// <summary>
        /// 数值型转换到数据库SQL对应项
        /// </summary>
        public static string StringToDBDecimal(string strValue)
        {
            if (string.IsNullOrEmpty(strValue)) return "NULL";
            
            // The number is emitted as quoted text, e.g. "12.5" becomes '12.5'. No numeric check
            // is made here.
            return String.Format("'{0}'", strValue.Replace("'", "''"));

        }

        public static string IntNullToDBValue(int? intNull)
        {
            // The output is unquoted: null gives NULL and 42 gives 42.
            if (intNull == null)
                return "NULL";
            else
                return intNull.ToString();
        }

        public static int? DBValueToIntNull(object dbValue)
        {
            // Both a C# null and DBNull.Value map to null. Anything else goes through
            // Convert.ToInt32, so a long 5 becomes 5, and a value beyond the int range throws
            // OverflowException.
            if (null == dbValue || DBNull.Value == dbValue)
                return null;
            else
                return Convert.ToInt32(dbValue);
        }

        
    }
}
