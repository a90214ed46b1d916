/*
 * Checks request data held in a DataSet against a table of rules, and supplies the single-value
 * format checks that those rules use. InitCheckRuleDataTable builds the rule schema (Type, Name,
 * Parameter, AllowEmpty). Check walks the rules in order, finds either the name/value row in the
 * "Basic" table or a whole table named after the rule, and hands values to TextCheck or Date.
 * TextCheck in turn dispatches to the public checkers such as Length, Decimal or Mobile. Check
 * stops with false at the first rule that fails, and any exception during checking is logged and
 * also gives false.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace DalteZo.Service.Method
{
    public class Data
    {
        /// <summary>
        /// 数据参数检查
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Rule"></param>
        /// <returns></returns>
        public static bool Check(DataSet Data, DataTable Rule)
        {
            try
            {
                for (int i = 0; i < Rule.Rows.Count; i++)
                {
                    // The cast needs the column to hold a byte, as InitCheckRuleDataTable
                    // declares; any other type throws InvalidCastException, which the catch turns
                    // into false.
                    byte Type = (byte)Rule.Rows[i]["Type"];
                    // Parameter is split on commas: for example "102,1,11" on a type 1 rule means
                    // TextCheck code 102 (Numbers) with lengths 1 to 11.
                    string[] Parameter = Rule.Rows[i]["Parameter"].ToString().Split(',');
                    DataRow[] row = null;
                    // row stays null when there is no Basic table or it has no rows; otherwise it
                    // holds every Basic row whose Name equals the rule's Name.
                    if (Data.Tables.Contains("Basic") && Data.Tables["Basic"].Rows.Count > 0)
                        row = Data.Tables["Basic"].Select("Name='" + Rule.Rows[i]["Name"].ToString() + "'");
                    // Because Type is a byte, only 0 fails this range test, and a rule of type 0
                    // rejects the data.
                    if (Type >= 1 && Type <= 255)
                    {
                        // Types 1 to 200 each check one value from the Basic table; among the
                        // higher types only 201 is handled, and it can check a whole table.
                        if (Type >= 1 && Type <= 200)
                        {
                            // The name must match exactly one Basic row, so a missing name or a
                            // duplicated name both fail.
                            if (!Data.Tables.Contains("Basic") || row == null || row.Length != 1)
                                return false;
                            switch (Type)
                            {
                                case 1:
                                    // An empty value passes only when AllowEmpty is set; a
                                    // non-empty value goes to TextCheck, where Parameter[0] picks
                                    // the checker and Parameter[1] and [2] give its bounds.
                                    if (string.IsNullOrEmpty(row[0]["Value"].ToString()))
                                    {
                                        if (!(bool)Rule.Rows[i]["AllowEmpty"])
                                            return false;
                                    }
                                    else if (!TextCheck(row[0]["Value"].ToString(), Parameter))
                                    {
                                        return false;
                                    }
                                    break;
                                case 2:
                                case 3:
                                case 5:
                                case 6:
                                    // For types 2, 3, 5 and 6 only presence is checked: the row
                                    // must exist, and the value must be non-empty unless
                                    // AllowEmpty; its content is never examined.
                                    if (!(bool)Rule.Rows[i]["AllowEmpty"] && string.IsNullOrEmpty(row[0]["Value"].ToString()))
                                        return false;
                                    break;
                                case 4:
                                    if (string.IsNullOrEmpty(row[0]["Value"].ToString()))
                                    {
                                        if (!(bool)Rule.Rows[i]["AllowEmpty"])
                                            return false;
                                    }
                                    else if (!Date(row[0]["Value"].ToString(), Convert.ToDateTime(Parameter[0]), Convert.ToDateTime(Parameter[1])))
                                    {
                                        return false;
                                    }
                                    break;
                                default:
                                    return false;
                            }
                        }
                        else
                        {
                            // Tells whether the DataSet has a table named after the rule; it is
                            // used only when the 201 rule checks a whole table.
                            bool Contains = Data.Tables.Contains(Rule.Rows[i]["Name"].ToString());
                            if (Type == 201)
                            {
                                // Parameter[3] must parse as a byte, so a 201 rule needs at least
                                // four comma-separated parts; any non-zero value checks a single
                                // Basic value, and 0 checks a whole table.
                                if (Convert.ToBoolean(Convert.ToByte(Parameter[3])))
                                {
                                    if (row == null || row.Length != 1)
                                        return false;
                                    if (string.IsNullOrEmpty(row[0]["Value"].ToString()))
                                    {
                                        if (!(bool)Rule.Rows[i]["AllowEmpty"])
                                            return false;
                                    }
                                }
                                else
                                {
                                    if (!Contains)
                                        return false;
                                    // The named table must exist, and an empty table passes only
                                    // when AllowEmpty is set.
                                    if (!(bool)Rule.Rows[i]["AllowEmpty"] && Data.Tables[Rule.Rows[i]["Name"].ToString()].Rows.Count == 0)
                                        return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                return false;
            }
        }

        /// <summary>
        /// 初始化数据参数检查规则表
        /// </summary>
        /// <returns></returns>
        public static DataTable InitCheckRuleDataTable()
        {
            // Column names and types match what Check reads; each rule row must set AllowEmpty,
            // because casting DBNull to bool throws inside Check.
            DataTable Rule = new DataTable
            {
                Columns =
                {
                    {"Type", typeof(byte) },
                    { "Name", typeof(string) },
                    { "Parameter", typeof(string) },
                    { "AllowEmpty", typeof(bool) }
                }
            };
            return Rule;
        }

        /// <summary>
        /// 文本参数检查
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="Parameter"></param>
        /// <returns></returns>
        private static bool TextCheck(string Text, string[] Parameter)
        {
            try
            {
                // Parameter[0] selects the checker; for the bounded checkers Parameter[1] is the
                // minimum and Parameter[2] the maximum.
                switch (Convert.ToInt32(Parameter[0]))
                {
                    // Codes 0, 107 and 200 all use the same AllKey character check.
                    case 0:
                    case 107:
                    case 200:
                        return AllKey(Text, Convert.ToInt32(Parameter[1]), Convert.ToInt32(Parameter[2]));
                    // Codes 10 to 19 call Decimal with (code − 10) decimal places, so "12,0,100"
                    // accepts "99.25" but rejects "99.255".
                    case 10:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 0);
                    case 11:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 1);
                    case 12:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 2);
                    case 13:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 3);
                    case 14:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 4);
                    case 15:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 5);
                    case 16:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 6);
                    case 17:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 7);
                    case 18:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 8);
                    case 19:
                        return Decimal(Text, Convert.ToDecimal(Parameter[1]), Convert.ToDecimal(Parameter[2]), 9);
                    case 100:
                        return Length(Text, Convert.ToInt32(Parameter[1]), Convert.ToInt32(Parameter[2]));
                    case 101:
                        return Chinese(Text, Convert.ToInt32(Parameter[1]), Convert.ToInt32(Parameter[2]));
                    case 102:
                        return Numbers(Text, Convert.ToInt32(Parameter[1]), Convert.ToInt32(Parameter[2]));
                    case 103:
                        return Letters(Text, Convert.ToInt32(Parameter[1]), Convert.ToInt32(Parameter[2]));
                    case 104:
                        return ULetters(Text, Convert.ToInt32(Parameter[1]), Convert.ToInt32(Parameter[2]));
                    case 105:
                        return LLetters(Text, Convert.ToInt32(Parameter[1]), Convert.ToInt32(Parameter[2]));
                    case 106:
                        return NumberLetters(Text, Convert.ToInt32(Parameter[1]), Convert.ToInt32(Parameter[2]));
                    case 149:
                        return Hex(Text, Convert.ToInt32(Parameter[1]), Convert.ToInt32(Parameter[2]));
                    // Code 201 checks a date through TextCheck, using Parameter[1] and [2] as the
                    // date bounds.
                    case 201:
                        return Date(Text, Convert.ToDateTime(Parameter[1]), Convert.ToDateTime(Parameter[2]));
                    // Codes 202 to 206 are fixed patterns and ignore any bounds in Parameter.
                    case 202:
                        return IdCard(Text);
                    case 203:
                        return Mobile(Text);
                    case 204:
                        return Tel(Text);
                    case 205:
                        return Email(Text);
                    case 206:
                        return USCC(Text);
                    // Any code not listed fails the value.
                    default:
                        return false;
                }
            }
            catch (Exception Exception)
            {
                Other.OutputException(Exception);
                return false;
            }
        }

        /// <summary>
        /// 检查Text长度
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static bool Length(string Text, int MinLength, int MaxLength)
        {
            // Both bounds are inclusive: with 2 and 4, "abc" passes and "abcde" fails. Empty text
            // fails even when MinLength is 0, and reversed bounds always fail.
            if (!string.IsNullOrEmpty(Text) && MaxLength >= MinLength)
            {
                if (Text.Length >= MinLength && Text.Length <= MaxLength) return true;
            }
            return false;
        }

        /// <summary>
        /// 检查Text是否全部为汉字，且在MinLength、MaxLength之内
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static bool Chinese(string Text, int MinLength, int MaxLength)
        {
            // The character range runs from U+4E00 to U+9FA5, and each such character counts as
            // one unit of Text.Length.
            if (!string.IsNullOrEmpty(Text) && MaxLength >= MinLength && (new Regex(@"^[一-龥]*$")).IsMatch(Text) &&
                Text.Length >= MinLength && Text.Length <= MaxLength)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否全部为数字（0-9），且在MinLength、MaxLength之内
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static bool Numbers(string Text, int MinLength, int MaxLength)
        {
            // The pattern's * would accept an empty string, but the IsNullOrEmpty guard has
            // already rejected it, so the length bounds decide. The letter, digit and hex checkers
            // below follow this same scheme.
            if (!string.IsNullOrEmpty(Text) && MaxLength >= MinLength && (new Regex(@"^[0-9]*$")).IsMatch(Text) &&
                Text.Length >= MinLength && Text.Length <= MaxLength)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否为全部为字母（A-Za-z），且在MinLength、MaxLength之内
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static bool Letters(string Text, int MinLength, int MaxLength)
        {
            if (!string.IsNullOrEmpty(Text) && MaxLength >= MinLength && (new Regex(@"^[A-Za-z]*$")).IsMatch(Text) &&
                Text.Length >= MinLength && Text.Length <= MaxLength)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否为全部为大写字母（A-Z），且在MinLength、MaxLength之内
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static bool ULetters(string Text, int MinLength, int MaxLength)
        {
            if (!string.IsNullOrEmpty(Text) && MaxLength >= MinLength && (new Regex(@"^[A-Z]*$")).IsMatch(Text) &&
                Text.Length >= MinLength && Text.Length <= MaxLength)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否为全部为小写字母（a-z），且在MinLength、MaxLength之内
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static bool LLetters(string Text, int MinLength, int MaxLength)
        {
            if (!string.IsNullOrEmpty(Text) && MaxLength >= MinLength && (new Regex(@"^[a-z]*$")).IsMatch(Text) &&
                Text.Length >= MinLength && Text.Length <= MaxLength)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否为数字与字母的组合（A-Za-z0-9），且在MinLength、MaxLength之内
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static bool NumberLetters(string Text, int MinLength, int MaxLength)
        {
            if (!string.IsNullOrEmpty(Text) && MaxLength >= MinLength && (new Regex(@"^[A-Za-z0-9]*$")).IsMatch(Text) &&
                Text.Length >= MinLength && Text.Length <= MaxLength)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否全部ASCII可打印字符，且在MinLength、MaxLength之内
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static bool AllKey(string Text, int MinLength, int MaxLength)
        {
            // Only the characters listed in the class are accepted, space among them; a tab, line
            // break or any character outside the list fails the whole text.
            if (!string.IsNullOrEmpty(Text) && MaxLength >= MinLength && (new Regex(@"^[a-z_A-Z0-9-\.!@#\$%\\\^&\*\)\(\+=\{\}\[\]\/"
                                                                                    + @""",'<>~\·`\?:;| ]*$").IsMatch(Text)) &&
                Text.Length >= MinLength && Text.Length <= MaxLength)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否为16进制字符串，且在MinLength、MaxLength之内
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinLength"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static bool Hex(string Text, int MinLength, int MaxLength)
        {
            // Only uppercase A to F are allowed, so "1A" passes and "1a" fails.
            if (!string.IsNullOrEmpty(Text) && MaxLength >= MinLength && (new Regex(@"^[A-F0-9]*$")).IsMatch(Text) &&
                Text.Length >= MinLength && Text.Length <= MaxLength)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否为数字字符串，小数位不超过DecimalLength，且在MinValue、MaxValue之内
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MaxValue"></param>
        /// <param name="MinValue"></param>
        /// <param name="DecimalLength"></param>
        /// <returns></returns>
        public static bool Decimal(string Text, decimal MinValue, decimal MaxValue, byte DecimalLength)
        {
            // The pattern allows an optional minus sign, then digits, then optionally a dot with
            // at most DecimalLength digits. With 2 places, "-3.14" and "3." match, while "3.141",
            // "+3" and ".5" do not. A value that matches is then compared with both bounds,
            // inclusive.
            if (!string.IsNullOrEmpty(Text) && MaxValue >= MinValue && DecimalLength <= 9 &&
                (new Regex(@"^(\-|)(([0-9]+\d*)|([0-9]+\d*\.\d{0,"
                           + DecimalLength + @"}))$")).IsMatch(Text) && Convert.ToDecimal(Text) >= MinValue &&
                Convert.ToDecimal(Text) <= MaxValue)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否为年月日（0000-00-00）格式的日期，且在MaxDate与MinDate之间
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="MinDate"></param>
        /// <param name="MaxDate"></param>
        /// <returns></returns>
        public static bool Date(string Text, DateTime MinDate, DateTime MaxDate)
        {
            // The pattern limits years to 1900–2099 and accepts 02-29 in any year; TryParse then
            // rejects impossible dates, so "2024-02-29" passes and "2023-02-29" fails. The bounds
            // are inclusive, and a parsed date has no time part.
            if (!string.IsNullOrEmpty(Text) &&
                (new Regex(@"^(19[0-9]{2}|20[0-9]{2})-((0[1-9]|1[0-2])-(0[1-9]|1[0-9]|2[0-8])|(0[13-9]|1[0-2])-(29|"
                           + @"30)|(0[13578]|1[02])-31|(02-29))$").IsMatch(Text)) &&
                DateTime.TryParse(Text, out DateTime CurrentDate) && CurrentDate.CompareTo(MinDate) >= 0 && CurrentDate.CompareTo(MaxDate) <= 0)
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否符合身份证规则
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static bool IdCard(string Text)
        {
            // Matches 18 characters: a non-zero digit and five more digits, a four-digit year
            // starting 1–9, month 01–12, day 01–31, three digits, and a final digit or uppercase
            // X. Only this shape is tested, and a lowercase x fails.
            if (!string.IsNullOrEmpty(Text) && (new Regex(@"^[1-9]\d{5}[1-9]\d{3}((0[1-9])|(1[0-2]))((0[1-9])|([12]\d)|3[0-1])\d{3}([0-9]|X)$")).IsMatch(Text))
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否符合手机号码规则
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static bool Mobile(string Text)
        {
            // Requires exactly 11 digits: a 1, then one of the listed two-digit prefixes such as
            // 38 or 66, then eight more digits.
            if (!string.IsNullOrEmpty(Text) && (new Regex(@"^1([358][0-9]|4[579]|66|7[0135678]|9[89])[0-9]{8}$")).IsMatch(Text))
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否符合固定电话号码规则
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static bool Tel(string Text)
        {
            // A 0, two or three digits, then seven or eight digits, with no separators, so 10 to
            // 12 digits in all; a hyphen makes it fail.
            if (!string.IsNullOrEmpty(Text) && (new Regex(@"^((0\d{2,3}\d{7,8}))$")).IsMatch(Text))
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否符合电子邮箱规则
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static bool Email(string Text)
        {
            if (!string.IsNullOrEmpty(Text) && (new Regex(@"^\w[-\w.+]*@([A-Za-z0-9][-A-Za-z0-9]+\.)+[A-Za-z]{2,14}$")).IsMatch(Text))
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否符合统一社会信用代码规范
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static bool USCC(string Text)
        {
            // Requires 18 characters: two from the set that excludes I, O, S, V and Z, six digits,
            // then ten more from the same set.
            if (!string.IsNullOrEmpty(Text) && (new Regex(@"^[0-9A-HJ-NPQRTUWXY]{2}\d{6}[0-9A-HJ-NPQRTUWXY]{10}$")).IsMatch(Text))
                return true;
            return false;
        }

        /// <summary>
        /// 检查Text是否符合自定义表达式规则
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="RegexRule"></param>
        /// <returns></returns>
        public static bool CustomRule(string Text, string RegexRule)
        {
            // The pattern is used as given, so it matches anywhere in Text unless it has its own ^
            // and $; an invalid pattern throws here, because this method has no catch.
            if (!string.IsNullOrEmpty(Text) && (new Regex(RegexRule)).IsMatch(Text))
                return true;
            return false;
        }
    }
}
