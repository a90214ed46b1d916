using System;
using System.Data;
using Newtonsoft.Json;
using Xunit;

namespace DalteZo.Service.Method.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Basic holds name/value pairs, with Note empty and Birthday on a leap day; Items is a
        /// one-row table and Empty a table with no rows.
        /// </summary>
        private const string Request = @"{""Basic"":[{""Name"":""UserName"",""Value"":""abc123""},{""Name"":""Mobile"",""Value"":""13812345678""},
            {""Name"":""Birthday"",""Value"":""2000-02-29""},{""Name"":""Note"",""Value"":""""}],""Items"":[{""Id"":1}],""Empty"":[]}";

        /// <summary>
        /// Rows are added by position, so each rule is Type, Name, Parameter, AllowEmpty in that
        /// order.
        /// </summary>
        private static bool Check(string Json, params object[][] Rules)
        {
            DataTable Rule = Data.InitCheckRuleDataTable();
            foreach (object[] Row in Rules)
                Rule.Rows.Add(Row);
            return Data.Check(JsonConvert.DeserializeObject<DataSet>(Json), Rule);
        }

        private static bool Check(byte Type, string Name, string Parameter, bool AllowEmpty)
        {
            return Check(Request, new object[] { Type, Name, Parameter, AllowEmpty });
        }

        [Fact]
        public void CheckPassesARequestThatMeetsEveryRule()
        {
            // The empty Note passes here only because AllowEmpty is true; the same rule with false
            // is refused below.
            Assert.True(Check(Request,
                new object[] { (byte)1, "UserName", "106,3,20", false },
                new object[] { (byte)1, "Mobile", "203", false },
                new object[] { (byte)1, "Note", "106,3,20", true },
                new object[] { (byte)2, "Note", "", true },
                new object[] { (byte)4, "Birthday", "1990-01-01,2010-12-31", false },
                new object[] { (byte)201, "UserName", "0,0,0,1", false },
                new object[] { (byte)201, "Items", "0,0,0,0", false },
                new object[] { (byte)201, "Empty", "0,0,0,0", true }));
        }

        [Fact]
        public void CheckRefusesAValueThatBreaksItsRule()
        {
            // Raising the second number from 3 to 7 refuses the six-character "abc123".
            Assert.False(Check(1, "UserName", "106,7,20", false));
            Assert.False(Check(1, "Note", "106,3,20", false));
            Assert.False(Check(3, "Note", "", false));
            Assert.False(Check(4, "Birthday", "2001-01-01,2010-12-31", false));
            Assert.False(Check(4, "Note", "2001-01-01,2010-12-31", false));
            Assert.False(Check(201, "Note", "0,0,0,1", false));
            // A table with no rows is refused unless AllowEmpty is true, as it is in the passing
            // rule above.
            Assert.False(Check(201, "Empty", "0,0,0,0", false));
        }

        [Fact]
        public void CheckRefusesAMissingValueOrTableAndAnyOtherType()
        {
            // A name that is absent is refused even when AllowEmpty is true, and Types 0, 7 and
            // 202 are refused outright.
            Assert.False(Check(2, "Password", "", true));
            Assert.False(Check(201, "Password", "0,0,0,1", true));
            Assert.False(Check(201, "Orders", "0,0,0,0", true));
            Assert.False(Check(0, "UserName", "", true));
            Assert.False(Check(7, "UserName", "", true));
            Assert.False(Check(202, "UserName", "", true));
        }

        [Fact]
        public void CheckOfARequestWithoutBasicPassesItsTablesAndRefusesABasicValue()
        {
            Assert.True(Check(@"{""Items"":[{""Id"":1}]}", new object[] { (byte)201, "Items", "0,0,0,0", false }));
            // A missing Basic table refuses a Basic rule without writing anything to the log.
            Assert.Empty(Site.Logged(() => Assert.False(Check(@"{""Items"":[{""Id"":1}]}", new object[] { (byte)201, "UserName", "0,0,0,1", false }))));
        }

        [Fact]
        public void ValidatorsAcceptAGoodValueAndRefuseABadOne()
        {
            Assert.True(Data.Length("abc", 1, 3));
            Assert.False(Data.Length("abcd", 1, 3));
            // A minimum above the maximum refuses even a value whose length lies between them.
            Assert.False(Data.Length("abc", 3, 1));
            Assert.True(Data.Chinese("中文", 1, 2));
            Assert.False(Data.Chinese("中a", 1, 2));
            Assert.True(Data.Numbers("0123", 1, 4));
            Assert.False(Data.Numbers("12a", 1, 4));
            Assert.False(Data.Numbers("12345", 1, 4));
            Assert.True(Data.Letters("abC", 1, 4));
            Assert.False(Data.Letters("ab1", 1, 4));
            Assert.True(Data.ULetters("ABC", 1, 4));
            Assert.False(Data.ULetters("AbC", 1, 4));
            Assert.True(Data.LLetters("abc", 1, 4));
            Assert.False(Data.LLetters("aBc", 1, 4));
            Assert.True(Data.NumberLetters("ab12", 1, 4));
            Assert.False(Data.NumberLetters("a_12", 1, 4));
            Assert.True(Data.AllKey("a_B-9 !@#$%^&*()+={}[]/\\\",'<>~`?:;|.", 1, 50));
            Assert.False(Data.AllKey("中", 1, 50));
            // An empty string is refused even with a minimum length of 0.
            Assert.False(Data.AllKey("", 0, 50));
            Assert.True(Data.Hex("1A2F", 1, 4));
            // Hex accepts only upper-case digits.
            Assert.False(Data.Hex("1a2f", 1, 4));
            Assert.True(Data.Decimal("12.34", 0, 100, 2));
            Assert.True(Data.Decimal("-5", -10, 100, 0));
            Assert.True(Data.Decimal("-2.5", -10, 100, 1));
            // Three decimal places break a scale of 2, and 101 breaks a maximum of 100.
            Assert.False(Data.Decimal("12.345", 0, 100, 2));
            Assert.False(Data.Decimal("101", 0, 100, 2));
            Assert.True(Data.Date("2000-02-29", new DateTime(2000, 1, 1), new DateTime(2000, 12, 31)));
            // A calendar check runs, so February 30 is refused while February 29 of a leap year
            // passes.
            Assert.False(Data.Date("2000-02-30", new DateTime(2000, 1, 1), new DateTime(2000, 12, 31)));
            Assert.False(Data.Date("2001-01-01", new DateTime(2000, 1, 1), new DateTime(2000, 12, 31)));
            Assert.True(Data.IdCard("11010519491231002X"));
            // This differs from the valid number only by a month of 13 in its date digits.
            Assert.False(Data.IdCard("11010519491331002X"));
            Assert.True(Data.Mobile("13812345678"));
            Assert.False(Data.Mobile("12812345678"));
            Assert.True(Data.Tel("01012345678"));
            Assert.False(Data.Tel("12345678"));
            Assert.True(Data.Email("user.name+tag@mail.example.com"));
            Assert.False(Data.Email("user@example"));
            Assert.True(Data.USCC("91350100M000100Y43"));
            Assert.False(Data.USCC("91350100M000100I43"));
            Assert.True(Data.CustomRule("abc", "^a"));
            Assert.False(Data.CustomRule("xbc", "^a"));
        }
    }
}
