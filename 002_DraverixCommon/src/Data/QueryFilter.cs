/*
 * Represents one term of a search filter: a column, a comparison, one or two operands, bracket
 * counts and the logical operator that joins the term. FilterCondition.Get turns a user's search
 * text into terms. A plain member yields a single term. A member with a list filter is matched
 * against the list's rows and yields one Or term per matching value, wrapped in one pair of
 * brackets. Operands are held as objects and converted by ColumnType, so the Value1 and Value2
 * setters parse and their getters format. FilterConditionNew carries the same fields, with plain
 * string values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Draverix.SystemFrameworks.Exceptions;

namespace Draverix.Common.Data
{
    [Serializable]
    public class FilterConditionNew
    {
        public string ColumnName;
        public string ColumnCaption;
        public DataType ColumnType;
        public ConditionType ConditionType;
        public string Value1;
        public string Value2;
        public int LeftBracketCount = 0; // (
        public int RightBracketCount = 0; // )
        public LogicalOperator LogicalOperator = LogicalOperator.And;
    }

    [Serializable]
    public class FilterCondition : ICloneable
    {
        public string ColumnName;
        public string ColumnCaption;

        public DataType ColumnType;
        object obj1;
        object obj2;
        public ConditionType ConditionType;
        public int LeftBracketCount = 0; // (
        public int RightBracketCount = 0; // )

        public LogicalOperator LogicalOperator = LogicalOperator.And;

        /// <summary>
        /// Example: a list member whose rows match the values "3" and "7" gives two Or terms. The
        /// first gains one left bracket and the last one right bracket; with a single match, both
        /// brackets land on the same term.
        /// </summary>
        public static FilterCondition[] Get(QueryMemberDefinition member, string searchValue)
        {
            if
                (
                member.FilterDefinition == null
                || FilterDefinitionType.List != member.FilterDefinition.FilterDefinitionType
                )
                return new FilterCondition[] { new FilterCondition(member, searchValue) };

            // When no list row matches, this yields the list's InvalidEntry key, so the filter
            // still gets one term rather than none.
            string[] listDefinitionValues = GetListDefinitionValues(member.FilterDefinition.ListDefinition, searchValue);
            FilterCondition[] res = new FilterCondition[listDefinitionValues.Length];

            for (int i = 0; i < listDefinitionValues.Length; i++)
            {
                res[i] = new FilterCondition(member, listDefinitionValues[i], LogicalOperator.Or);
            }

            if (res.Length > 0)
            {
                res[0].LeftBracketCount++;
                res[res.Length - 1].RightBracketCount++;
            }

            return res;

        }
        

        public FilterCondition()
        {
        }
        
        public FilterCondition(QueryMemberDefinition member, string searchValue)
            : this(member, searchValue, LogicalOperator.And)
        {
        }

        public FilterCondition(QueryMemberDefinition member, string searchValue, LogicalOperator logicalOperator)
        {
            this.ColumnCaption = member.ColumnCaption;
            this.ColumnName = member.ColumnName;
            this.ColumnType = member.ColumnType;

            // Dates compare for equality, with the operand stored as the Ticks count in text.
            // Value1's setter has no DateTime branch, so the operand stays a string.
            if (ColumnType == DataType.DateTime)
            {
                try
                {
                    DateTime dt = DateTime.Parse(searchValue);
                    Value1 = dt.Ticks.ToString();
                    this.ConditionType = ConditionType.Equal;
                }
                catch (Exception ex)
                {
                    throw new BaseApplicationException("Data nu este corect scrisa.", ex);
                }
            }
            else
                if (ColumnType == DataType.BigInt
                   || ColumnType == DataType.Decimal
                   || ColumnType == DataType.Double
                   || ColumnType == DataType.Int
                   || ColumnType == DataType.Single
                   || ColumnType == DataType.SmallInt
                   || ColumnType == DataType.TinyInt
                   )
                {
                    // Numeric columns match exactly. Value1's setter parses Decimal, Double and
                    // Single here, so bad input throws BaseApplicationException; Int and the other
                    // integer types keep the raw text.
                    this.ConditionType = ConditionType.Equal;
                    Value1 = searchValue;
                }
                else
                {
                    // Every other type, text included, matches by prefix.
                    this.ConditionType = ConditionType.StartsWith;
                    Value1 = searchValue;
                }
            this.LogicalOperator = logicalOperator;
        }

        /// <summary>
        /// Stores the operand as given, skipping the parsing that Value1 does.
        /// </summary>
        public object Object1
        {
            get { return obj1; }
            set
            {
                obj1 = value;
            }
        }
        /// <summary>
        /// Both accessors convert according to ColumnType, so ColumnType must be set before Value1
        /// is assigned; the constructor sets it first.
        /// </summary>
        public string Value1
        {
            get { return GetStringFromObject(obj1); }
            set
            {
                obj1 = (GetObjectFromString(value));
            }
        }

        public object Object2
        {
            get { return obj2; }
            set
            {
                obj2 = value;
            }
        }
        public string Value2
        {
            get { return GetStringFromObject(obj2); }
            set
            {
                obj2 = (GetObjectFromString(value));
            }
        }

        /// <summary>
        /// Decimal, Double, Single and Int operands are formatted with ToString. Every other type
        /// is cast to string, which holds for values that came through GetObjectFromString; an
        /// operand of another type set through Object1 makes the cast throw.
        /// </summary>
        string GetStringFromObject(object obj)
        {
            Debug.Assert(ColumnType != DataType.None, "Invalid data type");

            // A missing operand reads as an empty string.
            if (obj == null)
                return string.Empty;

            if (ColumnType == DataType.Decimal
                || ColumnType == DataType.Double
                || ColumnType == DataType.Single
                || ColumnType == DataType.Int
                )
                return obj.ToString();
            return (string)obj;

        }

        object GetObjectFromString(string str)
        {
            Debug.Assert(ColumnType != DataType.None, "Invalid data type");
            // Null and empty both become the empty string and skip parsing, so an empty operand
            // never fails.
            if (str == null)
                str = string.Empty;

            if (str == string.Empty)
                return str;

            try
            {
                // Only Decimal, Double and Single are converted. For example, a Decimal search of
                // 1 followed by 29 zeros exceeds decimal's range and gets the overflow message,
                // while "abc" gets the type-mismatch one.
                if (ColumnType == DataType.Decimal)
                {
                    return decimal.Parse(str);
                }
                if (ColumnType == DataType.Double)
                {
                    return Double.Parse(str);
                }
                if (ColumnType == DataType.Single)
                {
                    return Single.Parse(str);
                }
            }
            catch (System.FormatException ex)
            {
                throw new BaseApplicationException("Valoare gresita pentru filtrare. Nu corespunde cu tipul coloanei " + this.ColumnCaption, ex);
            }
            catch (System.OverflowException ex)
            {
                throw new BaseApplicationException("Valoare prea mare pentru filtrarea dupa coloana " + this.ColumnCaption, ex);
            }

            return str;
        }
        #region ICloneable Members

        /// <summary>
        /// Copies the raw operands, so nothing is reparsed; operands that implement ICloneable are
        /// cloned, and all others are shared with the copy.
        /// </summary>
        public object Clone()
        {
            FilterCondition newFilterCondition = new FilterCondition();
            newFilterCondition.LeftBracketCount = LeftBracketCount;
            newFilterCondition.RightBracketCount = RightBracketCount;
            newFilterCondition.LogicalOperator = this.LogicalOperator;
            newFilterCondition.ColumnCaption = ColumnCaption;
            newFilterCondition.ColumnName = ColumnName;
            newFilterCondition.ColumnType = ColumnType;
            newFilterCondition.ConditionType = this.ConditionType;

            if (!(obj1 is ICloneable))
                newFilterCondition.obj1 = obj1;
            else
                newFilterCondition.obj1 = ((ICloneable)obj1).Clone();


            if (!(obj2 is ICloneable))
                newFilterCondition.obj2 = obj2;
            else
                newFilterCondition.obj2 = ((ICloneable)obj2).Clone();
            

            return newFilterCondition;
        }

        #endregion
        /// <summary>
        /// Trims the search text and ignores case; a row matches when its display or value text
        /// starts with the search text, and its value text is kept. For example, " ab" matches a
        /// row shown as "Abc" with value "5", yielding "5". An empty search matches every row, and
        /// searchedValue must not be null.
        /// </summary>
        private static string[] GetListDefinitionValues(ListDefinition listDefinition, string searchedValue)
        {
            ArrayList matchingValues = new ArrayList();

            searchedValue = searchedValue.Trim().ToLower();
            foreach (DataRow row in listDefinition.ListValues.Rows)
            {
                if (row[ListDefinition.DisplayMember].ToString().ToLower().StartsWith(searchedValue)
                    || row[ListDefinition.ValueMember].ToString().ToLower().StartsWith(searchedValue))
                    matchingValues.Add(row[ListDefinition.ValueMember].ToString());
            }
            if (matchingValues.Count > 0)
            {
                string[] ret = new string[matchingValues.Count];
                matchingValues.CopyTo(ret);
                return ret;
            }
            else
                return new string[] { ListDefinition.InvalidEntry.Key.ToString() };
        }
    }
}
